using System;
using System.Drawing;
using Cyneren.Nerdkill.Gameplay;
using Xunit;

namespace Cyneren.Nerdkill.Tests {
    /// <summary>
    /// The ranges that the weapons rest on.
    /// </summary>
    public class RulesTests {
        [Fact]
        public void NerdIsHitOnItsSpriteOnlyWhileAlive() {
            // The sprite covers 16 by 16 pixels from the position: x and y from 100 to 115 hit,
            // while 116 or 99 miss.
            RNerd nerd = new RNerd(new Point(100, 100), 5, 0);
            Assert.True(nerd.IsHit(100, 100));
            Assert.True(nerd.IsHit(115, 115));
            Assert.False(nerd.IsHit(116, 100));
            Assert.False(nerd.IsHit(100, 99));
            nerd.Die();
            Assert.False(nerd.IsHit(108, 108));
        }

        [Theory]
        // Inside the panic range the speed falls off with the distance, away from the blast.
        [InlineData(36, 0, 5.0, 20.0, Math.PI)]
        [InlineData(0, -36, 5.0, 20.0, Math.PI / 2)]
        // Farther, within the scare square: a still nerd starts, a moving one speeds up to 40.
        [InlineData(80, 80, 0.0, 4.0, -3 * Math.PI / 4)]
        [InlineData(80, 0, 10.0, 15.0, Math.PI)]
        [InlineData(80, 0, 30.0, 40.0, Math.PI)]
        public void ScareSendsTheNerdAwayFromTheBlast(int dx, int dy, double speed, double scared, double direction) {
            RNerd nerd = new RNerd(new Point(100, 100), speed, 1.0);
            // Blasts are given around the nerd's centre, which is its position plus 8.
            nerd.Scare(108 + dx, 108 + dy);
            Assert.Equal(scared, nerd.Speed, 6);
            Assert.Equal(direction, nerd.Direction, 6);
        }

        [Fact]
        public void ScareAndExplosionReachNoFartherThan96() {
            RNerd nerd = new RNerd(new Point(100, 100), 5, 1.0);
            // Reach is checked per axis, so it is a square. 96 across and 96 up still explodes,
            // though that is about 136 in a straight line. 97 along one axis misses.
            nerd.Scare(108 + 97, 108);
            Assert.Equal(5, nerd.Speed);
            Assert.False(nerd.Explode(108, 108 - 97));
            Assert.True(nerd.IsAlive);
            Assert.True(nerd.Explode(108 + 96, 108 - 96));
            Assert.False(nerd.IsAlive);
            Assert.True(nerd.IsExploded);
            // A nerd that has exploded is not exploded again, however close the blast.
            Assert.False(nerd.Explode(108, 108));
        }

        [Fact]
        public void MineIsSetOffUnderFootAndChainsWithin64() {
            RMine mine = new RMine(new Point(100, 100));
            Assert.True(mine.Trigger(new RNerd(new Point(107, 107), 5, 0)));
            Assert.False(mine.Trigger(new RNerd(new Point(108, 100), 5, 0)));
            // The chain reaches over a square of 64 around the mine's centre, (108, 108).
            Assert.True(mine.TriggerRange(108 + 64, 108 - 64));
            Assert.False(mine.TriggerRange(108 + 65, 108));
        }

        [Fact]
        public void BulldozerHitsWithItsLowerHalfAndStopsAtTheEnd() {
            RBulldozer bull = new RBulldozer(new Point(100, 100), new Point(108, 100));
            // The blade: x 100..131, y 116..131, against the nerd's feet (x + 4, y + 8, 8 x 8).
            Assert.True(bull.Hit(new RNerd(new Point(120, 115), 5, 0)));
            Assert.False(bull.Hit(new RNerd(new Point(120, 100), 5, 0)));
            Assert.False(bull.Hit(new RNerd(new Point(128, 115), 5, 0)));
            // The second step takes it past its end at x 108, and from then on it is hidden and
            // hits nothing.
            bull.Advance();
            Assert.True(bull.IsVisible);
            bull.Advance();
            Assert.False(bull.IsVisible);
            Assert.False(bull.Hit(new RNerd(new Point(110, 115), 5, 0)));
        }

        [Fact]
        public void CokeCanExplodesAtTheEndOfItsFallAroundItsCentre() {
            RCokeCan can = new RCokeCan(new Point(100, 100), new Point(100, 110));
            RNerd nerd = new RNerd(new Point(108, 120), 5, 0);
            // The can explodes where its second step lands, y 116, past its end at 110. Its centre
            // is then (108, 124).
            can.Advance();
            Assert.False(can.Hit(nerd));
            can.Advance();
            Assert.True(can.IsExploded);
            Assert.Equal(new Point(100, 116), can.Position);
            Assert.False(can.Hit(new RNerd(new Point(108 + 97, 124), 5, 0)));
            Assert.True(can.Hit(nerd));
        }
    }
}
