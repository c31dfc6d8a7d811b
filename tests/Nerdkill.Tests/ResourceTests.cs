/*
 * Tests that Resourcerer loads every sprite frame and sound variant, that the intro plays while
 * the splash is up, and that a sprite reload refills the same RSprite objects. Each test builds a
 * Game, which joins the window, sound player and resources into an RCoreLoop and points the sound
 * device at a temporary file. The loop tests press Escape before calling Core.Loop.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cyneren.Nerdkill.Engine;
using Xunit;
using Sp = Cyneren.Nerdkill.Engine.RConstants.SpriteId;
using So = Cyneren.Nerdkill.Engine.RConstants.SoundId;

namespace Cyneren.Nerdkill.Tests {
    /// <summary>
    /// Resourcerer under RCoreLoop, with the other parts joined as RMainLoop joins them.
    /// </summary>
    public class ResourceTests {
        /// <summary>
        /// Must list the same sprites as Resourcerer's two-frame list, or a second frame goes
        /// unchecked.
        /// </summary>
        static readonly Sp[] TwoFrames = {
            Sp.NerdFix, Sp.NerdMovLeft, Sp.NerdMovRight, Sp.NerdMovUp, Sp.NerdMovDown, Sp.NerdElec,
            Sp.WeaponGun, Sp.WeaponUzi, Sp.WeaponMine, Sp.WeaponElec, Sp.WeaponBull, Sp.WeaponCoke,
            Sp.WeaponDynamite, Sp.WeaponFlag, Sp.Bulldozer, Sp.CokeCan
        };

        [Fact]
        public void EverySpriteFrameAndSoundVariantTheGameAsksForIsLoaded() {
            using (Game g = new Game()) {
                g.Start();
                Assert.True(g.Process.IsRunning);
                foreach (Sp id in Enum.GetValues(typeof(Sp))) {
                    RSprite first = g.Resources.GetSprite(id);
                    Assert.IsType<Bitmap>(first.SpriteData);
                    Assert.Equal(id, first.Id);
                    if (TwoFrames.Contains(id)) {
                        RSprite second = g.Resources.GetSprite(id, 1);
                        // LoadSprites slices one image side by side, so both frames share its
                        // bitmap and frame 1 starts one frame width right: a 16-wide nerd frame 1
                        // sits at (16, 0).
                        Assert.Same(first.SpriteData, second.SpriteData);
                        Assert.Equal(first.Size, second.Size);
                        Assert.Equal(new Point(first.Size.Width, 0), second.Origin);
                    }
                }
                Assert.Equal(new Size(16, 16), g.Resources.GetSprite(Sp.NerdMovLeft, 1).Size);
                Assert.Equal(new Size(24, 24), g.Resources.GetSprite(Sp.WeaponFlag, 1).Size);
                foreach (So id in Enum.GetValues(typeof(So))) {
                    // These counts must match the FunVariant and DeadAhVariant counts LoadSounds
                    // uses.
                    int variants = (id == So.FunVariant) ? 4 : (id == So.DeadAhVariant) ? 10 : 1;
                    for (int v = 0; v < variants; v++) {
                        RSound sound = g.Resources.GetSound(id, v);
                        // LoadSounds only makes a buffer when HasSound is true, so this also needs
                        // the sound device to be found.
                        Assert.IsAssignableFrom<RISoundReader>(sound.SoundData);
                        Assert.Equal(id == So.UziRepeat || id == So.BullRepeat, sound.IsAutoRepeat);
                    }
                }
            }
        }

        [Fact]
        public void IntroPlaysAtStartWhileTheSplashStaysUp() {
            using (Game g = new Game()) {
                g.Form.Press(Keys.Escape);
                Stopwatch watch = Stopwatch.StartNew();
                Assert.True(g.Core.Loop());
                // NerdIn lasts 1.5 s; the wait may end as its last buffer starts.
                Assert.True(watch.ElapsedMilliseconds >= 1300, "the splash went at " + watch.ElapsedMilliseconds);
                // Played is the length of the device file, so it grows only when sound data was
                // written.
                Assert.True(g.Played >= 16538, "the intro was not played");
            }
        }

        [Fact]
        public void SpriteReloadRefillsTheSameSprites() {
            using (Game g = new Game()) {
                // Loading once before the loop means any later load takes LoadSprites' refill
                // branch instead of making new sprites.
                g.Resources.SetContext(g.Core);
                Assert.True(g.Resources.LoadSprites());
                RSprite nerd = g.Resources.GetSprite(Sp.NerdFix, 1);
                object bitmap = nerd.SpriteData;
                g.Form.MustReloadSprites = true;
                g.Form.Press(Keys.Escape);
                g.Core.Loop();
                Assert.False(g.Form.MustReloadSprites);
                Assert.Same(nerd, g.Resources.GetSprite(Sp.NerdFix, 1));
                Assert.NotSame(bitmap, nerd.SpriteData);
                // After the refill the second frame still starts one 16-pixel frame to the right.
                Assert.Equal(new Point(16, 0), nerd.Origin);
            }
        }
    }
}
