using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Cyneren.Nerdkill.Engine;
using Cyneren.Nerdkill.Gameplay;
using Xunit;
using Sp = Cyneren.Nerdkill.Engine.RConstants.SpriteId;

namespace Cyneren.Nerdkill.Tests {
    /// <summary>
    /// The game's jobs, from the window: the user's keys, clicks and menu, frames run as the loop
    /// runs them, and what the window then shows.
    /// </summary>
    public class WindowTests {
        /// <summary>
        /// The field view is 240 by 220. The panel is the 48 rows below it, holding two rows of
        /// 24-pixel buttons. Together they make 240 by 268, the window's client size.
        /// </summary>
        static readonly Rectangle View = new Rectangle(0, 0, 240, 220);
        static readonly Rectangle Panel = new Rectangle(0, 220, 240, 48);

        /// <summary>
        /// The top-left corner of all the pixels of the colour in the area.
        /// </summary>
        static Point Corner(Game g, Color c, Rectangle area) {
            // X and Y are minimised separately, so the corner of the bounding box may hold no such
            // pixel. With no pixel of the colour at all, Min throws.
            List<Point> pixels = g.Pixels(c, area);
            return new Point(pixels.Min(p => p.X), pixels.Min(p => p.Y));
        }

        /// <summary>
        /// A started game that has taken the key in a frame.
        /// </summary>
        static Game StartedWith(Keys key) {
            // The key is pressed before the first frame, so that frame handles it.
            Game g = new Game();
            g.Start();
            g.Form.Press(key);
            g.Frame();
            return g;
        }

        [Fact]
        public void StartShowsSplashThenFieldWithNerdsMenuAndFinder() {
            using (Game g = new Game()) {
                g.Resources.SetContext(g.Core);
                g.Form.SetContext(g.Core);
                g.Form.ShowSplashScreen(true);
                g.Resources.LoadSounds();
                g.Process.Initialize(g.Core);
                g.Process.IsRunning = g.Resources.LoadSprites();
                Assert.Equal(new Point(0, 0), g.Find(g.ColorOf(Sp.SplashScreen), View));
                g.Form.ShowSplashScreen(false);

                g.Frame();
                Assert.Equal("40 nerds left", g.Title);
                g.FindNerd();
                Assert.Equal(new Point(0, 220), g.Find(g.ColorOf(Sp.WeaponGun, 1), Panel));
                // 7 * 24 * 24 = 4032 pixels, which is seven whole 24 by 24 buttons. The eighth, at
                // (0, 220), shows the selected frame.
                Assert.Equal(7 * 24 * 24, g.Pixels(g.ColorOf(Sp.WeaponGun, 0), Panel).Count);
                // The finder moves by a twentieth of the scroll, rounded down. It sits at (209,
                // 242) at scroll (0, 0), one pixel on each way at (30, 20), and 12 and 7 on at
                // (240, 140).
                Assert.Equal(new Point(209, 242), Corner(g, g.ColorOf(Sp.NerdFinderBack), Panel));
                Assert.False(g.Find(g.ColorOf(Sp.NerdFinderPoint), Panel).IsEmpty);
                Assert.True(g.Changes(1), "the nerds stand still");
            }
        }

        [Fact]
        public void GunKillsTheNerdClicked() {
            using (Game g = StartedWith(Keys.D7)) {
                // (12, 232) is the middle of the first button.
                g.Form.Click(12, 220 + 12);
                g.Frame();
                Point nerd = g.FindNerd();
                long played = g.Played;
                g.Form.Click(nerd.X, nerd.Y);
                g.Frame();
                Assert.Equal("39 nerds left", g.Title);
                Assert.False(g.Find(g.ColorOf(Sp.NerdDeadNormal), View).IsEmpty);
                // This gives the shot time to reach the device before its byte count is read.
                Thread.Sleep(400);
                Assert.True(g.Played > played, "no shot was heard");

                // A minute after its death the body is gone.
                FieldInfo nerds = typeof(RGameNerdkill).GetField("mNerdTable", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (RNerd n in (ArrayList)nerds.GetValue(g.Process))
                    if (!n.IsAlive)
                        n.DeadTick = DateTime.Now.Ticks - 60 * TimeSpan.TicksPerSecond;
                g.Frame();
                Assert.True(g.Find(g.ColorOf(Sp.NerdDeadNormal), View).IsEmpty);
            }
        }

        [Fact]
        public void UziFiresWhileTheButtonIsHeld() {
            using (Game g = StartedWith(Keys.U)) {
                Point nerd = g.FindNerd();
                g.Form.Down(nerd.X, nerd.Y);
                g.Frame();
                Assert.Equal("39 nerds left", g.Title);
                nerd = g.FindNerd();
                g.Form.Move(nerd.X, nerd.Y);
                g.Frame();
                Assert.Equal("38 nerds left", g.Title);
                // After Up, moving over a nerd fires no more.
                g.Form.Up(nerd.X, nerd.Y);
                nerd = g.FindNerd();
                g.Form.Move(nerd.X, nerd.Y);
                g.Frame();
                Assert.Equal("38 nerds left", g.Title);
            }
        }

        [Fact]
        public void MinesGoOffUnderANerdAndSetOffTheOthers() {
            using (Game g = StartedWith(Keys.C)) {
                Point nerd = g.FindNerd();
                // Mines around the nerd's feet, wherever it steps next.
                for (int dx = -12; dx <= 12; dx += 12)
                    for (int dy = -12; dy <= 12; dy += 12)
                        g.Form.Click(nerd.X + 8 + dx, nerd.Y + 8 + dy);
                // The nine mines lie within 24 pixels of each other, inside the 64 chain reach, so
                // each blast sets off the rest.
                g.Frame(3);
                Assert.NotEqual("40 nerds left", g.Title);
                Thread.Sleep(600);
                g.Frame(3);
                Assert.True(g.Find(g.ColorOf(Sp.MineNormal), View).IsEmpty, "a mine near the blast is left");
            }
        }

        [Fact]
        public void ElectricBurnsTheNerdClickedDown() {
            using (Game g = StartedWith(Keys.R)) {
                Point nerd = g.FindNerd();
                g.Form.Click(nerd.X, nerd.Y);
                g.Frame();
                // The first frame only shows the burn; the nerd dies within the next ten.
                Assert.Equal("40 nerds left", g.Title);
                Assert.False(g.Find(g.ColorOf(Sp.NerdElec), View).IsEmpty);
                g.Frame(10);
                Assert.Equal("39 nerds left", g.Title);
            }
        }

        [Fact]
        public void BulldozerDrivesRightAndKillsWhatItMeets() {
            using (Game g = StartedWith(Keys.E)) {
                Point nerd = g.FindNerd();
                // Bulldozers whose blades meet the nerd's feet, wherever it steps next.
                for (int dy = -12; dy <= 12; dy += 12)
                    g.Form.Click(nerd.X + 4, nerd.Y + 4 + dy);
                g.Frame();
                int start = Corner(g, g.ColorOf(Sp.Bulldozer), View).X;
                g.Frame(2);
                Assert.Equal(start + 8, Corner(g, g.ColorOf(Sp.Bulldozer), View).X);
                Assert.NotEqual("40 nerds left", g.Title);
            }
        }

        [Fact]
        public void CokeCanFallsThenExplodes() {
            using (Game g = new Game()) {
                g.Start();
                g.Form.Press(Keys.M);
                // Each Down scrolls 10 pixels, so 14 presses reach 140, the lowest scroll.
                for (int i = 0; i < 14; i++)
                    g.Form.Press(Keys.Down);
                g.Frame();
                // At the field's bottom row, the can has at most two steps to fall.
                g.Form.Click(120, 219);
                // The can is drawn 16 pixels left of and above the click.
                Point can = new Point(104, 219 - 16);
                Point bang = Point.Empty;
                // Each frame, the falling can must be lower than before, and the burst must be
                // lower than its last place.
                for (int i = 0; i < 2 && bang.IsEmpty; i++) {
                    g.Frame();
                    bang = g.Find(g.ColorOf(Sp.CokeCan, 1), View);
                    Point falling = g.Find(g.ColorOf(Sp.CokeCan), View);
                    if (!falling.IsEmpty) {
                        Assert.True(falling.Y > can.Y);
                        can = falling;
                    }
                }
                Assert.Equal(104, bang.X);
                Assert.True(bang.Y > can.Y);
                // One frame after the burst, both sprites are gone.
                g.Frame();
                Assert.True(g.Find(g.ColorOf(Sp.CokeCan, 1), View).IsEmpty);
                Assert.True(g.Find(g.ColorOf(Sp.CokeCan), View).IsEmpty);
            }
        }

        [Fact]
        public void DynamiteKillsAroundTheClick() {
            using (Game g = StartedWith(Keys.D)) {
                Point nerd = g.FindNerd();
                g.Form.Click(nerd.X, nerd.Y);
                g.Frame();
                Assert.NotEqual("40 nerds left", g.Title);
                Assert.False(g.Find(g.ColorOf(Sp.NerdDeadExploded), View).IsEmpty);
            }
        }

        [Fact]
        public void MenuGridPicksTheWeaponUnderTheClick() {
            using (Game g = new Game()) {
                g.Start();
                Color selected = g.ColorOf(Sp.WeaponGun, 1);
                // Clicks past the two rows of four buttons pick nothing.
                g.Form.Click(100, 220 + 10);
                g.Frame();
                Assert.Equal(new Point(0, 220), g.Find(selected, Panel));
                for (int button = 0; button < 8; button++) {
                    Point cell = new Point(button % 4 * 24, 220 + button / 4 * 24);
                    // The cell's rightmost column, x + 23, still picks it.
                    g.Form.Click(cell.X + 23, cell.Y + 1);
                    g.Frame();
                    Assert.Equal(cell, g.Find(selected, Panel));
                }
                // The last button, at (72, 244), is the flag and ends the game.
                Assert.False(g.Process.IsRunning);
            }
        }

        [Fact]
        public void ScrollByArrowsAndMouseAtTheBorderWithinTheFieldAndTheFinderFollows() {
            using (Game g = new Game()) {
                g.Start();
                // Scrolling stops at 0, and each arrow press moves 10 pixels.
                g.Form.Press(Keys.Left);
                g.Form.Press(Keys.Up);
                g.Frame();
                Assert.Equal(new Point(0, 0), g.Form.GetScreenScroll(RConstants.ScreenId.GameScreen));
                g.Form.Press(Keys.Right);
                g.Form.Press(Keys.Right);
                g.Form.Press(Keys.Down);
                g.Frame();
                Assert.Equal(new Point(20, 10), g.Form.GetScreenScroll(RConstants.ScreenId.GameScreen));
                // The mouse near the right and bottom edges scrolls 10 more each way.
                g.Form.Move(235, 210);
                g.Frame();
                Assert.Equal(new Point(30, 20), g.Form.GetScreenScroll(RConstants.ScreenId.GameScreen));
                Assert.Equal(new Point(210, 243), Corner(g, g.ColorOf(Sp.NerdFinderBack), Panel));
                // Leave stops the border scroll, so only the presses count. Thirty of each would
                // reach (330, 320) but stop at (240, 140), which makes the field 480 by 360.
                g.Form.Leave();
                for (int i = 0; i < 30; i++) {
                    g.Form.Press(Keys.Right);
                    g.Form.Press(Keys.Down);
                }
                g.Frame();
                Assert.Equal(new Point(240, 140), g.Form.GetScreenScroll(RConstants.ScreenId.GameScreen));
                // At the limit, the border scroll moves the view no further.
                g.Form.Move(239, 219);
                g.Frame();
                Assert.Equal(new Point(240, 140), g.Form.GetScreenScroll(RConstants.ScreenId.GameScreen));
                Assert.Equal(new Point(221, 249), Corner(g, g.ColorOf(Sp.NerdFinderBack), Panel));
            }
        }

        [Fact]
        public void PauseStopsTheFramesAndShowsThePauseScreen() {
            using (Game g = new Game()) {
                g.Start();
                g.Frame();
                Color field = g.ColorOf(Sp.MainBackground);
                Assert.NotEmpty(g.Pixels(field, View));
                g.Form.Press(Keys.P);
                g.Frame();
                // A paused frame shows no field, and later frames change nothing.
                Assert.Empty(g.Pixels(field, View));
                Assert.False(g.Changes(2));
                // P pauses, and the Pause key resumes.
                g.Form.Press(Keys.Pause);
                g.Frame();
                Assert.NotEmpty(g.Pixels(field, View));
            }
        }

        [Fact]
        public void MenuRestartsTurnsSoundOffAndOnAndGoesFullScreen() {
            using (Game g = StartedWith(Keys.D)) {
                Point nerd = g.FindNerd();
                g.Form.Click(nerd.X, nerd.Y);
                g.Frame();
                Assert.NotEqual("40 nerds left", g.Title);
                Thread.Sleep(500);

                long played = g.Played;
                g.Form.MenuClick(0);
                g.Frame();
                Assert.Equal("40 nerds left", g.Title);
                Thread.Sleep(2000);
                // 16538 bytes is about 1.5 s at 11025 bytes a second, and the 2 s sleep leaves
                // room for it.
                Assert.True(g.Played >= played + 16538, "the intro was not played");

                // The second menu item turns sound off, so the click after it must add nothing to
                // the device. Clicking it again turns sound back on.
                g.Form.MenuClick(1);
                g.Frame();
                played = g.Played;
                g.Form.Click(100, 100);
                g.Frame();
                Thread.Sleep(400);
                Assert.Equal(played, g.Played);
                g.Form.MenuClick(1);
                g.Frame();
                g.Form.Click(100, 100);
                g.Frame();
                Thread.Sleep(400);
                Assert.True(g.Played > played);

                // Full screen drops the menu and the border. The context menu's first item brings
                // them back, with the 240 by 268 client area.
                g.Form.MenuClick(2);
                Assert.True(g.Form.IsFullScreen);
                Assert.Null(g.Form.Menu);
                Assert.Equal(FormBorderStyle.None, g.Form.FormBorderStyle);
                g.Form.ContextMenu.MenuItems[0].PerformClick();
                Assert.False(g.Form.IsFullScreen);
                Assert.NotNull(g.Form.Menu);
                Assert.Equal(new Size(240, 268), g.Form.ClientSize);
            }
        }

        [Fact]
        public void GameStandsStillWhileAnotherWindowIsActive() {
            using (Game g = new Game()) {
                g.Start();
                g.Frame();
                // While focus is lost, no frame changes the view. Once focus returns, the next
                // frame does.
                g.Form.LoseFocus();
                Assert.True(g.Form.FocusLost);
                Assert.False(g.Changes(2));
                g.Form.GetFocus();
                Assert.True(g.Changes(1));
            }
        }

        [Fact]
        public void FlagEscapeAndClosingTheWindowEndTheGame() {
            using (Game g = new Game()) {
                g.Start();
                // (84, 256) is the middle of the last button, the flag.
                g.Form.Click(72 + 12, 220 + 36);
                g.Frame();
                Assert.False(g.Process.IsRunning);
            }
            using (Game g = StartedWith(Keys.Escape)) {
                Assert.False(g.Process.IsRunning);
            }
            using (Game g = new Game()) {
                g.Start();
                g.Form.Close();
                g.Frame();
                Assert.False(g.Process.IsRunning);
                // Closing ends the game but leaves the form undisposed.
                Assert.False(g.Form.IsDisposed);
            }
        }

        [Fact]
        public void KillingTheLastNerdEndsWithCongrats() {
            using (Game g = new Game()) {
                g.Start();
                g.Form.Press(Keys.D);
                Point[] scroll = { new Point(0, 0), new Point(240, 0), new Point(0, 140), new Point(240, 140) };
                Color live = g.ColorOf(Sp.NerdFix);
                // The loop runs up to 400 frames. When no live nerd is in view, the scroll cycles
                // through the four corners, which between them show the whole 480 by 360 field.
                for (int i = 0; i < 400 && !g.Process.IsFinished; i++) {
                    Point p = g.Find(live, View);
                    if (p.IsEmpty) {
                        g.Form.ScrollScreen(RConstants.ScreenId.GameScreen, scroll[i % 4].X, scroll[i % 4].Y);
                    } else {
                        g.Form.Click(p.X, p.Y);
                        // The mouse goes back to the middle of the view so that border scrolling
                        // does not move it.
                        g.Form.Move(120, 110);
                    }
                    g.Frame();
                }
                Assert.Equal("Congrats! No nerd left!", g.Title);

                string message = null;
                // Terminate shows another form and waits on it. This WinForms timer ticks in that
                // form's message loop, takes its title and closes it; without it the test would
                // hang.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
                closer.Interval = 200;
                closer.Tick += delegate {
                    foreach (Form f in Application.OpenForms)
                        if (f != g.Form) {
                            message = f.Text;
                            f.Close();
                            closer.Stop();
                            break;
                        }
                };
                closer.Start();
                g.Process.Terminate(g.Core);
                Assert.Equal("Nerdkill C#", message);
            }
        }
    }
}
