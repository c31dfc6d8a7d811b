#region using...

using System;
using System.IO;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  /// <summary>
  /// Plays the loaded sounds; a sound's data is a buffer made by CreateBuffer.
  /// </summary>
  public interface IEngineSound : IDisposable
  {
    #region properties

    /// <summary>
    /// False when no sound device was found.
    /// </summary>
    bool HasSound { get; }

    #endregion
    #region methods

    bool
    Play(RSound sound);

    bool
    Play(RSound sound, bool restart);

    bool
    Stop(RSound sound);

    bool
    Wait(RSound sound);

    object
    CreateBuffer(Stream stream);

    void
    DisposeBuffer(object sound);

    #endregion
  }
}
