using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.HidStruct;
using App.Popup;
using App.Struct;
using GARREVEX;
using Xunit;
using static App.Tests.Drive;

namespace App.Tests
{
    [Collection("app")]
    public class DeviceWriteTests
    {
        private readonly AppFixture app;

        public DeviceWriteTests(AppFixture app)
        {
            this.app = app;
        }

        private ProfilePanel Panel
        {
            get { return AppFixture.Field<ProfilePanel>(app.Hid.m_MainUI, "pnlProfile"); }
        }

        private BitmapBtn Btn(string name)
        {
            return AppFixture.Field<BitmapBtn>(Panel, name);
        }

        /// <summary>The progress dialog that follows shows until the write has ended; its outcome.</summary>
        private int WaitForWrite()
        {
            AppFixture.WaitFor(() => app.Ui(() => Application.OpenForms.OfType<ApplyPopDlg>().Any()));
            AppFixture.WaitFor(() => app.Ui(() => !Application.OpenForms.OfType<ApplyPopDlg>().Any()), 30000);
            return app.Hid.ProgressWriteFW;
        }

        /// <summary>Save on the profile panel, then Save in SaveDeviceDlg.</summary>
        private int SaveToDevice()
        {
            app.ClickSave(app.ClickToDialog<SaveDeviceDlg>(Btn("m_BtnProfSave")));
            return WaitForWrite();
        }

        /// <summary>The mouse plugged in again: the program reads its five slots into m_fwModeData.</summary>
        private void Replug()
        {
            ModeData last = app.Hid.m_fwModeData[4];
            AppFixture.Mouse("unplug");
            AppFixture.Mouse("plug");
            AppFixture.WaitFor(() => app.Hid.m_fwModeData[4] != last);
        }

        /// <summary>Leaves exactly these (default) profiles, switching off and nothing on the device, and shows the first.</summary>
        private void UseProfiles(params string[] names)
        {
            app.Ui(() =>
            {
                foreach (string f in Directory.GetFiles(G.profileData.ProfilePath, "*.xml"))
                    File.Delete(f);
                foreach (string n in names)
                    new ModeData(0, ProfileFile(n));
                G.m_profileManage.mouseProfileManage.GetFiles();
                G.profileData.enableProfileSwitch = false;
                G.profileData.AllowProfile = 0;
                G.profileData.FwProfileName = "";
                G.profileData.SetFWUsedName(new string[] { "", "", "", "", "" });
                G.profileData.SetCURFWUsedName(new string[] { "", "", "", "", "" });
                foreach (BitmapBtn slot in Panel.m_BtnSwitchProfSel)
                    slot.Text = "";
                G.currentModeData.LoadMode();
                Call(Panel, "SwitchProfile", names[0], true);
            });
        }

        /// <summary>The first 16 bytes of the commands the mouse received since line "from", as logged.</summary>
        private static string[] Log(int from)
        {
            return File.ReadAllLines(AppFixture.MouseLog).Skip(from).ToArray();
        }

        private static string Hex(byte[] b, int from, int count)
        {
            return string.Join(" ", b.Skip(from).Take(count).Select(x => x.ToString("X2")));
        }

        private static string Effect(FileManage fm, EffectData.EffectModeKind kind, byte r)
        {
            EffectData eff = new EffectData();
            eff.controlList[1].r = r;
            EffDocument doc = new EffDocument();
            doc.kind = kind;
            doc.FullFilePathName = fm.FilePath + "h11" + kind + fm.FileExtension;
            doc.SetData(eff);
            doc.Save();
            fm.GetFiles();
            return "h11" + kind;
        }

        /// <summary>Gives the switch slots these profiles, one a slot (on the UI thread, switching on).</summary>
        private void FillSlots(string[] names)
        {
            Click(Btn("m_BtnNumbProfSel"));
            Pick(AppFixture.Field<DropDownMenu>(Panel, "ddmMenuProfSel"), names.Length.ToString());
            for (int i = 0; i < names.Length; i++)
            {
                Click(Panel.m_BtnSwitchProfSel[i]);
                Pick(Panel.ddmMenuSelect, names[i]);
            }
        }

        [Fact]
        public void SavedProfileIsOnTheMouseAndReadsBackWithTheSameSettings()
        {
            UseProfiles("Profile1");
            ModeData mode = G.currentModeData;
            app.Ui(() =>
            {
                SettingsData sd = mode.settingsData;
                sd.pollingRate = SettingsData.POLLING_RATE.RATE_500HZ;
                sd.enablelifton = true;
                sd.liftOff = 4;
                sd.MouseDPIs[2].DPI_X = sd.MouseDPIs[2].DPI_Y = 3200;
                sd.CurrentDPIStage = MouseDPIStageTypes.Stage3;
                sd.AllowDPIStage = MouseDPIStageTypes.Stage4;
                mode.mousenormalkeys[3] = new KeyboardKey(Keys.A);
                mode.mousenormalkeys[5] = BtnKey.GetDeriveObj((byte)MultimediaKey.FuncTypes.VolumeUp);
                mode.mousenormalkeys[6] = new SniperKey { SliderValue = 400 };
                mode.mousenormalkeys[9] = BtnKey.GetDeriveObj((byte)DpiKey.FuncTypes.DpiDown);
                LightingData ld = mode.lightData;
                ld.brightness = 66;
                ld.enableSyncWithSystem = true;
                int[] colors = { 7, 3, 1, 4, 5, 10, 12 };
                for (int i = 0; i < colors.Length; i++)
                    ld.btnColor[i] = ld.mouselightingkeys[i].lightBtnColor = (byte)colors[i];
                ld.btnEffectCheck[1] = true;
                ld.mouselightingkeys[1].effectKind = EffectData.EffectModeKind.EffectModeCycle.ToString();
                ld.mouselightingkeys[1].effectname = Effect(G.m_CycleManage, EffectData.EffectModeKind.EffectModeCycle, 0x21);
                ld.btnEffectCheck[5] = true;
                ld.mouselightingkeys[5].effectKind = EffectData.EffectModeKind.EffectModeBreathing.ToString();
                ld.mouselightingkeys[5].effectname = Effect(G.m_BreathingManage, EffectData.EffectModeKind.EffectModeBreathing, 0x55);
                mode.Save();
            });
            string written = File.ReadAllText(ProfileFile("Profile1"));

            Assert.Equal(100, SaveToDevice());

            // Read by the program with the file gone back to defaults: all from the mouse.
            app.Ui(() => new ModeData(0, ProfileFile("Profile1")));
            Replug();
            ModeData back = app.Hid.m_fwModeData[0];
            Assert.Equal("Profile1", back.Name);
            Assert.Equal(SettingsData.POLLING_RATE.RATE_500HZ, back.settingsData.pollingRate);
            Assert.True(back.settingsData.enablelifton);
            Assert.Equal(4, back.settingsData.liftOff);
            Assert.Equal(3200, back.settingsData.MouseDPIs[2].DPI_X);
            Assert.Equal(MouseDPIStageTypes.Stage3, back.settingsData.CurrentDPIStage);
            Assert.Equal(MouseDPIStageTypes.Stage4, back.settingsData.AllowDPIStage);
            Assert.Equal(mode.mousenormalkeys.Select(k => k.func), back.mousenormalkeys.Select(k => k.func));
            Assert.Equal(Keys.A, ((KeyboardKey)back.mousenormalkeys[3]).map);
            Assert.Equal(400, ((SniperKey)back.mousenormalkeys[6]).SliderValue);
            Assert.Equal(66, back.lightData.brightness);
            Assert.Equal(mode.lightData.btnColor, back.lightData.btnColor);
            Assert.True(back.lightData.enableSyncWithSystem);
            Assert.Equal(LightingData.LightKind.EffectLighting, back.lightData.lightKind);
            // The effects on the mouse: cycle (left) on buttons 1-4, breathing on button 5.
            ProfileDATA pd = new ProfileDATA();
            pd.SetData(AppFixture.Field<byte[][]>(app.Hid, "m_fwData")[0]);
            Assert.Equal(4, pd.FWData[0x28]);
            Assert.Equal(0x21, pd.FWData[0x2C + 4 + 1]);
            Assert.Equal(3, pd.FWData[0x94]);
            Assert.Equal(0x55, pd.FWData[0x95 + 4 + 1]);

            // With the file as written, the slot reads back as that file, byte for byte.
            File.WriteAllText(ProfileFile("Profile1"), written);
            Replug();
            string fw = Path.GetTempFileName();
            app.Ui(() =>
            {
                app.Hid.m_fwModeData[0].SaveFwFullFilePathName = fw;
                app.Hid.m_fwModeData[0].Save();
            });
            Assert.Equal(written, File.ReadAllText(fw));
            File.Delete(fw);
        }

        [Fact]
        public void MacroButtonsHaveTheirMacrosOnTheMouse()
        {
            UseProfiles("Profile1");
            MacroDocument doc = new MacroDocument();
            byte[] content = new byte[MacroDATA.CONTENT_SIZE];
            int length = 0;
            app.Ui(() =>
            {
                doc.FullFilePathName = G.m_MacroManage.FilePath + "h11Macro" + G.m_MacroManage.FileExtension;
                doc.CopyFormArrayList(new ArrayList { new MacroStep { map = (byte)Keys.A, wDelay = 300 }, new MacroStep { map = (byte)Keys.A, IsKeyUp = true } });
                doc.Save();
                G.m_MacroManage.GetFiles();
                length = doc.OutputToArray(content);
                ModeData mode = G.currentModeData;
                mode.mousenormalkeys[2] = new MacroKey { macroName = "h11Macro", playType = MacroKey.PlaybackType.PlayMultiTimes, repeatTimes = 3 };
                mode.mousenormalkeys[9] = new MacroKey { macroName = "h11Macro", playType = MacroKey.PlaybackType.PlayToggle };
                mode.Save();
            });
            int from = File.ReadAllLines(AppFixture.MouseLog).Length;

            Assert.Equal(100, SaveToDevice());

            // UI button 2 is firmware button 5 and UI button 9 is 9: execute method, loop count,
            // length, then the macro's bytes.
            string macro = string.Format("{0:X2} 00 {1}", length, Hex(content, 0, 8));
            string[] log = Log(from);
            Assert.Contains(log, l => l.StartsWith("04 00 05 ") && l.Substring(12) == "00 03 " + macro);
            Assert.Contains(log, l => l.StartsWith("04 00 09 ") && l.Substring(12) == "01 01 " + macro);
        }

        [Fact]
        public void WithProfileSwitchingEachSlotOnTheMouseHoldsItsProfile()
        {
            UseProfiles("Profile1");
            ProfOne note = app.ClickToDialog<ProfOne>(Btn("m_BtnProfEnable"));
            app.ClickSave(note);
            AppFixture.WaitFor(() => app.Ui(() => !note.Visible));
            Assert.False(G.profileData.enableProfileSwitch);

            string[] names = { "Profile1", "Fast", "Slow" };
            UseProfiles(names);
            app.Ui(() =>
            {
                for (int i = 1; i < names.Length; i++)
                {
                    ModeData mode = new ModeData();
                    mode.FullFilePathName = ProfileFile(names[i]);
                    mode.settingsData.pollingRate = (SettingsData.POLLING_RATE)i;
                    mode.Save();
                }
                // Nothing written to the mouse yet: turning switching on stays on the current profile.
                string current = G.profileData.CurProfileName;
                G.profileData.FwProfileName = "";
                Click(Btn("m_BtnProfEnable"));
                Assert.Equal(current, G.profileData.CurProfileName);
                FillSlots(names);
            });
            int from = File.ReadAllLines(AppFixture.MouseLog).Length;

            Assert.Equal(100, SaveToDevice());
            app.Ui(() => Click(Btn("m_BtnProfEnable")));

            Assert.Contains("0C C4 12 03 00", Log(from).Select(l => l.Substring(0, 14)));
            Replug();
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Equal(names[i], app.Hid.m_fwModeData[i].Name);
                Assert.Equal((SettingsData.POLLING_RATE)i, app.Hid.m_fwModeData[i].settingsData.pollingRate);
            }
        }

        [Fact]
        public void ClosingAsksToSaveOnlyWhenTheProfileDiffersFromTheMouse()
        {
            UseProfiles("Profile1");
            Assert.Equal(100, SaveToDevice());

            // Nothing differs: no prompt (it would hold the window open), the window goes to the tray.
            Control close = AppFixture.Field<Control>(app.Hid.m_MainUI, "m_CloseBtn");
            app.Hid.BeginInvoke(new MethodInvoker(delegate { Click(close); }));
            AppFixture.WaitFor(() => app.Hid.m_MainUI == null);
            app.Ui(() => app.Hid.OnOpenUI(true));

            // A change the mouse does not have yet.
            app.Ui(() =>
            {
                G.currentModeData.settingsData.pollingRate = SettingsData.POLLING_RATE.RATE_125HZ;
                G.currentModeData.Save();
            });
            int from = File.ReadAllLines(AppFixture.MouseLog).Length;
            app.ClickSave(app.ClickToDialog<WarnPopDlg>(AppFixture.Field<Control>(app.Hid.m_MainUI, "m_CloseBtn")));
            Assert.Equal(100, WaitForWrite());
            AppFixture.WaitFor(() => app.Hid.m_MainUI == null);
            Assert.Contains(Log(from), l => l.StartsWith("05 00 00 ") && l.Substring(12, 2) == "03");
            Assert.Equal(SettingsData.POLLING_RATE.RATE_125HZ, app.Hid.m_fwModeData[0].settingsData.pollingRate);
            app.Ui(() => app.Hid.OnOpenUI(true));

            // With profile switching on, the profile of slot 2 is on the mouse unchanged too.
            UseProfiles("Profile1", "Fast");
            app.Ui(() =>
            {
                Click(Btn("m_BtnProfEnable"));
                FillSlots(new[] { "Profile1", "Fast" });
            });
            Assert.Equal(100, SaveToDevice());
            app.Ui(() =>
            {
                Click(Btn("m_BtnProfSel"));
                Pick(Panel.ddmMenuSelect, "Fast");
            });
            close = AppFixture.Field<Control>(app.Hid.m_MainUI, "m_CloseBtn");
            app.Hid.BeginInvoke(new MethodInvoker(delegate { Click(close); }));
            AppFixture.WaitFor(() => app.Hid.m_MainUI == null);
            app.Ui(() =>
            {
                app.Hid.OnOpenUI(true);
                Click(Btn("m_BtnProfEnable"));
            });
        }

        [Fact]
        public void SavingToAnUnpluggedMouseFails()
        {
            UseProfiles("Profile1");
            UsbDriver usb = AppFixture.Field<UsbDriver>(app.Hid, "usb");
            AppFixture.Mouse("unplug");
            AppFixture.WaitFor(() => !usb.IsOpen);
            try
            {
                Assert.True(SaveToDevice() < 0);
            }
            finally
            {
                AppFixture.Mouse("plug");
                AppFixture.WaitFor(() => usb.IsOpen);
            }
        }
    }
}
