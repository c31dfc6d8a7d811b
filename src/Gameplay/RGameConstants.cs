/*
 * Tuning values for gameplay: nerd count, life, size and position limits, and speed and scare
 * parameters. They also set weapon, scroll and finder dimensions, plus the sizes and per-step
 * moves of mines, bulldozers and coke cans.
 */
#region using...
#endregion

namespace Cyneren.Nerdkill.Gameplay
{
  public sealed class RGameConstants
  {
    #region definitions
    
    public const int    NbNerds         = 40;
    public const int    NerdInitialLife = 10;
    public const int    NerdWidth       = 16;
    public const int    NerdHeight      = 16;
    public const int    NerdMinPosX     = 16;
    public const int    NerdMinPosY     = 16;
    /// <summary>
    /// Positions are bounded by the 480 by 360 background less a 16-pixel margin, giving X from 16
    /// to 464 and Y from 16 to 344.
    /// </summary>
    public const int    NerdMaxPosX     = 480 - 16;
    public const int    NerdMaxPosY     = 360 - 16;
    public const double MaxSpeedBase    = 4.0;
    /// <summary>
    /// Derived from MaxSpeedBase: MaxSpeedDelta is 8.0, LowSpeedBump is 4.0 × 0.75 = 3.0 and
    /// GunScareSpeed is 4.0, so changing the base rescales all three. The division 3.0/4 is done in
    /// double, so it gives 0.75 with no truncation.
    /// </summary>
    public const double MaxSpeedDelta   = MaxSpeedBase * 2.0;
    public const double LowSpeedLimit   = 1.0;
    public const double LowSpeedBump    = MaxSpeedBase * 3.0/4;
    /// <summary>
    /// Both ranges are doubled values, 72 for panic and 96 for scare, so the panic range lies
    /// inside the scare range.
    /// </summary>
    public const int    GunPanicRange   = 36 * 2;
    public const int    GunScareRange   = 48 * 2;
    public const double GunScareSpeed   = MaxSpeedBase;
    public const double ScareAccel      = 1.5;
    public const double MaxSpeed        = 40.0;

    public const int WeaponItemWidth   = 24;
    public const int WeaponItemHeight  = 24;
    public const int ScrollArea        = 16;
    public const int ScrollIncr        = 10;
    public const int FunTimerMin       = 20;
    public const int FunTimerMax       = 30;

    public const int NerdFinderX       = 209;
    public const int NerdFinderY       = 22;
    public const int NerdFinderWidth   = 24;
    public const int NerdFinderHeight  = 18;
    public const int NerdFinderScaleX  = 20;
    public const int NerdFinderScaleY  = 20;

    public const int MineWidth         = 16;
    public const int MineHeight        = 16;

    public const double MineDelay      = 0.5;
    public const int MineRange         = 64;
    
    public const int BulldozerWidth    = 32;
    public const int BulldozerHeight   = 32;
    /// <summary>
    /// Pixels moved per Advance call: RBulldozer moves rightward by BulldozerInc, and RCokeCan
    /// moves downward by CokeCanInc.
    /// </summary>
    public const int BulldozerInc      = 4;
    
    public const int CokeCanWidth      = 32;
    public const int CokeCanHeight     = 32;
    public const int CokeCanInc        = 8;
    
    #endregion
  }
}
