/*
 * Exposes the Windows CE LocalAlloc and LocalFree calls from coredll, together with the standard
 * LMEM flag values. The sound player allocates its wave headers as LMEM_FIXED blocks, so the
 * returned handle is the memory address itself and the block does not move while the audio driver
 * uses it.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyneren.Nerdkill.Platform.RPocketSound {
    public class RMemAlloc {
        public const uint LMEM_FIXED = 0x0000;
        public const uint LMEM_MOVEABLE = 0x0002;
        public const uint LMEM_NOCOMPACT = 0x0010;
        public const uint LMEM_NODISCARD = 0x0020;
        public const uint LMEM_ZEROINIT = 0x0040;
        public const uint LMEM_MODIFY = 0x0080;
        public const uint LMEM_DISCARDABLE = 0x0F00;
        public const uint LMEM_VALID_FLAGS = 0x0F72;
        public const uint LMEM_INVALID_HANDLE = 0x8000;
        public const uint LHND = (LMEM_MOVEABLE | LMEM_ZEROINIT);
        public const uint LPTR = (LMEM_FIXED | LMEM_ZEROINIT);
        public const uint NONZEROLHND = (LMEM_MOVEABLE);
        public const uint NONZEROLPTR = (LMEM_FIXED);
        
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(uint uFlags, int uBytes);
        
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(IntPtr hMem);

    }
}
