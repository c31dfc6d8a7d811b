/*
 * Falling projectile. Each Advance call moves it straight down until it reaches its end row, where
 * it is marked exploded. Only after that can Hit affect a nerd, through the nerd's own Explode
 * test.
 */
#region using...

using System.Drawing;
using Eng = Cyneren.Nerdkill.Engine;
using cSp = Cyneren.Nerdkill.Engine.RConstants;

#endregion

namespace Cyneren.Nerdkill.Gameplay
{
  public class RCokeCan
  {
    #region member variables
    
    Point       mPosition;
    Point       mEndPos;
    bool        mIsExploded = false;
    
    #endregion
    #region properties
    
    public Point Position { get { return mPosition; } set { mPosition = value; } }
    public bool IsExploded { get { return mIsExploded; } }
    public cSp.SpriteId SpriteId { get { return cSp.SpriteId.CokeCan; } }
    
    #endregion
    #region constructor - destructor
    
    public
    RCokeCan(Point start, Point end)
    {
      mPosition = start;
      mEndPos = end;
    }

    #endregion
    #region public methods
    
    public void
    Advance()
    {
      if (mIsExploded)
        return;
      mPosition.Y += RGameConstants.CokeCanInc;
      // The can may pass the end row. From Y 0 toward end Y 20 it goes to 8, then 16, then 24,
      // where it explodes and stops.
      mIsExploded = (mPosition.Y >= mEndPos.Y);
    }

    public bool
    Hit(RNerd nerd)
    {
      if (!nerd.Visible || !nerd.IsAlive || !mIsExploded)
        return false;

      // The blast point is the can's centre, Position plus 16 on each axis for the 32 by 32 can,
      // and the result is whatever Explode reports.
      return nerd.Explode(mPosition.X + RGameConstants.CokeCanWidth / 2,
                          mPosition.Y + RGameConstants.CokeCanHeight / 2);
    }

    #endregion
  }
}
