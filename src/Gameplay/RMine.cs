/*
 * Models one mine: its position, whether it has been set off (a nonzero target tick), whether it
 * has exploded, and the sprite to draw. Trigger tests a live, visible nerd's walking box against
 * the mine's own box. TriggerRange tests whether the mine's centre lies in a square around a
 * point. Explode switches the mine to its exploding sprite.
 */
using System.Drawing;
using Cyneren.Nerdkill.Engine;

namespace Cyneren.Nerdkill.Gameplay {
    public sealed class RMine {
        private bool mIsExploded = false;
        private long mTargetTick = 0;
        private RConstants.SpriteId mSpriteId = RConstants.SpriteId.MineNormal;

        private Point mPosition;

        public RMine(Point pos) {
            mPosition = pos;
        }

        public Point Position {
            get { return mPosition;  }
            set { mPosition = value; }
        }

        /// <summary>
        /// Zero doubles as the unarmed marker, so a mine counts as set off as soon as TargetTick
        /// holds any other value.
        /// </summary>
        public bool Trigerred {
            get { return mTargetTick != 0; }
        }

        public long TargetTick {
            get { return mTargetTick; }
            set { mTargetTick = value;  }
        }

        public bool IsExploded {
            get { return mIsExploded; }
            set { mIsExploded = value;  }
        }

        public RConstants.SpriteId SpriteId {
            get { return mSpriteId;  }
            set { mSpriteId = value;  }
        }
        
        public bool Trigger(RNerd nerd) {
            if (!nerd.Visible || !nerd.IsAlive) {
                return false;
            }

            Rectangle r = nerd.WalkingHitRect();
            // Uses the same 8 by 8 box at offset (4, 8) that RNerd.WalkingHitRect builds, so the
            // boxes overlap only when mine and nerd positions differ by less than 8 pixels on both
            // axes.
            Rectangle m = new Rectangle(mPosition.X + 4, mPosition.Y + 8, 8, 8);
            
            return m.IntersectsWith(r);
        }
        
        public bool TriggerRange(int px, int py) {
            // The test is square, not circular: the centre only needs to be within MineRange on
            // each axis separately.
            int mx = mPosition.X + RGameConstants.MineWidth / 2;
            int my = mPosition.Y + RGameConstants.MineHeight / 2;

            return mx >= px - RGameConstants.MineRange &&
                   mx <= px + RGameConstants.MineRange &&
                   my >= py - RGameConstants.MineRange &&
                   my <= py + RGameConstants.MineRange;
        }


        public void Explode() {
            mIsExploded = true;
            mSpriteId = RConstants.SpriteId.MineExploding;
        }
    }
}
