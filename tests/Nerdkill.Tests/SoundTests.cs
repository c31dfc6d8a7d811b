using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyneren.Nerdkill.Engine;
using Cyneren.Nerdkill.Platform.RPocketSound;
using Xunit;

namespace Cyneren.Nerdkill.Tests {
    /// <summary>
    /// RSoundPlayer made as RMainLoop makes it, on the wave device stand-in, which writes what it
    /// plays to this test's file.
    /// </summary>
    public sealed class SoundTests : IDisposable {
        /// <summary>
        /// Each test gets its own temporary file for the device output.
        /// </summary>
        readonly string mDevice = Path.GetTempFileName();
        readonly RSoundPlayer mPlayer;

        public SoundTests() {
            // This is set before the player is made, so that its device writes into this test's
            // file.
            Environment.SetEnvironmentVariable("WAVEOUT_FILE", mDevice);
            mPlayer = new RSoundPlayer();
        }

        public void Dispose() {
            mPlayer.Dispose();
            File.Delete(mDevice);
        }

        /// <summary>
        /// Builds a RIFF file: a 12-byte RIFF head, a fmt chunk of fmtSize bytes, then the data
        /// chunk. The RIFF size counts "WAVE" (4), the fmt chunk (8 + fmtSize) and the data head
        /// (8), so 5000 samples give 5036. With fmtSize 16 the data size field sits at offset 40.
        /// </summary>
        public static byte[] Wav(byte[] samples, ushort channels = 1, uint rate = 11025, ushort bits = 8,
                                 ushort format = 1, uint fmtSize = 16) {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write("RIFF".ToCharArray());
            w.Write((uint)(20 + fmtSize + samples.Length));
            w.Write("WAVEfmt ".ToCharArray());
            w.Write(fmtSize);
            w.Write(format);
            w.Write(channels);
            w.Write(rate);
            w.Write(rate * channels * bits / 8);
            w.Write((ushort)(channels * bits / 8));
            w.Write(bits);
            // A fmtSize above 16 pads the fmt chunk with zeros.
            w.Write(new byte[fmtSize - 16]);
            w.Write("data".ToCharArray());
            w.Write(samples.Length);
            w.Write(samples);
            return m.ToArray();
        }

        static byte[] Samples(int length, Func<int, int> sample) {
            // The cast keeps only the low byte: i * 7 at i = 37 is 259, written as 3.
            return Enumerable.Range(0, length).Select(i => (byte)sample(i)).ToArray();
        }

        RSound Clip(byte[] samples, bool repeat = false) {
            object data = mPlayer.CreateBuffer(new MemoryStream(Wav(samples)));
            return new RSound(RConstants.SoundId.Gun, repeat, data);
        }

        /// <summary>
        /// All that the device played, once the player has let go of it.
        /// </summary>
        byte[] Played() {
            // Disposing lets the device write all it holds. The fixture disposes the player again
            // afterwards, so a second Dispose must pass.
            mPlayer.Dispose();
            return File.ReadAllBytes(mDevice);
        }

        [Fact]
        public void ClipReachesTheDeviceByteForByte() {
            byte[] samples = Samples(5000, i => i * 7);
            RSound clip = Clip(samples);
            Assert.True(mPlayer.Play(clip));
            mPlayer.Wait(clip);
            Assert.Equal(samples, Played());
        }

        /// <summary>
        /// The mixed sample is a + b - 128, clamped to 0..255. 200 and 100 give 172; 250 and 250
        /// give 372, clamped to 255; 10 and 10 give -108, clamped to 0.
        /// </summary>
        [Theory]
        [InlineData(200, 100, 172)]
        [InlineData(250, 250, 255)]
        [InlineData(10, 10, 0)]
        public void ClipsPlayedTogetherAreSummedAroundTheMiddleAndClamped(int a, int b, int mixed) {
            RSound first = Clip(Samples(4000, i => a));
            RSound second = Clip(Samples(4000, i => b));
            mPlayer.Play(first);
            mPlayer.Play(second);
            mPlayer.Wait(first);
            mPlayer.Wait(second);
            byte[] played = Played();
            Assert.Contains((byte)mixed, played);
            // The clips need not start together, so their ends may play unmixed as a or b.
            Assert.All(played, v => Assert.Contains((int)v, new[] { a, b, mixed }));
        }

        [Fact]
        public void LoopingSoundRepeatsUntilStopped() {
            byte[] samples = Samples(1000, i => i);
            RSound loop = Clip(samples, true);
            mPlayer.Play(loop);
            // At 11025 bytes a second, 600 ms is about 6600 bytes, several passes of the 1000-byte
            // loop.
            Thread.Sleep(600);
            mPlayer.Stop(loop);
            mPlayer.Wait(loop);
            // Nothing may reach the device after Wait returns on a stopped loop.
            long stopped = new FileInfo(mDevice).Length;
            Thread.Sleep(300);
            byte[] played = Played();
            Assert.Equal(stopped, played.Length);
            Assert.True(played.Length >= 3 * samples.Length, "played " + played.Length);
            // A stopped loop ends on a whole pass, and each pass starts from the first sample.
            Assert.Equal(0, played.Length % samples.Length);
            Assert.Equal(samples, played.Skip(2 * samples.Length).Take(samples.Length));
        }

        [Fact]
        public void StoppedLoopPlaysAgainWhileAnotherClipGoesOn() {
            RSound loop = Clip(Samples(1000, i => i), true);
            // Two seconds of the middle value 128, which adds nothing to the mix and keeps the
            // player busy.
            RSound silence = Clip(Samples(22050, i => 128));
            mPlayer.Play(loop);
            mPlayer.Play(silence);
            Thread.Sleep(300);
            mPlayer.Stop(loop);
            Thread.Sleep(300);
            long stopped = new FileInfo(mDevice).Length;
            // Only bytes written after the stop are checked, so any value other than 128 there
            // must come from the loop playing again.
            mPlayer.Play(loop, false);
            Thread.Sleep(400);
            byte[] played = Played();
            Assert.Contains(played.Skip((int)stopped), v => v != 128);
        }

        /// <summary>
        /// Playing a clip that is still sounding, without restart, leaves it as it is. With
        /// restart, or after a stop, it starts over, so the device gets the first cut bytes and
        /// then the whole clip.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void PlayingAClipAgainLeavesItOrStartsItAgain(bool restart, bool stopFirst) {
            byte[] samples = Samples(8000, i => i * 3);
            RSound clip = Clip(samples);
            mPlayer.Play(clip);
            // 8000 samples last about 726 ms, so the clip is still playing after 50 ms.
            Thread.Sleep(50);
            if (stopFirst) {
                mPlayer.Stop(clip);
            }
            mPlayer.Play(clip, restart);
            mPlayer.Wait(clip);
            byte[] played = Played();
            int cut = played.Length - samples.Length;
            Assert.Equal(samples, played.Skip(cut));
            if (restart || stopFirst) {
                Assert.InRange(cut, 1, samples.Length - 1);
                Assert.Equal(samples.Take(cut), played.Take(cut));
            } else {
                Assert.Equal(0, cut);
            }
        }

        [Fact]
        public void ClipCutShortPlaysWhatCanBeReadAndEnds() {
            byte[] samples = Samples(3000, i => i * 5);
            byte[] wav = Wav(samples);
            // The data chunk claims 2000 bytes more than the stream holds.
            BitConverter.GetBytes(5000).CopyTo(wav, 40);
            RSound clip = new RSound(RConstants.SoundId.Gun, false, mPlayer.CreateBuffer(new MemoryStream(wav)));
            mPlayer.Play(clip);
            // Waiting inside a task with a timeout turns a hang into a failure.
            Assert.True(Task.Run(() => mPlayer.Wait(clip)).Wait(3000), "the clip never ends");
            byte[] played = Played();
            Assert.NotEmpty(played);
            Assert.Equal(samples.Take(played.Length), played);
        }

        [Fact]
        public void WaitReturnsOnceTheClipHasPlayed() {
            RSound clip = Clip(Samples(11025, i => 128));
            Stopwatch watch = Stopwatch.StartNew();
            mPlayer.Play(clip);
            mPlayer.Wait(clip);
            // All but the last buffer (2048 bytes, 186 ms) have played.
            Assert.InRange(watch.ElapsedMilliseconds, 800, 2000);
        }

        /// <summary>
        /// Only PCM (format 1), mono, 8 bits and 11025 Hz with a 16-byte fmt chunk is read. Any
        /// other header throws ArgumentOutOfRangeException.
        /// </summary>
        [Theory]
        [InlineData(1, 11025u, 8, 1, 16u, true)]
        [InlineData(2, 11025u, 8, 1, 16u, false)]
        [InlineData(1, 22050u, 8, 1, 16u, false)]
        [InlineData(1, 11025u, 16, 1, 16u, false)]
        [InlineData(1, 11025u, 8, 3, 16u, false)]
        [InlineData(1, 11025u, 8, 1, 18u, false)]
        public void WavReaderTakesOnlyPcmMono8Bit11025(int channels, uint rate, int bits, int format, uint fmtSize, bool valid) {
            byte[] samples = Samples(100, i => i);
            MemoryStream wav = new MemoryStream(Wav(samples, (ushort)channels, rate, (ushort)bits, (ushort)format, fmtSize));
            if (!valid) {
                Assert.Throws<ArgumentOutOfRangeException>(() => new RWavStreamReader(wav));
                return;
            }
            RWavStreamReader reader = new RWavStreamReader(wav);
            byte[] read = new byte[40];
            Assert.Equal(100, reader.Size());
            // Read takes an offset into the data, here 50, and a count, here 40.
            Assert.True(reader.Read(read, 50, 40));
            Assert.Equal(samples.Skip(50).Take(40), read);
        }
    }
}
