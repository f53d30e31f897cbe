namespace GARREVEX.Tools
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Finds a top-level window by its title and posts window messages to it, also across processes.
    /// </summary>
    public class CommunicationWnd
    {
        private IntPtr hWnd = IntPtr.Zero;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessageTo(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public bool FindWnd(string windowTitle, string className)
        {
            this.hWnd = FindWindow(className, windowTitle);
            return this.hWnd != IntPtr.Zero;
        }

        public bool PostMessage(uint msg, int wParam, int lParam)
        {
            return PostMessageTo(this.hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);
        }
    }
}
