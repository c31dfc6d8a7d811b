using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Cyneren.Nerdkill.Engine;

namespace Cyneren.Nerdkill.Gameplay
{
	public sealed class RGameNerdkill : IEngineProcess, IDisposable
	{
		#region Members
		private IEngineContext mContext;
		private bool mIsRunning;
		private bool mIsPaused;
		private bool mIsSoundOn;
		private Queue mEventQueue;

		private ArrayList mNerdTable;
		private Random mRandom;
		private int mSpriteToggle;
		private int mAhSoundVariant = 0;
		private int mFunSoundVariant = 0;

		private RConstants.SpriteId mCurrentWeapon;
		private Point mShootPos;
		private Point mMousePos;
		private bool mMousePressed;

		private DateTime mFunTimer;
		private int mFunTimerLimit;

		private ArrayList mMineTable;
		private ArrayList mBullTable;
		private ArrayList mCokeTable;

		private int mNbNerds;
		private int mNbActions;

		// Moving nerd sprites, indexed by quantized direction
		private RConstants.SpriteId[] mSpriteDir = new RConstants.SpriteId[] {
			RConstants.SpriteId.NerdMovRight,
			RConstants.SpriteId.NerdMovDown,
			RConstants.SpriteId.NerdMovLeft,
			RConstants.SpriteId.NerdMovUp
		};
		#endregion Members

		#region Properties
		public bool IsRunning  { get { return mIsRunning; } set { mIsRunning = value; } }
		public bool IsPaused   { get { return mIsPaused; } set { mIsPaused = value; } }
		public bool IsSoundOn  { get { return mIsSoundOn; } set { mIsSoundOn = value; } }
		public bool IsFinished { get { return mNbNerds <= 0; } }
		#endregion Properties

		#region Constructor
		public RGameNerdkill()
		{
		}
		#endregion Constructor

		#region IEngineProcess: Initialize, Terminate
		public bool Initialize(IEngineContext context) {
			mContext = context;

			init();
			restart();

			return true;
		}

		public bool Terminate(IEngineContext context) {
			mContext = context;
			
			// Stop looping sound, although it should not even start to play.
			stopBulldozerSound();

			// Game is finished: nerds are all dead!
			if (IsFinished) {
				MessageBox.Show("Congratulations! All the little pesky nerds are gone!\n" +
					"Thank you for playing!", "Nerdkill C#");
			}

			return true;
		}

		public void Dispose() {
		}
		#endregion IEngineProcess

		#region IEngineProcess: PostEvent, ProcessEvents, ProcessFrame
		// Simply put an event in the engine event queue.
		public bool PostEvent(REvent evt)
		{
			mEventQueue.Enqueue(evt);
			return true;
		}

		// Process all events in the queue.
		public bool ProcessEvents(IEngineContext context)
		{
			mContext = context;

			// Process raw input events first
			processInputEvents();

			// Nothing going on: the fun timer may run.
			bool requeue = !IsPaused && IsSoundOn && (mEventQueue.Count == 0);
			
			// Handlers may enqueue more events (Quit, FireWeapon, ChangeWeapon from menu clicks);
			// the loop runs until the queue is empty, so those are handled in this same call.
			while(mEventQueue.Count > 0) {
				// Extract event and process
				REvent evt = (REvent)mEventQueue.Dequeue();

				// Events processed even when paused
				switch(evt.Id) {
					case REvent.EventId.EndPause:
						IsPaused = false;
						mContext.Render2D.Pause = false;
						break;

					case REvent.EventId.SoundOn:
						IsSoundOn = true;
						break;

					case REvent.EventId.SoundOff:
						IsSoundOn = false;
						break;

					case REvent.EventId.Restart:
						stopBulldozerSound();
						restart();
						if (mIsSoundOn) {
							// Play the nerds-in sound
							mContext.Sound.Play(mContext.Resources.GetSound(
								RConstants.SoundId.NerdIn));
						}
						break;

					case REvent.EventId.Quit:
						IsRunning = false;
						break;
				}

				// Ignore other events when paused
				if (IsPaused) {
					continue;
				}

				switch(evt.Id) {
					case REvent.EventId.ChangeWeapon:
						mCurrentWeapon = evt.Code;
						// Quit the game when clicking the last weapon button
						if (mCurrentWeapon == RConstants.SpriteId.WeaponFlag) {
							// Quit is queued rather than set directly, so it is handled later in
							// this same loop, after the select sound.
							PostEvent(new REvent(REvent.EventId.Quit));
						}
						// Play select sound when weapon selection is made
						if (IsSoundOn) {
							mContext.Sound.Play(mContext.Resources.GetSound(
								RConstants.SoundId.Select));
						}
						break;

					case REvent.EventId.FireWeapon:
						fireWeapon(evt.Position);
						break;

					case REvent.EventId.MouseClick:
						// The mouse press is supported on the Game Screen and
						// for interacting with the Menu Screen.
						// On Game Screen, also notify the FireWeapon event.
						if (evt.Screen == RConstants.ScreenId.GameScreen) {
							mMousePressed = true;
							mMousePos = evt.Position;
							// The click is turned into a FireWeapon event so every weapon fires
							// through fireWeapon; the press state is kept for the Uzi's repeated
							// fire.
							PostEvent(new REvent(REvent.EventId.FireWeapon, evt.Position));
						} else if (evt.Screen == RConstants.ScreenId.MenuScreen) {
							mMousePressed = false;
							mMousePos = Point.Empty;
							menuClicked(evt.Position);
						}
						break;
				
					case REvent.EventId.MouseUp:
						mMousePressed = false;
						if (evt.Screen == RConstants.ScreenId.GameScreen) {
							mMousePos = evt.Position;
						} else {
							mMousePos = Point.Empty;
						}
						break;

					case REvent.EventId.MouseIn:
					case REvent.EventId.MouseOut:
						mMousePos = Point.Empty;
						break;

					case REvent.EventId.MouseMoved:
						if (evt.Screen == RConstants.ScreenId.GameScreen) {
							mMousePos = evt.Position;
						} else {
							mMousePos = Point.Empty;
						}
						break;

					case REvent.EventId.Scroll:
						manualScrolling(evt.Position);
						break;

					case REvent.EventId.Pause:
						IsPaused = true;
						mContext.Render2D.Pause = true;
						break;

					default:
						// At this point, the event might be a UI event that is not
						// supported by this game.... so no worries.
						break;
				}
			}

			// Gun Uzi is complex.
			if (mCurrentWeapon == RConstants.SpriteId.WeaponUzi) {
				if (mMousePressed && !mMousePos.IsEmpty) {
					requeue = false;

					fireUzi(mMousePos);
					playUziSound(true);
				} else {
					playUziSound(false);
				}
			}

			// Scroll when mouse is moved at screen border.
			if (autoScrolling()) {
				requeue = false;
			}

			// Run the fun timer only when nothing is going on.
			if (requeue) {
				continueFunTimer();
			} else {
				stopFunTimer();
			}

			return true;
		}

		// Render current frame
		public bool ProcessFrame(IEngineContext context) {
			// Do nothing if paused
			if (IsPaused) {
				return true;
			}

			mContext = context;

			// Movement and hits are resolved before drawing, so this frame shows the state after
			// this tick's kills.
			moveNerds();
			triggerMines();
			moveBulldozer();
			moveCokeCan();

			renderBackground();
			renderMenu();
			// renderSprites also recounts mNbNerds, so IsFinished and the title below reflect this
			// frame.
			renderSprites();

			// Update title
			if (mNbNerds == 0) {
				context.Render2D.DisplayTitle("Congrats! No nerd left!");
			} else if (mNbNerds == 1) {
				context.Render2D.DisplayTitle("" + mNbNerds + " tiny nerd left");
			} else {
				context.Render2D.DisplayTitle("" + mNbNerds + " nerds left");
			}

			return true;
		}
		#endregion IEngineProcess

		#region init, restart, initNerds
		public void init() {
			mIsRunning = false;
			mIsSoundOn = true;

			mEventQueue = new Queue();
		}
	
		public void restart() {
			mMineTable = new ArrayList();
			mBullTable = new ArrayList();
			mCokeTable = new ArrayList();

			// Seeded from the tick count, so each restart gives a different nerd layout.
			mRandom = new Random(Environment.TickCount);

			mCurrentWeapon = RConstants.SpriteId.WeaponGun;
			mShootPos = Point.Empty;
			mMousePos = Point.Empty;
			mMousePressed = false;

			mFunTimerLimit = 0;
			mAhSoundVariant = 0;
			mFunSoundVariant = 0;
			mSpriteToggle = 0;
			mNbActions = 0;
			mIsPaused = false;

			initNerds();
		}

		public void initNerds()
		{
			// Fixed count of 40; mNbNerds is recomputed from the live nerds on every render.
			mNbNerds = RGameConstants.NbNerds;

			mNerdTable = new ArrayList(mNbNerds);

			for(int index = 0; index < mNbNerds; index++) {
				// Using width/height correction of 16,16 to avoid displaying
				// nerd at bottom right even when not moving
				int startX = mRandom.Next(RGameConstants.NerdMinPosX, RGameConstants.NerdMaxPosX); 
				int startY = mRandom.Next(RGameConstants.NerdMinPosY, RGameConstants.NerdMaxPosY);

				// speed within [4,12[
				double startV = RGameConstants.MaxSpeedBase +
					RGameConstants.MaxSpeedDelta * mRandom.NextDouble();

				// direction within [0,2PI[
				double startDir = 2.0 * Math.PI * mRandom.NextDouble();

				RNerd nerd = new RNerd(new Point(startX, startY), startV, startDir);
				mNerdTable.Add(nerd);
			}
		}
		#endregion

		#region processInputEvents
		public void processInputEvents()
		{
			while(true)
			{
				REvent evt = mContext.Input.GetNextEvent();

				// Drains every pending raw input event; a null event ends the call.
				if (evt == null) break;

				switch(evt.Id) 
				{
					case REvent.EventId.KeyPress:
						switch(evt.Key) {
							case "F":
							case "1":
							case "F1":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponGun));
								break;
							case "U":
							case "2":
							case "F2":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponUzi));
								break;
							case "C":
							case "3":
							case "F3":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponMine));
								break;
							case "R":
							case "4":
							case "F4":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponElec));
								break;
							case "E":
							case "5":
							case "F5":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponBull));
								break;
							case "M":
							case "6":
							case "F6":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponCoke));
								break;
							case "D":
							case "7":
							case "F7":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponDynamite));
								break;
							case "L":
							case "8":
							case "F8":
							// Escape selects the flag weapon, which posts Quit.
							case "esc":
								PostEvent(new REvent(REvent.EventId.ChangeWeapon,
									RConstants.SpriteId.WeaponFlag));
								break;
							case "P":
							case "pause":
								// Pause and EndPause are queued events, so the toggle takes effect
								// when the queue is processed.
								if (IsPaused) {
									PostEvent(new REvent(REvent.EventId.EndPause));
								} else {
									PostEvent(new REvent(REvent.EventId.Pause));
								}
								break;
						}
						break;
				}
			}
		}
		#endregion

		#region moveNerds()
		private void moveNerds()
		{
			// Random density: nerds faster than this slow down.
			double density = RGameConstants.MaxSpeedBase +
				RGameConstants.MaxSpeedDelta * mRandom.NextDouble();

			double v, dir;
			int x, y;

			foreach(RNerd n in mNerdTable) {

				if (!n.Visible)
					continue;

				// Damage is only applied to electrified live nerds; when it reports a kill the
				// dead sprite is marked as electric.
				if (n.IsAlive && n.IsElec && n.Damage(1)) {
					// Killed by electrocution
					n.DeadSpriteId = RConstants.SpriteId.NerdDeadElec;
					makeAhSound();
				}

				if (n.IsAlive) {

					// Current speed and direction (in radian)
					v = n.Speed;
					dir = n.Direction;

					// Start coord
					x = n.Position.X;
					y = n.Position.Y;

					// Adjust speed: slow down above the density,
					// speed up when almost stopped.

					if (v > density) {
						// A nerd over the threshold loses 1 per frame; a nerd below 1 gains 3, so
						// a scared or slowed nerd never stays stuck.
						v -= 1.0;  n.Speed = (v < 0.0) ? 0.0 : v;
					} else if (v < RGameConstants.LowSpeedLimit) {
						v += RGameConstants.LowSpeedBump;  n.Speed = (v < 0.0) ? 0.0 : v;
					}

					if (v > 0) {
						double cos = Math.Cos(dir);
						double sin = Math.Sin(dir);

						// Advance one move forward
						x = n.Position.X + (int) (cos * v);
						y = n.Position.Y + (int) (sin * v);

						// Check the screen boundaries
						if (x < 0 || y < 0 ||
							x >= RGameConstants.NerdMaxPosX ||
							y >= RGameConstants.NerdMaxPosY)
						{
							// Collision detected: bounce off the border
							if (x < 0 || x >= RGameConstants.NerdMaxPosX) {
								cos = -cos;
							}
							if (y < 0 || y >= RGameConstants.NerdMaxPosY) {
								sin = -sin;
							}

							// New trajectory
							dir = Math.Atan2(sin, cos);

							// New move forward
							x = n.Position.X + (int)(cos * v);
							y = n.Position.Y + (int)(sin * v);

						} else {
							// Randomly change direction by up to +/- 5 degrees
							if (mRandom.Next(10) >= 8) {
								dir += mRandom.NextDouble() * (10.0 * Math.PI / 180.0) - 
										(5.0 * Math.PI / 180.0);
							}

							// Make sure direction is between 0 and 360 degree
							if (dir < 0.0) {
								dir += 2.0 * Math.PI;
							} else if (dir > 2.0 * Math.PI) {
								dir -= 2.0 * Math.PI;
							}
						}
					}

					// Update new states

					n.Direction = dir;
					// Position is written even when speed is 0, leaving the nerd where it stood.
					n.SetPosition(x, y);

					// end "n.IsAlive"
				} else {

					// Current speed and direction
					v = n.Speed;

					if (v > 0) {

						// Same physique as above
						dir = n.Direction;
						double cos = Math.Cos(dir);
						double sin = Math.Sin(dir);

						x = n.Position.X + (int)(cos * v);
						y = n.Position.Y + (int)(sin * v);

						// Decrease move speed
						v -= 1.0;
						n.Speed = v;

						// Check the screen boundaries
						if (x >= 0 && y >= 0 && 
							x < RGameConstants.NerdMaxPosX &&
							y < RGameConstants.NerdMaxPosY)
						{
							n.Direction = dir;
							n.SetPosition(x, y);
						}

					} else {

						// When nerd is dead, its sprite is changed over time,
						// depending on impact type, and finally hidden.

						if (n.DeadTick == 0) {
							// store starting tick time instead of 'setTimeout'
							n.DeadTick = DateTime.Now.Ticks;		
						} else {
							// Get the number of seconds the actor is dead
							// 1 second = 10'000'000 ticks
							long tick = (DateTime.Now.Ticks - n.DeadTick) / TimeSpan.TicksPerSecond;

							if (n.IsExploded) {
								// Exploded sprite displays shadow after 10 sec
								if (tick == 1*10) {
									n.DeadSpriteId = RConstants.SpriteId.NerdDeadShade;
								} else if (tick == 5*10) {
									// After 50 sec, remove the shadow
									n.Visible = false;
								}
							} else if (!n.IsElec) {
								// Killed nerds: change to exploded sprite after 10 sec
								if (tick == 1*10) {
									n.DeadSpriteId = RConstants.SpriteId.NerdDeadExploded;
								} else if (tick == 3*10) {
									// After 30 sec, displays shadow
									n.DeadSpriteId = RConstants.SpriteId.NerdDeadShade;
								} else if (tick == 6*10) {
									// After 60 sec, remove the shadow
									n.Visible = false;
								}
							}
						}
					}
				}
				// end "n.Visible"
			}
		}
		#endregion

		#region triggerMines()
		/**
		 * Trigger Mines: scan all mines that are not yet triggerred
		 * (ie: not exploded nor waiting for a chain explode detonation) by
		 * a Nerd approaching. When a Nerd is in range, the mine is
		 * triggered and its target tick is set.
		 *
		 * Then all armed mines whose target tick has expired are detonated.
		 * On explode, any Nerd within the blast radius is killed too, and
		 * other mines in range are triggered for a chain explode after a
		 * short delay.
		 */
		private void triggerMines()
		{
			DateTime dateNow = DateTime.Now;

			// Chain explode delay: half a second.
			long tickNow = dateNow.Ticks;
			// Ticks are 100 ns, so 5 * TicksPerSecond / 10 is half a second after now.
			long defuseTick = tickNow + 5 * TimeSpan.TicksPerSecond / 10;

			foreach(RMine m in mMineTable) {
				if (m.IsExploded)
					continue;

				if (m.Trigerred)
					continue;

				foreach(RNerd n in mNerdTable) {
					if (!n.Visible || !n.IsAlive)
						continue;

					// Nerd on the mine will trigger the "fuse", but 
					// won't blast immediately
					if (m.Trigger(n)) {
						// A mine touched by a nerd explodes in the second loop on a later frame,
						// since TargetTick equals now and must be strictly less to fire.
						m.TargetTick = tickNow;
						break;
					}
				}
			}
			//end of all the mines

			// Check for armed mines: detonate them and then check blaster mines
			// to detonate other mines.
			foreach(RMine m in mMineTable) {
				if (m.IsExploded)
					continue;

				// Loop when timer mTargetTick expired
				if (!m.Trigerred || m.TargetTick >= tickNow)
					continue;

				// Set the Exploded flag
				m.Explode();

				// Play sound if needed
				if (IsSoundOn) {
					mContext.Sound.Play(mContext.Resources.GetSound(
						RConstants.SoundId.Explode));
				}

				// Nerd is killed if it's within blast radius
				int x = m.Position.X + RGameConstants.MineWidth / 2;
				int y = m.Position.Y + RGameConstants.MineHeight / 2;
				
				foreach(RNerd n in mNerdTable) {
					if (!n.Visible || !n.IsAlive)
						continue;

					if (n.Explode(x, y)) {
						// Nerd is successfully exploded
						n.DeadSpriteId = RConstants.SpriteId.NerdDeadExploded;
						makeAhSound();
					}
				}

				// Check if the detonator triggers a chain explode
				foreach(RMine m2 in mMineTable) {
					if (m2.IsExploded || m2.Trigerred)
						continue;

					if (m2.TriggerRange(x, y)) {
						// This mine has to be triggerred, mark it with a small delay
						// No need to check if it will hit a Nerd or not
						m2.TargetTick = defuseTick;

						if (IsSoundOn) {
							mContext.Sound.Play(
								mContext.Resources.GetSound(RConstants.SoundId.Select));
						}
					}
				}
			}
		}
		#endregion

		#region moveBulldozer
		private void moveBulldozer()
		{
			foreach(RBulldozer b in mBullTable) {
				if (!b.IsVisible)
					continue;

				// Bulldozers move first, then kill every live nerd they touch.
				b.Advance();

				// The bulldozer is moving, check for collision.
				// Any nerd hit by a bulldozer is killed.
				foreach(RNerd n in mNerdTable) {
					if (!n.Visible || !n.IsAlive)
						continue;
					
					if (b.Hit(n)) {
						n.Die();
						n.DeadSpriteId = RConstants.SpriteId.NerdDeadNormal;
						makeAhSound();
					}
				}
			}
		}
		#endregion

		#region moveCokeCan
		private void moveCokeCan()
		{
			foreach(RCokeCan c in mCokeTable) {
				if (c.IsExploded)
					continue;

				c.Advance();
				// A can only kills in the frame it explodes; renderSprites then removes it.
				if (c.IsExploded) {
					if (IsSoundOn) {
						mContext.Sound.Play(
							mContext.Resources.GetSound(RConstants.SoundId.Explode));
					}
					// The nerd hit by the coke can is killed
					foreach(RNerd n in mNerdTable) {
						if (!n.Visible || !n.IsAlive)
							continue;
						if (c.Hit(n)) {
							n.Die();
							n.DeadSpriteId = RConstants.SpriteId.NerdDeadExploded;
							makeAhSound();
						}
					}
				}
			}
		}
		#endregion

		#region fireWeapon
		private void fireWeapon(Point pos)
		{
			// Look up current weapon and fire
			switch(mCurrentWeapon) {
				case RConstants.SpriteId.WeaponGun:
					fireGun(pos);
					if (IsSoundOn) {
						mContext.Sound.Play(
							mContext.Resources.GetSound(RConstants.SoundId.Gun));
					}
					break;
				case RConstants.SpriteId.WeaponUzi:
					// A single click only starts the sound; the shots come from the held-mouse
					// branch in ProcessEvents.
					playUziSound(true);
					break;
				case RConstants.SpriteId.WeaponCoke:
					addCokeCan(pos);
					break;
				case RConstants.SpriteId.WeaponDynamite:
					fireExplode(pos);
					if (IsSoundOn) {
						mContext.Sound.Play(
							mContext.Resources.GetSound(RConstants.SoundId.Explode));
					}
					break;
				case RConstants.SpriteId.WeaponElec:
					fireElec(pos);
					if (IsSoundOn) {
						mContext.Sound.Play(
							mContext.Resources.GetSound(RConstants.SoundId.Elec));
					}
					break;
				case RConstants.SpriteId.WeaponMine:
					addMine(pos);
					break;
				case RConstants.SpriteId.WeaponBull:
					addBulldozer(pos);
					startBulldozerSound();
					break;
			}
		}

		private void fireGun(Point pos)
		{
			// Fire once only.
			bool fireStop = false;
			mNbActions += 1;
			mShootPos = pos;

			// Kill the first nerd hit, scare the others
			foreach(RNerd n in mNerdTable) {
				if (!n.Visible || !n.IsAlive)
					continue;

				// Only the first nerd hit dies; every other live nerd, including later hits, is
				// scared away.
				if (!fireStop && n.IsHit(pos.X, pos.Y)) {
					// Nerd is dead
					n.Die();
					makeAhSound();
					fireStop = true;

				} else {
					// Nerd ran away
					n.Scare(pos.X, pos.Y);
				}
			}
		}

		private void fireElec(Point pos) {
			// Fire once only.
			bool fireStop = false;
			mNbActions += 1;

			// Shock the first nerd hit, or stop charring or scare all nerds around
			foreach(RNerd n in mNerdTable) {
				if (!n.Visible || !n.IsAlive)
					continue;

				if (!fireStop && n.IsHit(pos.X, pos.Y)) {
					// A nerd is hit: stop electrocuting
					if (n.IsElec) {
						n.IsElec = false;
						n.Scare(pos.X, pos.Y);
					} else {
						// Electrocute nerd, once per attack
						n.IsElec = true;
						fireStop = true;
					}
				} else {
					// Nerd ran away
					n.Scare(pos.X, pos.Y);
				}
			}
		}

		private void addMine(Point pos)
		{
			mNbActions += 1;
			mShootPos = pos;

			// Mouse clicked at the mine center
			pos.X -= RGameConstants.MineWidth / 2;
			pos.Y -= RGameConstants.MineHeight / 2;

			mMineTable.Add(new RMine(pos));
		}

		private void addBulldozer(Point pos)
		{
			mNbActions += 1;
			mShootPos = pos;

			// Mouse clicked at the center of the bulldozer
			pos.X -= RGameConstants.BulldozerWidth / 2;
			pos.Y -= RGameConstants.BulldozerHeight / 2;

			// From left to right
			mBullTable.Add(new RBulldozer(pos, new Point(RConstants.BackWidth, pos.Y)));
		}

		private void addCokeCan(Point pos)
		{
			mNbActions += 1;
			mShootPos = pos;

			// Mouse clicked at the center of the can
			pos.X -= RGameConstants.CokeCanWidth / 2;
			pos.Y -= RGameConstants.CokeCanHeight / 2;

			Point end = pos;
			end.X = pos.X; // same X as the start (ie goes downward)
			// The end row is between the click and row 360; Max keeps the range valid if the click
			// is below 360, and then the end equals the start row.
			end.Y = mRandom.Next(pos.Y, Math.Max(pos.Y, RConstants.BackHeight));

			mCokeTable.Add(new RCokeCan(pos, end));				
		}

		private void fireExplode(Point pos) {
			mNbActions += 1;
			mShootPos = pos;

			// Check all nerd who is within range
			foreach(RNerd n in mNerdTable) {
				if (!n.Visible || !n.IsAlive)
					continue;

				if (n.Explode(pos.X, pos.Y)) {
					n.DeadSpriteId = RConstants.SpriteId.NerdDeadExploded;
					makeAhSound();
				}
			}
		}

		// Uzi fire is same as gun fire
		private void fireUzi(Point pos) {
			fireGun(pos);
		}

		private void playUziSound(bool play) {
			
			// Get sound looping Uzi sound
			RSound s = mContext.Resources.GetSound(RConstants.SoundId.UziRepeat);

			if (play && IsSoundOn) {
				mContext.Sound.Play(s, false);
			} else {
				mContext.Sound.Stop(s);
			}
		}
		#endregion

		#region autoScrolling, manualScrolling
		/// <summary>
		/// Scroll game screen when mouse is at screen borders.
		/// Return true if scrolling was performed.
		/// </summary>
		private bool autoScrolling()
		{
			if (!mMousePos.IsEmpty) {
				// Get current screen position
				Point p = mContext.Render2D.GetScreenScroll(RConstants.ScreenId.GameScreen);

				// Get mouse pos relative to the screen position
				int x = mMousePos.X - p.X;
				int y = mMousePos.Y - p.Y;

				// Initialize new scroll position with screen position
				int u = p.X;
				int v = p.Y;

				// Adjust horz position
				if (x < RGameConstants.ScrollArea) {
					u -= RGameConstants.ScrollIncr;
				}
				if (y < RGameConstants.ScrollArea) {
					v -= RGameConstants.ScrollIncr;
				}
				if (x > 224) {
					u += RGameConstants.ScrollIncr;
				}
				if (y > 204) {
					v += RGameConstants.ScrollIncr;
				}

				// Clip position to game screen bounds
				u = Math.Max(0, Math.Min(u, 240));
				v = Math.Max(0, Math.Min(v, 140));

				// Return true if there is a change
				if (p.X != u || p.Y != v) {
					mContext.Render2D.ScrollScreen(RConstants.ScreenId.GameScreen, u, v);
					return true;
				}
			}

			// No scrolling performed
			return false;
		}

		private void manualScrolling(Point relativePos)
		{
			if (!relativePos.IsEmpty) {
				// Get current screen position
				Point p = mContext.Render2D.GetScreenScroll(RConstants.ScreenId.GameScreen);

				// Set a fixed scroll step of 10 px
				int x = (relativePos.X < 0) ? -RGameConstants.ScrollIncr :
					(relativePos.X > 0) ? RGameConstants.ScrollIncr : 0;
				int y = (relativePos.Y < 0) ? -RGameConstants.ScrollIncr :
					(relativePos.Y > 0) ? RGameConstants.ScrollIncr : 0;

				// Initialize new scroll position with screen position
				int u = p.X + x;
				int v = p.Y + y;

				// Clip position to game screen bounds
				u = Math.Max(0, Math.Min(u, 240));
				v = Math.Max(0, Math.Min(v, 140));

				// Scroll if there is a change
				if (p.X != u || p.Y != v) {
					mContext.Render2D.ScrollScreen(RConstants.ScreenId.GameScreen, u, v);
				}
			}
		}
		#endregion

		#region funTimer
		private void continueFunTimer() {
			// not initialized: start timer
			if (mFunTimerLimit == 0) {
				mFunTimer = DateTime.Now;
				mFunTimerLimit = mRandom.Next(RGameConstants.FunTimerMin, RGameConstants.FunTimerMax);
				return;
			}

			// Check for timer expiration
			if ((DateTime.Now - mFunTimer).Seconds >= mFunTimerLimit) {
				// Time out: play sound and stop timer
				makeFunSound();
				mFunTimerLimit = 0;
			}
		}

		private void stopFunTimer() {
			mFunTimerLimit = 0;
		}
		#endregion

		#region menuClicked
		private void menuClicked(Point pos) {
			// The menu is a grid of 24 px buttons, 4 by 2; clicks at x 96 or more select nothing.
			if (pos.Y < 24) {
				if (pos.X < 24) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponGun));
				} else if (pos.X < 48) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponUzi));
				} else if (pos.X < 72) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponMine));
				} else if (pos.X < 96) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponElec));
				}
			} else {
				if (pos.X < 24) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponBull));
				} else if (pos.X < 48) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponCoke));
				} else if (pos.X < 72) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponDynamite));
				} else if (pos.X < 96) {
					PostEvent(new REvent(REvent.EventId.ChangeWeapon,
						RConstants.SpriteId.WeaponFlag));
				}
			}
		}
		#endregion

		#region renderBackground, renderMenu, renderSprites
		/// <summary>
		/// Draw background. The background sprite must be drawn repeatedly.
		/// </summary>
		private void renderBackground()
		{
			RSprite s = mContext.Resources.GetSprite(RConstants.SpriteId.MainBackground);
			Size sizeMap = mContext.Render2D.GetScreenSize(RConstants.ScreenId.GameScreen);

			for(int y = 0; y < sizeMap.Height; y += s.Size.Height) {
				for(int x = 0; x < sizeMap.Width; x += s.Size.Width) {
					mContext.Render2D.DrawSprite(
						RConstants.ScreenId.GameScreen, s, x, y);
				}
			}
		}

		/// <summary>
		/// Draw menu: panel and all buttons
		/// </summary>
		private void renderMenu()
		{
			// Draw panel
			mContext.Render2D.DrawSprite(
				RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.MenuBackground),
				0, 0);

			// Draw screen background to indicate coords onscreen
			Point pScreen = mContext.Render2D.GetScreenScroll(RConstants.ScreenId.GameScreen);
			mContext.Render2D.DrawSprite(
				RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.NerdFinderBack),
				RGameConstants.NerdFinderX + pScreen.X / RGameConstants.NerdFinderScaleX,
				RGameConstants.NerdFinderY + pScreen.Y / RGameConstants.NerdFinderScaleY);
			
			// Draw all buttons, selected if clicked.
			// Each RSprite contains two sprites: first one is normal, second one is selected
			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponGun, 
					mCurrentWeapon == RConstants.SpriteId.WeaponGun ? 1 : 0), 0, 0);

			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponUzi, 
					mCurrentWeapon == RConstants.SpriteId.WeaponUzi ? 1 : 0), 24, 0);

			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponMine, 
					mCurrentWeapon == RConstants.SpriteId.WeaponMine ? 1 : 0), 48, 0);

			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponElec, 
					mCurrentWeapon == RConstants.SpriteId.WeaponElec ? 1 : 0), 72, 0);

			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponBull, 
					mCurrentWeapon == RConstants.SpriteId.WeaponBull ? 1 : 0), 0, 24);

			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponCoke, 
					mCurrentWeapon == RConstants.SpriteId.WeaponCoke ? 1 : 0), 24, 24);

			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponDynamite, 
					mCurrentWeapon == RConstants.SpriteId.WeaponDynamite ? 1 : 0), 48, 24);

			mContext.Render2D.DrawSprite(RConstants.ScreenId.MenuScreen,
				mContext.Resources.GetSprite(RConstants.SpriteId.WeaponFlag, 
					mCurrentWeapon == RConstants.SpriteId.WeaponFlag ? 1 : 0), 72, 24);
		}

		/// <summary>
		/// Render all the RSprites present in all Tables
		/// </summary>
		private void renderSprites()
		{
			RSprite s;
			int i;

			// Draw mines
			for(i = mMineTable.Count - 1; i >= 0; --i) {
				RMine m = (RMine) mMineTable[i];

				s = mContext.Resources.GetSprite(m.SpriteId);
				mContext.Render2D.DrawSprite(
					RConstants.ScreenId.GameScreen, s, m.Position.X, m.Position.Y);

				if (m.IsExploded) {
					// Simply remove exploded mines
					mMineTable.RemoveAt(i);
				}
			}

			// Draw dead nerds
			foreach(RNerd n in mNerdTable) {
				if (!n.IsAlive && n.Visible) {
					s = mContext.Resources.GetSprite(n.DeadSpriteId);
					mContext.Render2D.DrawSprite(
						RConstants.ScreenId.GameScreen, s, n.Position.X, n.Position.Y);
				}
			}

			// Draw bulldozers
			for(i = mBullTable.Count - 1; i >= 0; --i) {
				RBulldozer b = (RBulldozer) mBullTable[i];

				// Get sprite with toggle, so each frame is displayed with toggle
				s = mContext.Resources.GetSprite(b.SpriteId, mSpriteToggle);

				mContext.Render2D.DrawSprite(
					RConstants.ScreenId.GameScreen, s, b.Position.X, b.Position.Y);

				if (!b.IsVisible) {
					// Remove bulldozers that left the screen
					mBullTable.RemoveAt(i);
					// The looping sound stops only when the last bulldozer has left.
					if (mBullTable.Count == 0) {
						// No bulldozer left, stop sound
						stopBulldozerSound();
					}
				}
			}

			// Draw coke cans
			for(i = mCokeTable.Count - 1; i >= 0; --i) {
				RCokeCan c = (RCokeCan) mCokeTable[i];
				if (c.IsExploded) {
					// use frame #1, then forget about coke can
					s = mContext.Resources.GetSprite(c.SpriteId, 1);
					mCokeTable.RemoveAt(i);

				} else {
					// Displays first frame (buttoned can)
					s = mContext.Resources.GetSprite(c.SpriteId, 0);
				}
				mContext.Render2D.DrawSprite(
					RConstants.ScreenId.GameScreen, s, c.Position.X, c.Position.Y);
			}

			// Collect live Nerd locations for the nerd finder on the menu
			// screen, and draw live nerds on the game screen.
			ArrayList finderPoints = new ArrayList(mNerdTable.Count);

			// The live count is rebuilt here each frame and drives IsFinished and the title.
			mNbNerds = 0;

			foreach(RNerd n in mNerdTable) {
				
				if (!n.IsAlive)
					continue;

				mNbNerds += 1;
				finderPoints.Add(new Point(n.Position.X / RGameConstants.NerdFinderScaleX,
					n.Position.Y / RGameConstants.NerdFinderScaleY));

				// Dislay live nerds sprite
				RConstants.SpriteId index;
				
				if (n.IsElec) {
					index = RConstants.SpriteId.NerdElec;
				} else if (n.Speed > 0) {
					// quantized to quarter turns
					int dirIndex = (int)((n.Direction + Math.PI / 4.0) * (2.0 / Math.PI));
					
					// Get matching move sprite
					index = mSpriteDir[dirIndex & 3];
				} else {
					index = RConstants.SpriteId.NerdFix;
				}
							
				// Get sprite with toggle
				s = mContext.Resources.GetSprite(index, mSpriteToggle);
				mContext.Render2D.DrawSprite(
					RConstants.ScreenId.GameScreen, s, n.Position.X, n.Position.Y);
			}

			// Draw nerd locations on the nerd finder
			mContext.Render2D.DrawPoints(
				RConstants.ScreenId.MenuScreen,
				new Point(RGameConstants.NerdFinderX, RGameConstants.NerdFinderY),
				finderPoints,
				mContext.Resources.GetSprite(RConstants.SpriteId.NerdFinderPoint));
			
			// Draw mouse click effect, if any
			if (!mShootPos.IsEmpty) {
				mContext.Render2D.DrawSprite(
					RConstants.ScreenId.GameScreen,
					mContext.Resources.GetSprite(
						RConstants.SpriteId.ShootImpact),
					mShootPos.X - 8,
					mShootPos.Y - 8);

				// The impact marker is shown for one frame only.
				mShootPos = Point.Empty;
			}

			// Toggle frame sprites
			mSpriteToggle = 1 - mSpriteToggle;
		}
		#endregion

		#region make*Sounds
		private void makeAhSound() {
			if (!IsSoundOn)
				return;

			// For each sound, there is 10 sound variants indexed [0-9]
			// Pick one randomly, recording which ones have been used.
			// When all sounds have been played once, reset the sound
			// history.
			// The history variable is a bit field.

			int index;
			int mask;

			// The loop always ends because the history is reset once all ten bits are set, so at
			// least one bit is clear on entry. A bit is added only after a sound is played.
			do {
				index = mRandom.Next(RConstants.NbSoundDeadAh);
				mask = 1 << index;
			} while((mAhSoundVariant & mask) != 0);

			mContext.Sound.Play(
				mContext.Resources.GetSound(
					RConstants.SoundId.DeadAhVariant, index));

			mAhSoundVariant |= mask;
			// 1023 is the mask with all 10 bits on.
			if (mAhSoundVariant == 1023) {
				mAhSoundVariant = 0;
			}
		}
		
		private void makeFunSound() {
			if (!IsSoundOn)
				return;

			// For each sound, there is 4 sound variants indexed [0-3]
			// Pick one randomly, recording which ones have been used.
			// When all sounds have been played once, reset the sound
			// history.
			// The history variable is a bit field.

			int index;
			int mask;

			// Ends for the same reason as the death sound: the history is cleared once all four
			// bits are set, so some variant is always free.
			do {
				index = mRandom.Next(RConstants.NbSoundFun);
				mask = 1 << index;
			} while((mFunSoundVariant & mask) != 0);

			mContext.Sound.Play(
				mContext.Resources.GetSound(
					RConstants.SoundId.FunVariant, index));

			mFunSoundVariant |= mask;
			// 15 is the mask with all 4 bits on.
			if (mFunSoundVariant == 15) {
				mFunSoundVariant = 0;
			}
		}
		#endregion

		#region start/stopBulldozerSound
		private void startBulldozerSound() {
			if (!IsSoundOn)
				return;

			RSound s = mContext.Resources.GetSound(RConstants.SoundId.BullRepeat);
			mContext.Sound.Play(s, false);
		}

		/// <summary>
		/// Stop looping bulldozer sound
		/// </summary>
		private void stopBulldozerSound() {
			RSound s = mContext.Resources.GetSound(RConstants.SoundId.BullRepeat);
			mContext.Sound.Stop(s);
		}
		#endregion startBulldozerSound

	}
}
