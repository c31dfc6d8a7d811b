/*
 * Checks that a stream holds a canonical 44-byte WAV header for PCM mono 8-bit 11025 Hz, then
 * serves raw sample bytes by offset. The constructor runs the check and, when it fails, closes the
 * stream and throws. From then on the reader owns the stream and Dispose closes it. Size and Read
 * count bytes of sample data past the header.
 */
using System;
using Cyneren.Nerdkill.Engine;
using System.IO;

namespace Cyneren.Nerdkill.Platform.RPocketSound {
    public class RWavStreamReader : RISoundReader, IDisposable {

        private Stream mStream;
        private int mDataLen;
        private int mDataOffset;

        public RWavStreamReader(Stream stream) {
            mStream = stream;
            mDataLen = 0;
            
            if (!CheckWavHeader()) {
                Dispose();
                throw new ArgumentOutOfRangeException("Stream is not a WAV PCM mono 8 bit 11.025 kHz");
            }
        }

        public bool CheckWavHeader() {
            if (mStream == null) {
                return false;
            }
            if (mStream.Length < RWaveOut.WF_OFFSET_DATA) {
                // a WAV header is a minimum 44 bytes.
                return false;
            }

            // Each four-character tag is compared as a little-endian uint, so 'RIFF' read from the
            // bytes R, I, F, F equals 'R' | 'I' << 8 | 'F' << 16 | 'F' << 24.
            mStream.Seek(0, SeekOrigin.Begin);
            uint riff = readUint(); // should be 'RIFF'
            uint len  = readUint();
            if (riff != ('R' | 'I' << 8 | 'F' << 16 | 'F' << 24)) {
                return false;
            }
            // The RIFF length counts the bytes after its first 8, so it may not exceed the stream
            // length minus 8.
            if (len > mStream.Length - 8) {
                return false;
            }
            
            uint type = readUint(); // should be 'WAVE'
            uint fmt  = readUint(); // should be 'fmt ' - notice trailing space
            uint chunkSize = readUint();
            if (type != ('W' | 'A' << 8 | 'V' << 16 | 'E' << 24)) {
                return false;
            }
            if (fmt != ('f' | 'm' << 8 | 't' << 16 | ' ' << 24)) {
                return false;
            }
            // Only a 16-byte fmt chunk is accepted, which puts the data chunk tag right after it
            // at byte 36.
            if (chunkSize != 16) {
                return false;
            }

            RWaveOut.WAVEFORMATEX fmtx = new RWaveOut.WAVEFORMATEX();
            fmtx.wFormatTag      = readUshort();
            fmtx.nChannels       = readUshort();
            fmtx.nSamplesPerSec  = readUint();
            fmtx.nAvgBytesPerSec = readUint();
            fmtx.nBlockAlign     = readUshort();
            fmtx.wBitsPerSample  = readUshort();

            // Mono 8-bit forces block align 1 and 11025 bytes per second, so every data byte is
            // one sample.
            if (fmtx.wFormatTag != RWaveOut.WAVE_FORMAT_PCM ||
                fmtx.nChannels != 1 ||  
                fmtx.nSamplesPerSec != 11025 ||
                fmtx.wBitsPerSample != 8 ||  
                fmtx.nBlockAlign != (fmtx.nChannels * fmtx.wBitsPerSample / 8) ||
                fmtx.nAvgBytesPerSec != fmtx.nSamplesPerSec * fmtx.nBlockAlign) {
                return false;
            }

            
            uint data = readUint();
            if (data != ('d' | 'a' << 8 | 't' << 16 | 'a' << 24)) {
                return false;
            }
            mDataLen = (int)readUint();
            // With the fixed layout checked above, this is always 44, the first sample byte.
            mDataOffset = (int)mStream.Position;
            
            // Rejects an empty data chunk, and also a length above int range, which the cast turns
            // negative.
            return mDataLen > 0;
        }

        public int Size() {
            return mDataLen;
        }

        /// <summary>
        /// Seeks on every call because offsets are relative to the sample data; a short read or an
        /// exception returns false, and then the mixer drops the clip.
        /// </summary>
        public bool Read(byte[] destination, int byte_offset, int byte_size) {
            if (mStream != null) {
                int readBytes = 0;
                try {
                    mStream.Seek(byte_offset + mDataOffset, System.IO.SeekOrigin.Begin);
                    readBytes = mStream.Read(destination, 0, byte_size);
                } catch (Exception) {
                }
                return readBytes == byte_size;
            }

            return false;
        }

        public void Dispose() {
            if (mStream != null) {
                mStream.Close();
                mStream = null;
            }
        }
        
        /// <summary>
        /// Assembles four bytes little-endian, low byte first.
        /// </summary>
        private uint readUint() {
            if (mStream == null) {
                return 0;
            }
            uint field = (uint)mStream.ReadByte();
            field |= (uint)mStream.ReadByte() << 8;
            field |= (uint)mStream.ReadByte() << 16;
            field |= (uint)mStream.ReadByte() << 24;
            return field;
        }

        private ushort readUshort() {
            if (mStream == null) {
                return 0;
            }

            ushort field = (ushort)mStream.ReadByte();
            field |= (ushort)((uint)mStream.ReadByte() << 8);
            return field;
        }
    }
}
