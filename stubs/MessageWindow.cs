// Stand-in for Windows CE's Microsoft.WindowsCE.Forms (MessageWindow and Message), which exists
// only on the handheld. It holds just what RSoundPlayer calls: Hwnd is a function pointer that the
// wave device stand-in (coredll.c) calls to deliver a message, and the call goes to WndProc.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Forms {
    public struct Message {
        public int Msg { get; set; }
        public IntPtr LParam { get; set; }
    }

    public class MessageWindow : IDisposable {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void Deliver(int msg, IntPtr lParam);

        // Kept in a field so the delegate lives as long as the window.
        private Deliver mDeliver;
        private IntPtr mHwnd;

        public MessageWindow() {
            mDeliver = new Deliver(deliver);
            mHwnd = Marshal.GetFunctionPointerForDelegate(mDeliver);
        }

        public IntPtr Hwnd {
            get { return mHwnd; }
        }

        protected virtual void WndProc(ref Message m) {
        }

        public void Dispose() {
            mHwnd = IntPtr.Zero;
        }

        private void deliver(int msg, IntPtr lParam) {
            Message m = new Message();
            m.Msg = msg;
            m.LParam = lParam;
            WndProc(ref m);
        }
    }
}
