#region using...

using System;

using cStr = Cyneren.Nerdkill.Engine.RConstants;

#endregion

namespace Cyneren.Nerdkill.Engine
{
  /// <summary>
  /// Loads the game's sounds and sprites and hands them out by id.
  /// </summary>
  public interface IEngineResources : IDisposable
  {
    #region methods

    void
    SetContext(IEngineContext context);

    void
    LoadSounds();

    /// <summary>
    /// False when a sprite can't be loaded.
    /// </summary>
    bool
    LoadSprites();

    RSound
    GetSound(cStr.SoundId id);

    RSound
    GetSound(cStr.SoundId id, int variant);

    RSprite
    GetSprite(cStr.SpriteId id);

    RSprite
    GetSprite(cStr.SpriteId id, int frame);

    #endregion
  }
}
