/*
 * Plays 8-bit mono 11.025 kHz clips by mixing them in software onto one waveOut device. The
 * constructor opens the device and starts a mixer thread. Play, Stop and Wait edit a shared list
 * of playing clips under its lock and wake the thread through an auto-reset event. The mixer fills
 * native wave headers taken from a free queue and sends them to the driver. The headers come back
 * as MM_WOM_DONE messages to a message window, which requeues them and wakes the mixer again.
 * Dispose stops playback and the thread before closing the device, because freeing headers needs
 * the open handle.
 */
using System;
using Cyneren.Nerdkill.Engine;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;
using System.Threading;

namespace Cyneren.Nerdkill.Platform.RPocketSound {
    public class RSoundPlayer : IEngineSound, IDisposable {
        /// <summary>
        /// Source bytes mixed per pass; each wave header holds this many bytes times mSampleSize as
        /// output.
        /// </summary>
        private const int kReadBufferSize = 2048;
        /// <summary>
        /// Number of wave headers allocated, which bounds how many buffers can sit at the driver at
        /// once.
        /// </summary>
        private const int kNbWaveHdr = 5;
        
        /// <summary>
        /// Per-clip playback cursor. mOffset and mSize count bytes of sample data, and Stop moves
        /// the cursor to the end so the mixer discards the clip.
        /// </summary>
        protected class RSoundData {
            public RISoundReader mReader;
            public int mOffset;
            public int mSize;
            public bool mRepeat;
            public bool mStop;

            public RSoundData(RISoundReader reader) {
                mReader = reader;
                mSize = reader.Size();
                mStop = false;
                mOffset = 0;
            }

            /// <summary>
            /// A clip with no reader, a stopped clip, or one with no data produces nothing.
            /// </summary>
            public bool IsPlaying {
                get { return mReader != null && !mStop && mSize > 0; }
            }

            public void Rewind() {
                mOffset = 0;
            }

            public void Stop() {
                mOffset = mSize;
                mStop = true;
            }
        }

        private RWaveOutMsgWindow mWceMessageWindow;
        private IntPtr mWaveOutHandle;
        /// <summary>
        /// Output bytes per source byte: channel count times rate multiplier, so stereo at 22.05
        /// kHz gives 2 * 2 = 4.
        /// </summary>
        private int mSampleSize;
        private int mWaveBufferSize;

        /// <summary>
        /// Guarded by its SyncRoot because the mixer thread and callers of Play and Stop both
        /// change it.
        /// </summary>
        private System.Collections.ArrayList mPlayingSounds;
        
        private Thread mMixerThread;
        private byte[] mMixerBuffer;
        private AutoResetEvent mMixerEvent;
        private bool mMixerQuit;
        
        /// <summary>
        /// Holds native WAVEHDR pointers that the driver does not currently own. The mixer refills
        /// it after a mix that produced nothing, and the MM_WOM_DONE callback refills it on the
        /// window thread, so every access locks.
        /// </summary>
        private System.Collections.Queue mWaveHdrFreeQueue;


        public RSoundPlayer() {
            mSampleSize = 0;
            mWaveOutHandle = IntPtr.Zero;
            mMixerQuit = false;
            mPlayingSounds = new System.Collections.ArrayList();
            mWaveHdrFreeQueue = new System.Collections.Queue();
            
            mMixerEvent = new AutoResetEvent(false);
            
            mWceMessageWindow = new RWaveOutMsgWindow();
            mWceMessageWindow.SetBufferDoneCallback(new RWaveOutMsgWindow.Callback(waveOutBufferDone));

            openDevice();
            if (mWaveOutHandle != IntPtr.Zero) {
                startMixerThread();
            } else {
                // No usable output format was found, so resources are released at once and
                // HasSound reports false.
                Dispose();
            }
        }

        public void Dispose() {
            stopPlayback();
            stopMixerThread();
            
            if (mWceMessageWindow != null) {
                mWceMessageWindow.Dispose();
                mWceMessageWindow = null;
            }
            
            if (mMixerEvent != null) {
                mMixerEvent.Close();
                mMixerEvent = null;
            }
            
            closeDevice();
        }

        public object CreateBuffer(Stream stream) {
            return new RWavStreamReader(stream);
        }

        /// <summary>
        /// Buffers made by CreateBuffer are readers that own their stream, so disposing one closes
        /// its stream.
        /// </summary>
        public void DisposeBuffer(object sound) {
            if (sound != null && sound is IDisposable) {
                ((IDisposable)sound).Dispose();
            }
        }

        public bool HasSound {
            get { return mWaveOutHandle != IntPtr.Zero; }
        }
        
        public bool Play(RSound sound) {
            return Play(sound, true);
        }

        public bool Play(RSound sound, bool restart) {
            if (sound == null) {
                return false;
            }
            if (sound.SoundData == null) {
                return false;
            }

            RISoundReader reader = sound.SoundData as RISoundReader;

            // A clip already playing is never layered over itself; with restart it is stopped and
            // started again from the beginning.
            if (isPlaying(reader)) {
                if (!restart) {
                    return true;
                }
                stopSound(reader);
            }

            // The repeat flag is copied now, so a later change to IsAutoRepeat does not affect
            // this playback.
            addSound(reader, sound.IsAutoRepeat);
            return true;
        }

        public bool Stop(RSound sound) {
            if (sound == null) {
                return false;
            }
            if (sound.SoundData == null) {
                return false;
            }
            
            RISoundReader reader = sound.SoundData as RISoundReader;
            stopSound(reader);
            return true;
        }
        
        public bool Wait(RSound sound) {
            if (sound == null) {
                return false;
            }
            if (sound.SoundData == null) {
                return false;
            }
            
            RISoundReader reader = sound.SoundData as RISoundReader;
            // Blocks the caller until the clip ends or is stopped; a looping clip keeps this
            // waiting until someone stops it.
            waitSound(reader);
            return true;
        }



        private void openDevice() {
            closeDevice();

            // Keeps the first format the device accepts, tried in the order mono at 11025, 22050
            // and 44100 Hz, then stereo at the same rates, always 8-bit. Since clips are 11025 Hz
            // mono, wider formats are filled by repeating each byte.
            for (int b = 1; b <= 2; b++) { // 1 or 2 channels
                for (int s = 1; s <= 1; s++) { // 8 bits only
                    for (int r = 1; r <= 4; r *= 2) { // 11, 22 and 44 KHz
                        mSampleSize = b * s * r;
                        // For mono at 44.1 kHz, mSampleSize is 4, so each header carries 2048 * 4
                        // = 8192 bytes.
                        mWaveBufferSize = kReadBufferSize * mSampleSize;
                        mWaveOutHandle = openWaveOut(b == 2, r * 11025, s * 8);
                        if (mWaveOutHandle != IntPtr.Zero) {
                            return;
                        }
                    }
                }
            }
        }

        private void stopPlayback() {
            if (mWaveOutHandle != IntPtr.Zero) {
                // The mixer must not hand the returned buffers back to the driver; they come back
                // as window messages, which are pumped here so they reach the free queue.
                mMixerQuit = true;
                RWaveOut.waveOutReset(mWaveOutHandle);
                Application.DoEvents();
            }
        }

        private void closeDevice() {
            if (mWaveOutHandle != IntPtr.Zero) {
                RWaveOut.waveOutClose(mWaveOutHandle);
                mWaveOutHandle = IntPtr.Zero;
            }
        }

        private IntPtr openWaveOut(bool stereo, int samplesPerSec, int bitPerSample) {
            IntPtr hwo = IntPtr.Zero;

            try {
                ushort nChannels = (ushort)(stereo ? 2 : 1);
                // For 8-bit samples, block align equals the channel count; stereo at 22050 Hz
                // gives 2 bytes per block and 44100 bytes per second.
                ushort nBlockAlign = (ushort)(nChannels * bitPerSample / 8);
                uint nAvgBytesPerSec = (uint)(samplesPerSec * nBlockAlign);
                
                RWaveOut.WAVEFORMATEX pcmfmt = new RWaveOut.WAVEFORMATEX(); 
                pcmfmt.wFormatTag = (ushort)RWaveOut.WAVE_FORMAT_PCM;
                pcmfmt.nChannels = nChannels;
                pcmfmt.nSamplesPerSec = (uint)samplesPerSec;
                pcmfmt.nAvgBytesPerSec = nAvgBytesPerSec;
                pcmfmt.nBlockAlign = nBlockAlign;
                pcmfmt.wBitsPerSample = (ushort)bitPerSample;

                // Completion notices go to the message window as MM_WOM_DONE messages rather than
                // to a function callback.
                RWaveOut.MMSYSERR mr = RWaveOut.waveOutOpen(
                    ref hwo,
                    RWaveOut.WAVE_MAPPER,
                    pcmfmt,
                    mWceMessageWindow.Hwnd,
                    0,
                    RWaveOut.CALLBACK_WINDOW);
                
                if (mr != RWaveOut.MMSYSERR.NOERROR) {
                    return IntPtr.Zero;
                }
            } catch (Exception) {
                // return null hwo
            }
            
            return hwo;
        }
        
        private bool isPlaying(RISoundReader reader) {
            lock (mPlayingSounds.SyncRoot) {
                foreach (RSoundData sd in mPlayingSounds) {
                   // Stopped entries can linger until the mixer removes them, so they are skipped
                   // here.
                   if (sd.mReader == reader && !sd.mStop) {
                       return true;
                   }
                }
            }
            return false;
        }
        
        private void addSound(RISoundReader reader, bool repeat) {
            lock (mPlayingSounds.SyncRoot) {
                foreach (RSoundData sd in mPlayingSounds) {
                   // Re-checked under the lock, so two concurrent Play calls cannot both add the
                   // same reader.
                   if (sd.mReader == reader && !sd.mStop) {
                       return;
                   }
                }
                RSoundData n = new RSoundData(reader);
                n.mRepeat = repeat;
                mPlayingSounds.Add(n);
                
                if (mMixerEvent != null) {
                    // Wakes the mixer, which may be idle because no clip was playing.
                    mMixerEvent.Set();
                }
            }
        }
        
        private void stopSound(RISoundReader reader) {
            lock (mPlayingSounds.SyncRoot) {
                // Only the most recently added entry for the reader is stopped.
                for (int i = mPlayingSounds.Count - 1; i >= 0; i--) {
                    RSoundData sd = mPlayingSounds[i] as RSoundData;
                    if (sd.mReader == reader) {
                        sd.Stop();
                        return;
                    }
                }
            }
        }

        private void waitSound(RISoundReader reader) {
            while (isPlaying(reader)) {
                // Pumps window messages between polls, so buffer-done messages that return headers
                // to the mixer are still handled when the waiting thread owns the message window.
                Application.DoEvents();
                Thread.Sleep(250);
            }
        }


        private void startMixerThread() {
            // Tops the free queue up to kNbWaveHdr headers; fewer are used if a header cannot be
            // obtained.
            while (mWaveHdrFreeQueue.Count < kNbWaveHdr) {
                IntPtr hdr = allocWaveHdr();
                if (hdr == IntPtr.Zero) {
                    break;
                }
                mWaveHdrFreeQueue.Enqueue(hdr);
            }

            if (mMixerThread == null) {
                mMixerQuit = false;
                // Drops any stale signal so the new thread starts by waiting.
                mMixerEvent.Reset();
                
                mMixerThread = new Thread(new ThreadStart(mixerLoop));
                mMixerThread.Start();
            }
        }

        private void stopMixerThread() {
            if (mMixerThread != null) {
                mMixerQuit = true;
                mMixerEvent.Set();

                // Polls up to 8 times at 250 ms, two seconds in all, for mixerLoop to clear
                // mMixerThread on exit, then forgets the thread either way.
                for (int i = 0; i < 8; i++) {
                    Thread.Sleep(250);
                    if (mMixerThread == null) {
                        break;
                    }
                }
                
                mMixerThread = null;
            }
            
            // Only headers already back in the free queue are freed here; headers still at the
            // driver are returned first by the reset and message pump in stopPlayback.
            if (mWaveHdrFreeQueue != null) {
                while (mWaveHdrFreeQueue.Count > 0) {
                    freeWaveHdr((IntPtr)mWaveHdrFreeQueue.Dequeue());
                }
            }
        }

        private unsafe IntPtr allocWaveHdr() {
            // One fixed block holds the header followed by its sample buffer; the 32 extra bytes
            // cover the eight 4-byte WAVEHDR fields written below.
            IntPtr hdr = RMemAlloc.LocalAlloc(RMemAlloc.LMEM_FIXED, 32 + mWaveBufferSize);
            // lpData points just past the header and dwBufferLength is the full buffer. The
            // remaining fields, flags included, start at zero.
            uint* ptr = (uint*)hdr.ToPointer();
            *ptr++ = (uint)hdr.ToInt32() + RWaveOut.SizeofWAVEHDR;
            *ptr++ = (uint)mWaveBufferSize;
            *ptr++ = 0;
            *ptr++ = 0;
            *ptr++ = 0;
            *ptr++ = 0;
            *ptr++ = 0;
            *ptr++ = 0;
            // The header must be prepared before waveOutWrite accepts it, and it stays prepared
            // through every reuse until freeWaveHdr.
            RWaveOut.waveOutPrepareHeader(mWaveOutHandle, hdr, RWaveOut.SizeofWAVEHDR);
            return hdr;
        }

        private void freeWaveHdr(IntPtr hdr) {
            if (hdr != IntPtr.Zero) {
                // Unprepare needs the open device handle, so this must run before closeDevice.
                RWaveOut.waveOutUnprepareHeader(mWaveOutHandle, hdr, RWaveOut.SizeofWAVEHDR);
                RMemAlloc.LocalFree(hdr);
            }
        }

        private void mixerLoop() {
            // Scratch space for one read of kReadBufferSize source bytes, reused by every clip in
            // a pass.
            mMixerBuffer = new byte[kReadBufferSize];

            // Each wake-up produces at most one buffer. After each one the thread signals itself,
            // so it keeps filling until the headers run out, then sleeps until a MM_WOM_DONE
            // callback or a new clip wakes it.
            while (mMixerEvent != null && mMixerEvent.WaitOne()) {
               if (mMixerQuit) {
                    break;
                }

                bool anyPlaying = false;
                lock (mPlayingSounds.SyncRoot) {
                    // Purges stopped entries and stops at the first playable one, which is enough
                    // to decide whether a header is worth spending.
                    for (int i = mPlayingSounds.Count-1; i >= 0; i--) {
                        RSoundData sd = mPlayingSounds[i] as RSoundData; 
                        if (sd.mStop) {
                            mPlayingSounds.RemoveAt(i);
                        } else 
                        if (sd.IsPlaying) {
                            anyPlaying = true;
                            break;
                        }
                    }
                }
                
                if (anyPlaying) {
                    IntPtr wave = IntPtr.Zero;
                    lock (mWaveHdrFreeQueue.SyncRoot) {
                        if (mWaveHdrFreeQueue.Count > 0) {
                            wave = (IntPtr)mWaveHdrFreeQueue.Dequeue();
                        }
                    }
                    // With no free header the loop does not signal itself, so it waits for the
                    // driver to hand one back.
                    if (wave != IntPtr.Zero) {
                        if (mixBuffer(wave)) {
                            RWaveOut.waveOutWrite(mWaveOutHandle, wave, RWaveOut.SizeofWAVEHDR);
                        } else {
                            // Nothing was mixed, so the header goes back unused.
                            lock (mWaveHdrFreeQueue.SyncRoot) {
                                mWaveHdrFreeQueue.Enqueue(wave);
                            }
                        }
                        mMixerEvent.Set();
                    }
                }
            }
            
            // Clearing this field is what stopMixerThread polls to learn that the thread has
            // ended.
            mMixerThread = null;
            mMixerBuffer = null;
        }

        /// <summary>
        /// Runs on the message window's thread, where the LParam of MM_WOM_DONE is the finished
        /// WAVEHDR.
        /// </summary>
        private void waveOutBufferDone(IntPtr waveHdr) {
            lock (mWaveHdrFreeQueue.SyncRoot) {
                mWaveHdrFreeQueue.Enqueue(waveHdr);
            }
            
            if (mMixerEvent != null) {
                mMixerEvent.Set();
            }
        }

        private unsafe bool mixBuffer(IntPtr waveHdr) {
            int usedBufferSize = 0;

            int* pWhd = (int*)waveHdr;
            UInt32* pWavePtr = (UInt32*)(*pWhd);

            // Pre-fills the whole output with 0x80, the silence level for unsigned 8-bit PCM, so
            // any part no clip reaches stays quiet.
            int l = mWaveBufferSize / 4;
            while (l-- > 0) {
                *pWavePtr++ = 0x80808080;
            }

            lock (mPlayingSounds.SyncRoot) {
                // The first clip that reads successfully is copied straight in; later clips are
                // added on top of it.
                bool isFirst = true;
                
                for (int i = mPlayingSounds.Count-1; i >= 0; i--) {
                    RSoundData sd = mPlayingSounds[i] as RSoundData;
                    
                    if (sd.IsPlaying) {
                        // Takes at most kReadBufferSize bytes; a 5000-byte clip at offset 4096 has
                        // 904 left to read this pass.
                        int len = sd.mSize - sd.mOffset;
                        if (len > kReadBufferSize) {
                            len = kReadBufferSize;
                        }
                        
                        if (sd.mReader.Read(mMixerBuffer, sd.mOffset, len)) {
                            fixed (byte* buffer = &mMixerBuffer[0]) {
                                int* pWaveHdrData = (int*)waveHdr;
                                byte* pWaveData = (byte*)(*pWaveHdrData);
                                
                                // With no format conversion, the first clip is copied four bytes
                                // at a time, then the 0 to 3 leftover bytes one by one.
                                if (mSampleSize == 1 && isFirst) {
                                    if (len > usedBufferSize) {
                                        usedBufferSize = len;
                                    }
                                    
                                    l = len / 4;
                                    UInt32* pWavePtrDWORD = (UInt32*)pWaveData;
                                    UInt32* pBufferDWORD = (UInt32*)buffer;
                                    while (l > 0) {
                                        *pWavePtrDWORD++ = *pBufferDWORD++;
                                        l--;
                                    }
                                    pWaveData = (byte*)pWavePtrDWORD;
                                    byte* pBuffer = (byte*)pBufferDWORD;
                                    l = (len % 4);
                                    while (l > 0) {
                                        *pWaveData++ = *pBuffer++;
                                        l--;
                                    }
                                } else {
                                    // Output bytes this clip covers; 2048 source bytes with
                                    // mSampleSize 4 fill 8192 output bytes.
                                    int repeatedLen = len * mSampleSize; 
                                    if (repeatedLen > usedBufferSize) {
                                        usedBufferSize = repeatedLen;
                                    }
                                    
                                    byte* pBuffer = buffer;

                                    if (isFirst) {
                                        // duplicate each sample mSampleSize times
                                        for (int j = len; j > 0; j--) {
                                            byte value = *pBuffer++;
                                            for (int x = mSampleSize; x > 0; x--) {
                                                *pWaveData++ = value;
                                            }
                                        }
                                    } else {
                                        // mix bytes 
                                        for (int j = len; j > 0; j--) {
                                            // Adds the two signals around the 128 midpoint and
                                            // clamps to 0..255: 160 + 192 - 128 = 224, while 250 +
                                            // 250 - 128 = 372 clips to 255. The sum reads the
                                            // first output byte of each group and writes the
                                            // result to all of them.
                                            int value = *pWaveData + *pBuffer++ - 128;
                                            if (value < 0) {
                                                value = 0;
                                            } else
                                            if (value > 255) {
                                                value = 255;
                                            }
                                            byte bvalue = (byte)value;
                                            for (int x = mSampleSize; x > 0; x--) {
                                                *pWaveData++ = bvalue;
                                            }
                                        }
                                    }
                                }
                            }
                            // The cursor advances only after a successful read; a failed read
                            // stops the clip instead.
                            sd.mOffset += len;
                            isFirst = false;
                        } else {
                            // A clip that cannot be read any further is dropped.
                            sd.Stop();
                        }
                    }
                    
                    // Finished clips loop, unless stopped, or are removed; iterating backwards keeps RemoveAt
                    // safe.
                    if (sd.mOffset >= sd.mSize) {
                        if (sd.mRepeat && !sd.mStop) {
                            sd.mOffset = 0;
                        } else {
                            mPlayingSounds.RemoveAt(i);
                        }
                    }
                }
            }

            // Tells the driver how many bytes are valid and clears WHDR_DONE before the header is
            // written again; the dwords at index 1 and 4 are dwBufferLength and dwFlags.
            if (usedBufferSize > 0) {
                /* WAVEHDR dwBufferLength */
                int* pWH = (int*)waveHdr;
                *(pWH+1) = usedBufferSize;
                /* WAVEHDR dwFlags */
                *(pWH+4) &= ~RWaveOut.WHDR_DONE;
            }

            return usedBufferSize > 0;
       }

    
        /// <summary>
        /// Hidden message window that forwards each MM_WOM_DONE notice to the player's callback and
        /// passes every message on to the base handler.
        /// </summary>
        private class RWaveOutMsgWindow : MessageWindow {
            public delegate void Callback(IntPtr waveHdrPtr);
            
            private Callback mBufferDoneCallback = null;

            public void SetBufferDoneCallback(Callback cb) {
                mBufferDoneCallback = cb;
            }

            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m) {
                if (m.Msg == RWaveOut.MM_WOM_DONE && mBufferDoneCallback != null) {
                    mBufferDoneCallback(m.LParam);
                }
                base.WndProc(ref m);
            }
        }
    }
    
}
