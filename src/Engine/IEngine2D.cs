#region using...

using System;
using System.Collections;
using System.Drawing;

using cStr = Cyneren.Nerdkill.Engine.RConstants;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  /// <summary>
  /// The window the game draws into: a game screen over the field and a menu screen.
  /// </summary>
  public interface IEngine2D : IDisposable
  {
    #region properties

    bool Pause             { set; }
    bool FocusLost         { get; }
    bool MustReloadSprites { get; set; }
    bool IsFullScreen      { get; }

    #endregion
    #region methods

    void
    SetContext(IEngineContext context);

    void
    ShowWindow();

    void
    ShowSplashScreen(bool show);

    void
    ShowPauseScreen(bool show);

    void
    SetFullScreen(bool fullScreen);

    void
    SwapBuffers();

    void
    UpdateBuffer();

    void
    DisplayTitle(string title);

    Size
    GetScreenSize(cStr.ScreenId screen);

    Point
    GetScreenScroll(cStr.ScreenId screen);

    void
    ScrollScreen(cStr.ScreenId screen, int x, int y);

    void
    DrawSprite(cStr.ScreenId screen, RSprite sprite, int x, int y);

    /// <summary>
    /// Draws the sprite at origin plus each Point of the list.
    /// </summary>
    void
    DrawPoints(cStr.ScreenId screen, Point origin, ArrayList points, RSprite sprite);

    #endregion
  }
}
