/*
 * Hazard that moves rightward from a start point toward an end point and hits nerds in its path.
 * Each Advance call moves it one step, and Hit tests a single nerd against its contact band.
 */
#region using...

using System.Drawing;
using Eng = Cyneren.Nerdkill.Engine;
using cSp = Cyneren.Nerdkill.Engine.RConstants;

#endregion

namespace Cyneren.Nerdkill.Gameplay
{
  public sealed class RBulldozer
  {
    #region member variables
    
    Point     mPosition;
    Point     mEndPos;
    bool      mIsVisible = true;
    
    #endregion
    #region properties
    
    public Point Position { get { return mPosition; } set { mPosition = value; } }
    public bool IsVisible { get { return mIsVisible; } }
    public cSp.SpriteId SpriteId { get { return cSp.SpriteId.Bulldozer; } }
    
    #endregion
    #region constructor - destructor
    
    public
    RBulldozer(Point start, Point end)
    {
      mPosition = start;
      mEndPos = end;
    }

    #endregion
    #region public methods
    public void
    Advance()
    {
      if (!mIsVisible)
        return;
      // Moves 4 pixels per call and hides once X reaches the end. From X 0 toward end X 10 it goes
      // to 4, then 8, then 12, where it becomes invisible and stops moving.
      mPosition.X += RGameConstants.BulldozerInc;
      mIsVisible = (mPosition.X < mEndPos.X);
    }

    public bool
    Hit(RNerd nerd)
    {
      if (!nerd.Visible || !nerd.IsAlive || !mIsVisible)
        return false;
        
      Rectangle d = nerd.WalkingHitRect();
      // Only a 32 by 16 band is tested, lying 16 to 32 pixels below Position, so a nerd must
      // overlap that strip to be hit.
      Rectangle f = new Rectangle(mPosition.X, mPosition.Y + RGameConstants.NerdHeight,
                        RGameConstants.BulldozerWidth, RGameConstants.BulldozerHeight / 2);
      return (f.IntersectsWith(d));
    }
    #endregion
  }
}
