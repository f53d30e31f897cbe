/*
 * Event data carrying a uint message code and two IntPtr parameters, all set by the constructor;
 * the public setters still allow later changes.
 */
using System;

namespace GARREVEX.Tools {
    public class MessageEventArgs : EventArgs {

        public uint Message {
            get;
            set;
        }

        public IntPtr wParam {
            get;
            set;
        }

        public IntPtr lParam {
            get;
            set;

        }

        public MessageEventArgs(uint message, IntPtr wparam, IntPtr lparam) {
            Message = message;
            wParam = wparam;
            lParam = lparam;
        }
    }

}
