using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cyneren.Nerdkill.Core;
using Cyneren.Nerdkill.Engine;
using Cyneren.Nerdkill.Gameplay;
using Cyneren.Nerdkill.Platform;
using Cyneren.Nerdkill.Platform.RPocketSound;
using Cyneren.Nerdkill.Resources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyneren.Nerdkill.Tests {
    /// <summary>
    /// The window as a user meets it: keys, clicks and window events go through its own handlers,
    /// and Screen() is what it paints.
    /// </summary>
    public class UserForm : RMainForm {
        public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        public void Down(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public void Up(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        public void Click(int x, int y) { Down(x, y); Up(x, y); }
        public void Leave() { OnMouseLeave(EventArgs.Empty); }
        public void LoseFocus() { OnDeactivate(EventArgs.Empty); }
        public void GetFocus() { OnActivated(EventArgs.Empty); }
        public void MenuClick(int item) { Menu.MenuItems[0].MenuItems[item].PerformClick(); }

        public Bitmap Screen() {
            Bitmap b = new Bitmap(RConstants.WindowWidth, RConstants.WindowHeight);
            using (Graphics g = Graphics.FromImage(b)) {
                OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, b.Width, b.Height)));
            }
            return b;
        }
    }

    /// <summary>
    /// The game's parts made and joined as RMainLoop does; Start and Frame run the steps of
    /// RCoreLoop.Loop, without its waits. The device stand-in writes to a file of the test's own.
    /// </summary>
    public sealed class Game : IDisposable {
        public readonly string Device = Path.GetTempFileName();
        public readonly RGameNerdkill Process = new RGameNerdkill();
        public readonly UserForm Form = new UserForm();
        public readonly RSoundPlayer Sound;
        public readonly RCoreLoop Core = new RCoreLoop();
        public readonly Resourcerer Resources = new Resourcerer();

        public Game() {
            Environment.SetEnvironmentVariable("WAVEOUT_FILE", Device);
            Sound = new RSoundPlayer();
            Core.Process = Process;
            Core.Render2D = Form;
            Core.Sound = Sound;
            Core.Input = Form;
            Core.Resources = Resources;
            Form.ShowWindow();
        }

        public void Start() {
            Resources.SetContext(Core);
            Form.SetContext(Core);
            Form.ShowSplashScreen(true);
            Resources.LoadSounds();
            Process.Initialize(Core);
            Process.IsRunning = Resources.LoadSprites();
            Form.UpdateInputState();
            Form.ShowSplashScreen(false);
        }

        public void Frame(int count = 1) {
            for (int i = 0; i < count; i++) {
                if (!Form.FocusLost) {
                    Form.UpdateInputState();
                    Process.ProcessEvents(Core);
                    Process.ProcessFrame(Core);
                    Form.SwapBuffers();
                    Form.UpdateBuffer();
                }
                Application.DoEvents();
            }
        }

        public long Played {
            get { return new FileInfo(Device).Length; }
        }

        public Color ColorOf(RConstants.SpriteId id, int frame = 0) {
            RSprite s = Resources.GetSprite(id, frame);
            return ((Bitmap)s.SpriteData).GetPixel(s.Origin.X, s.Origin.Y);
        }

        /// <summary>
        /// The pixels of the colour in the area, row by row, in window coordinates.
        /// </summary>
        public List<Point> Pixels(Color c, Rectangle area) {
            List<Point> found = new List<Point>();
            using (Bitmap screen = Form.Screen()) {
                for (int y = area.Top; y < area.Bottom; y++)
                    for (int x = area.Left; x < area.Right; x++)
                        if (screen.GetPixel(x, y).ToArgb() == c.ToArgb())
                            found.Add(new Point(x, y));
            }
            return found;
        }

        /// <summary>
        /// The first pixel of the colour in the area, or Point.Empty.
        /// </summary>
        public Point Find(Color c, Rectangle area) {
            return Pixels(c, area).FirstOrDefault();
        }

        /// <summary>
        /// Whether the window shows something else after the frames.
        /// </summary>
        public bool Changes(int frames) {
            using (Bitmap before = Form.Screen()) {
                Frame(frames);
                using (Bitmap after = Form.Screen())
                    for (int y = 0; y < after.Height; y++)
                        for (int x = 0; x < after.Width; x++)
                            if (before.GetPixel(x, y) != after.GetPixel(x, y))
                                return true;
            }
            return false;
        }

        /// <summary>
        /// A live nerd in the middle of the view, away from the borders that scroll it.
        /// </summary>
        public Point FindNerd() {
            Point p = Find(ColorOf(RConstants.SpriteId.NerdFix), new Rectangle(24, 24, 184, 164));
            Assert.False(p.IsEmpty, "no live nerd in the view");
            return p;
        }

        public string Title {
            get { return Form.Text; }
        }

        public void Dispose() {
            Resources.Dispose();
            Core.Dispose();
            Sound.Dispose();
            Form.Dispose();
            Process.Dispose();
            File.Delete(Device);
        }
    }
}
