using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Hid;
using GARREVEX;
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

        /// <summary>Waits until a dialog of type T shows and returns it.</summary>
        public T Dialog<T>() where T : Form
        {
            T dlg = null;
            WaitFor(() => (dlg = Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible))) != null);
            return dlg;
        }

        /// <summary>Clicks a control that opens a modal dialog and returns the dialog once it shows.</summary>
        public T ClickToDialog<T>(Control c) where T : Form
        {
            Hid.BeginInvoke(new MethodInvoker(delegate { Drive.Click(c); }));
            return Dialog<T>();
        }

        /// <summary>Clicks the dialog's m_BtnSave (posted, as the dialog may be modal).</summary>
        public void ClickSave(Form dlg)
        {
            Type t = dlg.GetType();
            while (t.GetField("m_BtnSave", BindingFlags.Instance | BindingFlags.NonPublic) == null)
                t = t.BaseType;
            Control save = (Control)t.GetField("m_BtnSave", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg);
            Hid.BeginInvoke(new MethodInvoker(delegate { Drive.Click(save); }));
        }

        /// <summary>Ends the program through the tray's Exit, as a user does.</summary>
        public void Dispose()
        {
            Ui(() => Field<SysTrayApp>(Hid, "m_sysTray").CallbackOnSysTrayClick(SysTrayApp.TRAY_CLICK.TRAY_EXIT));
            UiThread.Join(10000);
        }
    }

    /// <summary>The tests' hand on the program's controls (use on the UI thread).</summary>
    public static class Drive
    {
        public static ZalleRa G
        {
            get { return Main_Control.g_Setting; }
        }

        public static string ProfileFile(string name)
        {
            return G.profileData.ProfilePath + name + ".xml";
        }

        public static T F<T>(object o, string name)
        {
            return AppFixture.Field<T>(o, name);
        }

        /// <summary>Calls a (private) method of o or of a base type, chosen by name and by the arguments' types (null fits any).</summary>
        public static object Call(object o, string method, params object[] args)
        {
            MethodInfo m = null;
            for (Type t = o.GetType(); m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(x => x.Name == method
                    && x.GetParameters().Length == args.Length
                    && x.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
            return m.Invoke(o, args);
        }

        /// <summary>Raises a control's own On* method, as a user's click, key or move does.</summary>
        public static void Raise(Control c, string method, EventArgs e)
        {
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });
        }

        /// <summary>A click as the user makes it: MouseDown (Main_Control's ClickAutoEvent), then MouseUp (the handler).</summary>
        public static void Click(Control c)
        {
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);
            Raise(c, "OnMouseDown", e);
            Raise(c, "OnMouseUp", e);
        }

        /// <summary>The release of a click only (MouseUp).</summary>
        public static void Press(Control c)
        {
            Raise(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        /// <summary>A control's Click event.</summary>
        public static void OnClick(Control c)
        {
            Raise(c, "OnClick", EventArgs.Empty);
        }

        /// <summary>Picks a row of a drop-down list as a click on it does.</summary>
        public static void Pick(DropDownMenu menu, string caption)
        {
            ListBox list = AppFixture.Field<ListBox>(menu, "Menu");
            list.SelectedIndex = list.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(caption);
            Raise(list, "OnClick", EventArgs.Empty);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
