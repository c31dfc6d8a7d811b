using System;
using System.Runtime.InteropServices;

namespace Cyneren.Nerdkill.Platform.RPocketSound {
    public abstract class RWaveOut {
        public enum MMSYSERR {
            NOERROR    =0,          /* no error */
            ERROR      =(1),        /* unspecified error */
            BADDEVICEID=(2),        /* device ID out of range */
            NOTENABLED =(3),        /* driver failed enable */
            ALLOCATED  =(4),        /* device already allocated */
            INVALHANDLE=(5),        /* device handle is invalid */
            NODRIVER   =(6),        /* no device driver present */
            NOMEM      =(7),        /* memory allocation error */
            NOTSUPPORTED=(8),       /* function isn't supported */
            BADERRNUM  =(9),        /* error value out of range */
            INVALFLAG  =(10),        /* invalid flag passed */
            INVALPARAM =(11),        /* invalid parameter passed */
            HANDLEBUSY =(12),        /* handle being used simultaneously on another thread (eg callback) */
            INVALIDALIAS=(13),      /* specified alias not found */
            BADDB      =(14),        /* bad registry database */
            KEYNOTFOUND=(15),        /* registry key not found */
            READERROR  =(16),        /* registry read error */
            WRITEERROR =(17),        /* registry write error */
            DELETEERROR=(18),        /* registry delete error */
            VALNOTFOUND=(19),        /* registry value not found */
            NODRIVERCB =(20),        /* driver does not call DriverCallback */
            LASTERROR  =(20),       /* last error in range */
            WAVERR_BADFORMAT =(32),   /* Specified wave format is not supported. */
            WAVERR_STILLPLAYING=(33), /* Specified wave is still playing. */
            WAVERR_UNPREPARED =(34),  /* Header has not been prepared. */
            WAVERR_SYNC       =(35),  /* The device is synchronous, but waveOutOpen was called without using the WAVE_ALLOWSYNC flag. */
            WAVERR_LASTERROR=(35),    /* last error in range */
        };

        private const int WAVERR_BASE = 32;
        private const int MMSYSERR_BASE = 0;

        [ DllImport("coredll.dll") ]
        public static extern MMSYSERR waveOutOpen(ref IntPtr phwi, uint uDeviceID, WAVEFORMATEX pwfx, IntPtr dwCallback, uint dwInstance, uint fdwOpen);

        [ DllImport("coredll.dll") ]
        public static extern MMSYSERR waveOutPrepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);

        [ DllImport("coredll.dll") ]
        public static extern MMSYSERR waveOutWrite(IntPtr hwo, IntPtr pwh, uint cbwh);

        [ DllImport("coredll.dll") ]
        public static extern MMSYSERR waveOutUnprepareHeader(IntPtr hwo, IntPtr pwh, uint cbwh);

        [ DllImport("coredll.dll") ]
        public static extern MMSYSERR waveOutClose(IntPtr hwo);

        [ DllImport("coredll.dll") ]
        public static extern MMSYSERR waveOutReset(IntPtr hwo);

        /* flags for waveOpen() */
        public const uint WAVE_MAPPER= 0xFFFFFFFF;

        public const int WHDR_BEGINLOOP = 4; /* loop start block */
        public const int WHDR_ENDLOOP = 8; /* loop end block */
        public const int WHDR_DONE = 1; /* done bit */
        public const int WHDR_PREPARED = 2; /* set if this header has been prepared */
        public const int WHDR_INQUEUE = 16; /* reserved for driver */
        public const uint CALLBACK_WINDOW = 0x10000;      /* dwCallback is a HWND */
        public const int MM_WOM_OPEN = 0x3BB;        
        public const int MM_WOM_CLOSE = 0x3BC;       
        public const int MM_WOM_DONE = 0x3BD;       
        public const uint WAVE_FORMAT_PCM = 1;
        
        /* These are the offsets of fields in a normal 16-Bit PCM wave format header */
        public const int WF_OFFSET_FORMATTAG = 20;
        public const int WF_OFFSET_CHANNELS = 22;
        public const int WF_OFFSET_SAMPLESPERSEC = 24;
        public const int WF_OFFSET_AVGBYTESPERSEC = 28;
        public const int WF_OFFSET_BLOCKALIGN = 32;
        public const int WF_OFFSET_BITSPERSAMPLE = 34;
        public const int WF_OFFSET_DATA = 44;


        /// <summary>
        /// 32 bytes on a 32-bit device, matching the header space reserved in allocWaveHdr and the
        /// offsets written in mixBuffer.
        /// </summary>
        public static uint SizeofWAVEHDR = (uint)Marshal.SizeOf(typeof(RWaveOut.WAVEHDR));
       

        [StructLayout(LayoutKind.Sequential)]
        public class WAVEFORMATEX {
            public ushort wFormatTag;          /* format type */
            public ushort nChannels;           /* number of channels (i.e. mono, stereo...) */
            public UInt32 nSamplesPerSec;      /* sample rate */
            public UInt32 nAvgBytesPerSec;     /* for buffer estimation */
            public ushort nBlockAlign;         /* block size of data */
            public ushort wBitsPerSample;      /* number of bits per sample of mono data */
        }


        /* MMIO & wave in & wave out structures */
         /* waveform block header */
        [StructLayout(LayoutKind.Sequential)]
        public class WAVEHDR {
            public IntPtr lpData;          /* pointer to locked data block */
            public UInt32 dwBufferLength; /* length of data buffer */
            public UInt32 dwBytesRecorded; /* used for input only */
            public UInt32 dwUser;          /* for client's use */
            public UInt32 dwFlags;         /* assorted flags (see defines) */
            public UInt32 dwLoops;         /* loop control counter */
            public IntPtr lpNext;       /* PWaveHdr, reserved for driver */
            public UInt32 reserved;
		}

    }
}
