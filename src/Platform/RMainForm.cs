using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Cyneren.Nerdkill.Engine;

namespace Cyneren.Nerdkill.Platform {
    /// <summary>
    /// The game's window, its renderer and its input. The game view (240 x 220) shows the field
    /// (480 x 360) from the scroll position, and the menu panel lies below it. The game and the menu
    /// are drawn into back buffers, and SwapBuffers puts the visible part of both into the frame that
    /// the window paints. Mouse and menu events go to the game process; keys wait for
    /// UpdateInputState.
    /// </summary>
    public class RMainForm : Form, IEngine2D, IEngineInput {
        private const int kViewWidth = RConstants.WindowWidth;
        private const int kViewHeight = RConstants.WindowHeight - RConstants.MenuHeight;

        private IEngineContext mContext;
        private Bitmap mGameScreen = new Bitmap(RConstants.BackWidth, RConstants.BackHeight);
        private Bitmap mMenuScreen = new Bitmap(RConstants.MenuWidth, RConstants.MenuHeight);
        private Bitmap mFrame = new Bitmap(RConstants.WindowWidth, RConstants.WindowHeight);
        private Graphics mGameGraphics;
        private Graphics mMenuGraphics;
        /// <summary>
        /// Transparent sprites leave their magenta pixels out.
        /// </summary>
        private ImageAttributes mColorKey = new ImageAttributes();
        private Point mScroll = Point.Empty;

        private bool mSplash = false;
        private bool mPauseScreen = false;
        private bool mFocusLost = false;
        private bool mMustReloadSprites = false;

        private Queue mPressedKeys = new Queue();
        private Queue mKeyEvents = new Queue();

        private MainMenu mMenuBar;
        private MenuItem mSoundItem;
        /// <summary>
        /// Sprites load after the splash is shown, so it is repainted until it is taken down.
        /// </summary>
        private Timer mSplashTimer = new Timer();

        public RMainForm() {
            mGameGraphics = Graphics.FromImage(mGameScreen);
            mMenuGraphics = Graphics.FromImage(mMenuScreen);
            mColorKey.SetColorKey(Color.Magenta, Color.Magenta);
            mSplashTimer.Interval = 100;
            mSplashTimer.Tick += delegate { Invalidate(); };

            mSoundItem = new MenuItem("Sound", new EventHandler(onSound));
            mSoundItem.Checked = true;
            mMenuBar = new MainMenu(new MenuItem[] {
                new MenuItem("Game", new MenuItem[] {
                    new MenuItem("Restart", new EventHandler(onRestart)),
                    mSoundItem,
                    new MenuItem("Full screen", new EventHandler(onFullScreen)) }) });
            // In full screen the menu bar is gone: the right button brings this menu to leave it.
            ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem("Full screen", new EventHandler(onFullScreen)) });

            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.UserPaint, true);
            Text = "Nerdkill";
            MaximizeBox = false;
            SetFullScreen(false);
        }

        #region IEngine2D
        public bool Pause {
            set { ShowPauseScreen(value); }
        }

        public bool FocusLost {
            get { return mFocusLost; }
        }

        /// <summary>
        /// The sprites are plain bitmaps that this window never loses, so only a caller sets it.
        /// </summary>
        public bool MustReloadSprites {
            get { return mMustReloadSprites; }
            set { mMustReloadSprites = value; }
        }

        public bool IsFullScreen {
            get { return FormBorderStyle == FormBorderStyle.None; }
        }

        public void SetContext(IEngineContext context) {
            mContext = context;
        }

        public void ShowWindow() {
            Show();
        }

        public void ShowSplashScreen(bool show) {
            mSplash = show;
            mSplashTimer.Enabled = show;
            Invalidate();
        }

        public void ShowPauseScreen(bool show) {
            mPauseScreen = show;
            Invalidate();
        }

        /// <summary>
        /// Full screen drops the title bar, the border and the menu bar, as on the handheld.
        /// </summary>
        public void SetFullScreen(bool fullScreen) {
            Menu = fullScreen ? null : mMenuBar;
            // Sized again once the menu bar is gone, before the border goes: under a window manager
            // the window otherwise keeps the menu bar's height.
            ClientSize = new Size(RConstants.WindowWidth, RConstants.WindowHeight);
            FormBorderStyle = fullScreen ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
            ClientSize = new Size(RConstants.WindowWidth, RConstants.WindowHeight);
        }

        public void SwapBuffers() {
            using (Graphics g = Graphics.FromImage(mFrame)) {
                g.DrawImage(mGameScreen, new Rectangle(0, 0, kViewWidth, kViewHeight),
                    new Rectangle(mScroll.X, mScroll.Y, kViewWidth, kViewHeight), GraphicsUnit.Pixel);
                g.DrawImage(mMenuScreen, new Rectangle(0, kViewHeight, RConstants.MenuWidth, RConstants.MenuHeight),
                    new Rectangle(0, 0, RConstants.MenuWidth, RConstants.MenuHeight), GraphicsUnit.Pixel);
            }
        }

        public void UpdateBuffer() {
            Invalidate();
            Update();
        }

        public void DisplayTitle(string title) {
            if (Text != title) {
                Text = title;
            }
        }

        public Size GetScreenSize(RConstants.ScreenId screen) {
            if (screen == RConstants.ScreenId.GameScreen) {
                return new Size(RConstants.BackWidth, RConstants.BackHeight);
            }
            return new Size(RConstants.MenuWidth, RConstants.MenuHeight);
        }

        public Point GetScreenScroll(RConstants.ScreenId screen) {
            return (screen == RConstants.ScreenId.GameScreen) ? mScroll : Point.Empty;
        }

        public void ScrollScreen(RConstants.ScreenId screen, int x, int y) {
            if (screen == RConstants.ScreenId.GameScreen) {
                mScroll = new Point(x, y);
            }
        }

        public void DrawSprite(RConstants.ScreenId screen, RSprite sprite, int x, int y) {
            Graphics g = (screen == RConstants.ScreenId.GameScreen) ? mGameGraphics : mMenuGraphics;
            g.DrawImage((Image)sprite.SpriteData, new Rectangle(x, y, sprite.Size.Width, sprite.Size.Height),
                sprite.Origin.X, sprite.Origin.Y, sprite.Size.Width, sprite.Size.Height,
                GraphicsUnit.Pixel, sprite.IsTransparent ? mColorKey : null);
        }

        public void DrawPoints(RConstants.ScreenId screen, Point origin, ArrayList points, RSprite sprite) {
            foreach (Point p in points) {
                DrawSprite(screen, sprite, origin.X + p.X, origin.Y + p.Y);
            }
        }
        #endregion

        #region IEngineInput
        public void UpdateInputState() {
            while (mPressedKeys.Count > 0) {
                mKeyEvents.Enqueue(new REvent((string)mPressedKeys.Dequeue()));
            }
        }

        public REvent GetNextEvent() {
            return (mKeyEvents.Count > 0) ? (REvent)mKeyEvents.Dequeue() : null;
        }
        #endregion

        #region window events
        protected override void OnPaint(PaintEventArgs e) {
            Rectangle window = new Rectangle(0, 0, RConstants.WindowWidth, RConstants.WindowHeight);
            if (!mSplash) {
                e.Graphics.DrawImage(mFrame, window);
                if (mPauseScreen) {
                    paintPauseScreen(e.Graphics);
                }
                return;
            }
            RSprite splash = (mContext == null) ? null : mContext.Resources.GetSprite(RConstants.SpriteId.SplashScreen);
            if (splash != null) {
                e.Graphics.DrawImage((Image)splash.SpriteData, window,
                    splash.Origin.X, splash.Origin.Y, splash.Size.Width, splash.Size.Height, GraphicsUnit.Pixel);
            } else {
                e.Graphics.FillRectangle(Brushes.Black, window);
            }
        }

        private void paintPauseScreen(Graphics g) {
            Rectangle view = new Rectangle(0, 0, kViewWidth, kViewHeight);
            using (Brush shade = new SolidBrush(Color.FromArgb(160, Color.Black)))
            using (StringFormat centered = new StringFormat()) {
                g.FillRectangle(shade, view);
                centered.Alignment = StringAlignment.Center;
                centered.LineAlignment = StringAlignment.Center;
                g.DrawString("Pause", Font, Brushes.White, view, centered);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            Keys k = e.KeyCode;
            if (k == Keys.Left || k == Keys.Right || k == Keys.Up || k == Keys.Down) {
                post(new REvent(REvent.EventId.Scroll, new Point(
                    (k == Keys.Left) ? -1 : (k == Keys.Right) ? 1 : 0,
                    (k == Keys.Up) ? -1 : (k == Keys.Down) ? 1 : 0)));
            } else if (k == Keys.Escape) {
                mPressedKeys.Enqueue("esc");
            } else if (k == Keys.Pause) {
                mPressedKeys.Enqueue("pause");
            } else if (k >= Keys.D0 && k <= Keys.D9) {
                mPressedKeys.Enqueue(((int)(k - Keys.D0)).ToString());
            } else {
                // Letters and function keys by their name: "F", "F1".
                mPressedKeys.Enqueue(k.ToString());
            }
            base.OnKeyDown(e);
        }

        protected override bool IsInputKey(Keys keyData) {
            return true;
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            postMouse(REvent.EventId.MouseClick, e);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            postMouse(REvent.EventId.MouseUp, e);
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            postMouse(REvent.EventId.MouseMoved, e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseEnter(EventArgs e) {
            post(new REvent(REvent.EventId.MouseIn));
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e) {
            post(new REvent(REvent.EventId.MouseOut));
            base.OnMouseLeave(e);
        }

        protected override void OnActivated(EventArgs e) {
            mFocusLost = false;
            base.OnActivated(e);
        }

        protected override void OnDeactivate(EventArgs e) {
            mFocusLost = true;
            base.OnDeactivate(e);
        }

        /// <summary>
        /// Closing the window quits the game: the loop ends, and the window goes with the rest.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                post(new REvent(REvent.EventId.Quit));
            }
            base.OnFormClosing(e);
        }

        private void onRestart(object sender, EventArgs e) {
            post(new REvent(REvent.EventId.Restart));
        }

        private void onSound(object sender, EventArgs e) {
            mSoundItem.Checked = !mSoundItem.Checked;
            post(new REvent(mSoundItem.Checked ? REvent.EventId.SoundOn : REvent.EventId.SoundOff));
        }

        private void onFullScreen(object sender, EventArgs e) {
            SetFullScreen(!IsFullScreen);
        }

        /// <summary>
        /// The right button opens the context menu and fires nothing. A point on the game view is
        /// taken to the field; one on the menu panel is relative to the panel.
        /// </summary>
        private void postMouse(REvent.EventId id, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                return;
            }
            if (e.Y < kViewHeight) {
                post(new REvent(id, new Point(e.X + mScroll.X, e.Y + mScroll.Y), RConstants.ScreenId.GameScreen));
            } else {
                post(new REvent(id, new Point(e.X, e.Y - kViewHeight), RConstants.ScreenId.MenuScreen));
            }
        }

        /// <summary>
        /// The game takes no event before it has started, while the splash is up.
        /// </summary>
        private void post(REvent evt) {
            if (mContext != null && !mSplash) {
                mContext.Process.PostEvent(evt);
            }
        }
        #endregion
    }
}
