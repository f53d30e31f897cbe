using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using App.Hid;
using App.Popup;
using App.Struct;
using Xunit;
using static App.Tests.Drive;

namespace App.Tests
{
    /// <summary>
    /// The resident program: the user's hand on the emulated mouse (its FIFO), a wake-up posted
    /// from another process, and the settings dialog with the restart dialog after it.
    /// </summary>
    [Collection("app")]
    public class ResidentTests
    {
        private readonly AppFixture app;

        [DllImport("user32.dll")]
        private static extern IntPtr GetClipboardData(uint format);

        public ResidentTests(AppFixture app)
        {
            this.app = app;
        }

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a shell script the way a user would save one: executable.</summary>
        private static string Script(string dir, string name, string body)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        /// <summary>Binds UI button 8 of the current profile, presses firmware button 12 (button 8 in slot 1), then unbinds it.</summary>
        private void PressBound(BtnKey key, Func<bool> done)
        {
            BtnKey[] keys = Main_Control.g_Setting.currentModeData.mousenormalkeys;
            BtnKey old = keys[8];
            keys[8] = key;
            try
            {
                AppFixture.Mouse("button 12");
                AppFixture.WaitFor(done);
            }
            finally
            {
                keys[8] = old;
            }
        }

        [Fact]
        public void DpiButtonShowsTheNewStageOnTheSettingTab()
        {
            Main_Control ui = app.Hid.m_MainUI;
            app.Ui(() => Press(AppFixture.Field<Control>(ui, "m_SettingBtn")));
            SettingPanel panel = AppFixture.Field<SettingPanel>(ui, "pnlSetting");
            Assert.True(app.Ui(() => panel.Visible));
            int stage = Main_Control.g_Setting.currentModeData.settingsData.CurrentDPIStage == MouseDPIStageTypes.Stage1 ? 1 : 0;

            AppFixture.Mouse("dpi " + stage);
            AppFixture.WaitFor(() => app.Ui(() => AppFixture.Field<bool[]>(panel, "SettingStageCheck")[stage]));
            Assert.Equal(1, app.Ui(() => AppFixture.Field<bool[]>(panel, "SettingStageCheck").Count(b => b)));
        }

        [Fact]
        public void LaunchButtonStartsTheProgram()
        {
            string dir = TempDir();
            string ran = Path.Combine(dir, "ran");
            LaunchKey key = new LaunchKey();
            key.func = (byte)LaunchKey.FuncTypes.LaunchProgram;
            key.launchPath = Script(dir, "run.sh", "touch " + ran);
            PressBound(key, () => File.Exists(ran));
        }

        /// <summary>Runs press with the desktop's opener replaced by one that notes what it was asked
        /// to open; press is handed the wait for what.</summary>
        private static void Opens(string what, Action<Func<bool>> press)
        {
            string dir = TempDir();
            string opened = Path.Combine(dir, "opened");
            Script(dir, "xdg-open", "echo \"$1\" > " + opened);
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                press(() => File.Exists(opened) && File.ReadAllText(opened) == what + "\n");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void LaunchButtonOpensTheWebsite()
        {
            LaunchKey key = new LaunchKey();
            key.func = (byte)LaunchKey.FuncTypes.LaunchWebsite;
            key.webPath = "http://example.com/page";
            Opens(key.webPath, done => PressBound(key, done));
        }

        [Fact]
        public void LinkAndHelpButtonsOpenTheirPageThroughTheDesktopOpener()
        {
            Main_Control ui = app.Hid.m_MainUI;
            foreach (string button in new[] { "m_LinkBtn", "m_HelpBtn" })
                Opens("README.md", done =>
                {
                    app.Ui(() => Click(AppFixture.Field<Control>(ui, button)));
                    AppFixture.WaitFor(done);
                });
        }

        [Fact]
        public void LaunchButtonPastesTheText()
        {
            FileManage texts = Main_Control.g_Setting.m_TextManage;
            TextKey key = new TextKey();
            key.textName = "Paste" + Guid.NewGuid().ToString("N").Substring(0, 6);
            TextDocument doc = new TextDocument();
            doc.FullFilePathName = texts.FilePath + key.textName + texts.FileExtension;
            doc.InputText("héllo wörld");
            doc.Save();

            // A window with the keyboard focus, as the one the user pastes into.
            Form target = null;
            bool ctrlV = false;
            app.Ui(() =>
            {
                target = new Form();
                TextBox box = new TextBox();
                box.KeyDown += delegate (object s, KeyEventArgs e) { ctrlV |= e.Control && e.KeyCode == Keys.V; };
                target.Controls.Add(box);
                target.Show();
                target.Activate();
                box.Focus();
            });
            try
            {
                PressBound(key, () => ctrlV);
                Assert.Equal("héllo wörld", Marshal.PtrToStringUni(GetClipboardData(13)));
            }
            finally
            {
                app.Ui(() => target.Close());
                File.Delete(doc.FullFilePathName);
            }
        }

        [Fact]
        public void UnplugAndReplugRereadsTheMouse()
        {
            UsbDriver usb = AppFixture.Field<UsbDriver>(app.Hid, "usb");
            AppFixture.WaitFor(() => usb.IsOpen);
            AppFixture.Mouse("unplug");
            AppFixture.WaitFor(() => !usb.IsOpen);
            int before = File.ReadAllLines(AppFixture.MouseLog).Length;

            AppFixture.Mouse("plug");
            AppFixture.WaitFor(() => usb.IsOpen);
            AppFixture.WaitFor(() => File.ReadAllLines(AppFixture.MouseLog).Skip(before).Any(l => l.StartsWith("0C C4 0C 04 00")));
        }

        [Fact]
        public void WakeUpPostedFromAnotherProcessShowsTheWindow()
        {
            app.Ui(() => app.Hid.OnOpenUI(false));
            AppFixture.WaitFor(() => app.Hid.m_MainUI == null);

            // What Program.Main does at a second start, from a separate process through the user32 stand-in.
            string dir = TempDir();
            string lib = Path.GetDirectoryName(typeof(UsbDriver).Assembly.Location);
            File.WriteAllText(Path.Combine(dir, "wake.c"), "void *FindWindow(const char *, const char *);\n"
                + "int PostMessage(void *, unsigned, long, long);\n"
                + "int main(void) { return !PostMessage(FindWindow(0, \"" + CommDefine.PRODUCT_HID_NAME + "\"), 5125, 0, 0); }\n");
            Process gcc = Process.Start("gcc", dir + "/wake.c -o " + dir + "/wake -L" + lib + " -luser32 -Wl,-rpath," + lib);
            gcc.WaitForExit();
            Process wake = Process.Start(dir + "/wake");
            wake.WaitForExit();
            Assert.Equal(0, wake.ExitCode);

            AppFixture.WaitFor(() => app.Hid.m_MainUI != null && app.Ui(() => app.Hid.m_MainUI.Visible));
        }

        [Fact]
        public void LanguageSavedInTheSettingsDialogBringsTheRestartDialogOnceAtTheNextStart()
        {
            // A second language: any folder beside English with its own SkinSet.xml.
            ZalleRa gs = Main_Control.g_Setting;
            string oldLang = gs.profileData.CurLang;
            string langDir = Path.Combine(gs.CurrentFolder, "Second");
            Directory.CreateDirectory(langDir);
            File.Copy(gs.CurrentLangFolder + "SkinSet.xml", Path.Combine(langDir, "SkinSet.xml"), true);
            try
            {
                app.Hid.BeginInvoke(new MethodInvoker(delegate { Press(AppFixture.Field<Control>(app.Hid.m_MainUI, "m_SetBtn")); }));
                SettingDlg dlg = null;
                AppFixture.WaitFor(() => (dlg = app.Ui(() => Application.OpenForms.OfType<SettingDlg>().FirstOrDefault(f => f.Visible))) != null);
                app.Ui(() =>
                {
                    AppFixture.Field<ComboBox>(dlg, "m_LangList").SelectedItem = "Second";
                    Press((Control)typeof(ProfEnable).GetField("m_BtnSave", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg));
                });
                AppFixture.WaitFor(() => app.Ui(() => dlg.IsDisposed));
                XmlDocument ini = new XmlDocument();
                ini.Load(gs.profileData.FullFilePathName);
                Assert.Equal("Second", ini.SelectSingleNode("Profile/Lang").InnerText);
                Assert.Equal("True", ini.SelectSingleNode("Profile/Restart").InnerText);

                // The next start: the restart dialog posts message 0, HidProcess answers 100, and it closes with OK.
                SysTrayApp tray = AppFixture.Field<SysTrayApp>(app.Hid, "m_sysTray");
                app.Ui(() => tray.CallbackOnSysTrayClick(SysTrayApp.TRAY_CLICK.TRAY_EXIT));
                Assert.True(app.UiThread.Join(10000));
                app.Start();
                AppFixture.WaitFor(() => app.Hid.ProgressWriteFW == 100);
                AppFixture.WaitFor(() => !gs.profileData.restart);
                ini.Load(gs.profileData.FullFilePathName);
                Assert.Equal("False", ini.SelectSingleNode("Profile/Restart").InnerText);
            }
            finally
            {
                gs.profileData.CurLang = oldLang;
                Directory.Delete(langDir, true);
            }
        }
    }
}
