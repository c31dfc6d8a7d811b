/*
 * Holds one nerd's state (position, speed, heading, life, visibility and death flags) and the
 * geometry tests run against it. Scare and Explode react to a point inside a square around the
 * nerd's centre. They set a speed that grows as the point gets closer and a heading that points
 * away from it, and Explode also kills. Damage, Die and the guarded setters only ever move life
 * downward, so no member here brings a dead nerd back.
 */
using System;
using System.Drawing;
using Cyneren.Nerdkill.Engine;


namespace Cyneren.Nerdkill.Gameplay {
    public sealed class RNerd {
        private int mLife = RGameConstants.NerdInitialLife;
        private long mDeadTick = 0;
        private bool mVisible = true;
        private bool mIsElec = false;
        private bool mIsExploded = false;
        private RConstants.SpriteId mDeadSpriteId = RConstants.SpriteId.NerdDeadNormal;
        
        private Point mPosition;
        private double mSpeed;
        private double mDirection;

        public RNerd(Point pos, double speed, double dir) {
            mPosition = pos;
            mSpeed = speed;
            mDirection = dir;
        }

        public Point Position {
            get { return mPosition;  }
            set { mPosition = value; }
        }
        
        public double Speed {
            get { return mSpeed;  }
            set { mSpeed = value; }
        }

        public long DeadTick {
            get { return mDeadTick;  }
            set { mDeadTick = value; }
        }

        public double Direction {
            get { return mDirection;  }
            set { mDirection = value; }
        }

        public int Life {
            get { return mLife;  }
            // Accepts only a lower, non-negative value; with life 3, the value 1 is taken but 5 or
            // -1 is ignored.
            set { if (value < mLife && value >= 0)
                      mLife = value;  }
        }

        public bool Visible {
            get { return mVisible;  }
            // Once false it stays false, because later assignments are ignored after the nerd is
            // hidden.
            set { if (mVisible)
                    mVisible = value;  }
        }

        public bool IsAlive {
            get { return mLife > 0; }
            // Setting false kills a living nerd by zeroing life; setting true never revives one.
            set { if (mLife > 0 && value == false)
                    mLife = 0; }
        }

        public bool IsElec {
            get { return mIsElec;  }
            set { mIsElec = value; }
        }

        public bool IsExploded {
            get { return mIsExploded;  }
            set { mIsExploded = value; }
        }

        public RConstants.SpriteId DeadSpriteId {
            get { return mDeadSpriteId;  }
            set { mDeadSpriteId = value;  }
        }

        public void SetPosition(int x, int y) {
            // Writes the stored Point's fields directly, since Point is a struct and the Position
            // getter hands back a copy.
            mPosition.X = x;
            mPosition.Y = y;
        }


        public Rectangle WalkingHitRect() {
            return new Rectangle(mPosition.X + 4, mPosition.Y + 8, 8, 8);
        }

        public bool IsHit(int x, int y) {
            // Dead nerds are never hit; the box spans NerdWidth by NerdHeight from the top-left
            // corner, with the right and bottom edges excluded.
            if (mLife <= 0) {
                return false;
            }

            int nx = mPosition.X;
            int ny = mPosition.Y;

            return (x >= nx && y >= ny &&
                    x < nx + RGameConstants.NerdWidth && y < ny + RGameConstants.NerdHeight);
        }

        public void Scare(int x, int y) {
            if (mLife <= 0) {
                return;
            }

            int nx = mPosition.X + RGameConstants.NerdWidth / 2;
            int ny = mPosition.Y + RGameConstants.NerdHeight / 2;

            if (nx >= x - RGameConstants.GunScareRange &&
                nx <= x + RGameConstants.GunScareRange &&
                ny >= y - RGameConstants.GunScareRange &&
                ny <= y + RGameConstants.GunScareRange) {
                
                // Offsets run from the shot to the nerd, so the Atan2 heading below points away
                // from the shot.
                int cx = nx - x;
                int cy = ny - y;
                double d = Math.Sqrt(cx * cx + cy * cy);
                
                // Inside the panic radius, speed falls linearly with distance. With GunPanicRange
                // 40 and MaxSpeed 10, a shot 10 away gives 30 * 10 / 40 = 7.5, truncated to 7.
                // Outside it, a still nerd starts at GunScareSpeed and a moving one speeds up by
                // ScareAccel, capped at MaxSpeed.
                if (d < RGameConstants.GunPanicRange) {
                    mSpeed = (int)((RGameConstants.GunPanicRange - d) * RGameConstants.MaxSpeed /
                                    RGameConstants.GunPanicRange);
                    
                } else 
                if (mSpeed <= 0) {
                    mSpeed = RGameConstants.GunScareSpeed;
                    
                } else {
                    mSpeed = Math.Min(mSpeed * RGameConstants.ScareAccel, RGameConstants.MaxSpeed);
                }
                mDirection = Math.Atan2(cy, cx);
            }
        }


        public bool Explode(int x, int y) {
            if (mLife <= 0) {
                return false;
            }

            int nx = mPosition.X + RGameConstants.NerdWidth / 2;
            int ny = mPosition.Y + RGameConstants.NerdHeight / 2;

            if (nx >= x - RGameConstants.GunScareRange && 
                nx <= x + RGameConstants.GunScareRange && 
                ny >= y - RGameConstants.GunScareRange && 
                ny <= y + RGameConstants.GunScareRange) {

                // Explosion reach reuses the gun scare square; the nerd dies, then gets the same
                // speed and heading rule as Scare.
                mLife = 0;
                mIsExploded = true;

                int cx = nx - x;
                int cy = ny - y;
                double d = Math.Sqrt(cx * cx + cy * cy);

                if (d < RGameConstants.GunPanicRange) {
                    mSpeed = (int)((RGameConstants.GunPanicRange - d) * RGameConstants.MaxSpeed /
                                    RGameConstants.GunPanicRange);
                } else 
                if (mSpeed <= 0) {
                    mSpeed = RGameConstants.GunScareSpeed;
                } else {
                    mSpeed = Math.Min(mSpeed * RGameConstants.ScareAccel, RGameConstants.MaxSpeed);
                }

                mDirection = Math.Atan2(cy, cx);


                return true;
            }
            return false;
        }

        public void Die() {
            mLife = 0;
            mSpeed = 0;
        }

        /// <summary>
        /// Damage a Nerd and returns true if the nerd is now dead.
        /// Aborts if the Nerd is currently dead.
        /// </summary>
        public bool Damage(int damage) {
            if (mLife <= 0) {
                return true;
            }

            // Life 3 with damage 5 clamps to 0, zeroes speed and returns true; damage 1 leaves 2
            // and returns false.
            if (mLife > damage) {
                mLife -= damage;
            } else {
                mLife = 0;
            }

            if (mLife <= 0) {
                mLife = 0;
                mSpeed = 0;
            }

            return (mLife == 0);
        }
    }
}
