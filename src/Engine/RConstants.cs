/*
 * Shared identifiers and sizes for the engine. Enums name the screens, sounds and sprites that
 * resources and events use as keys. Constants give frame timing and the window, background and
 * menu dimensions.
 */
#region using...


#endregion

namespace Cyneren.Nerdkill.Engine
{
  public sealed class RConstants
  {
    #region definitions
    public enum ScreenId
    {
      GameScreen = 0,
      MenuScreen
    }
    public enum SoundId
    {
      NerdIn = 0,
      NerdOut,
      Gun,
      Elec,
      Select,
      Explode,
      Mine,
      Bull,
      FunVariant,
      DeadAhVariant,
      UziRepeat,
      BullRepeat
    }
    public const int NbSoundFun = 4;
    public const int NbSoundDeadAh = 10;
    public enum SpriteId
    {
      SplashScreen = 0,
      MainBackground,
      MenuBackground,
      NerdFix,
      NerdMovLeft,
      NerdMovRight,
      NerdMovUp,
      NerdMovDown,
      NerdDeadNormal,
      NerdDeadElec,
      NerdDeadExploded,
      NerdDeadShade,
      NerdElec,
      WeaponGun,
      WeaponUzi,
      WeaponMine,
      WeaponElec,
      WeaponBull,
      WeaponCoke,
      WeaponDynamite,
      WeaponFlag,
      ShootImpact,
      Bulldozer,
      CokeCan,
      MineNormal,
      MineExploding,
      NerdFinderPoint,
      NerdFinderBack
    }
    /// <summary>
    /// FrameDuration is in milliseconds and equals 1000 / FrameRate, so 1000 / 8 = 125. RCoreLoop
    /// paces frames from FrameDuration alone, so both values must be changed together.
    /// </summary>
    public const double FrameRate    = 8.0;
    public const long FrameDuration  = 125;
    public const int WindowWidth     = 240;
    public const int WindowHeight    = 268;
    /// <summary>
    /// The background, 480 by 360, is larger than the 240 by 268 window. RGameConstants bounds nerd
    /// positions to this area with a 16-pixel margin.
    /// </summary>
    public const int BackWidth       = 480;
    public const int BackHeight      = 360;
    public const int MenuWidth       = 240;
    public const int MenuHeight      = 48;
    #endregion
  }
}
