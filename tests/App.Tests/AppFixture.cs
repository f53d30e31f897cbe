using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Hid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// Runs the program as Program.Main does (HidProcess under Application.Run) on its own UI
    /// thread, against the emulated mouse, whose commands are logged to MouseLog.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public static readonly string MouseLog = Path.GetTempFileName();
        public static readonly string MouseFifo = Path.Combine(Path.GetTempPath(), "mouse-" + Guid.NewGuid().ToString("N"));
        public HidProcess Hid;
        public Thread UiThread;
        public static Exception Failure;

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("MOUSE_STUB_LOG", MouseLog);
            Environment.SetEnvironmentVariable("MOUSE_STUB_FIFO", MouseFifo);
            Start();
        }

        public void Start()
        {
            Hid = null;
            Main_Control.hid = null;
            UiThread = new Thread(delegate ()
            {
                try
                {
                    Application.Run(new HidProcess());
                }
                catch (Exception e)
                {
                    Failure = e;
                }
            });
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.IsBackground = true;
            UiThread.Start();
            WaitFor(() => Main_Control.hid != null && Main_Control.hid.IsHandleCreated && Main_Control.hid.m_MainUI != null);
            Hid = Main_Control.hid;
            // Started: the main window is up with its Customize tab.
            WaitFor(() => Ui(() => Hid.m_MainUI != null && Hid.m_MainUI.Visible && Field<Control>(Hid.m_MainUI, "pnlCustomize") != null
                && Field<Control>(Hid.m_MainUI, "pnlCustomize").Visible));
        }

        /// <summary>Runs f on the UI thread and returns its result.</summary>
        public T Ui<T>(Func<T> f)
        {
            return (T)Hid.Invoke(f);
        }

        public void Ui(Action a)
        {
            Hid.Invoke(a);
        }

        public static void WaitFor(Func<bool> done, int ms = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.Now > end || Failure != null)
                    throw new TimeoutException("condition not met in time", Failure);
                Thread.Sleep(50);
            }
        }

        /// <summary>Sends one line to the emulated mouse, as the user's hand on it.</summary>
        public static void Mouse(string command)
        {
            // A FIFO cannot seek, so it is opened plainly rather than appended to.
            using (StreamWriter writer = new StreamWriter(new FileStream(MouseFifo, FileMode.Open, FileAccess.Write)))
                writer.Write(command + "\n");
        }

        /// <summary>Reads a private field of the program's own objects.</summary>
        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Public).GetValue(o);
        }

        /// <summary>Ends the program through the tray's Exit, as a user does.</summary>
        public void Dispose()
        {
            Ui(() => Field<SysTrayApp>(Hid, "m_sysTray").CallbackOnSysTrayClick(SysTrayApp.TRAY_CLICK.TRAY_EXIT));
            UiThread.Join(10000);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
