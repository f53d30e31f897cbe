using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Popup;
using App.Struct;
using GARREVEX;
using Xunit;
using static App.Tests.Drive;

namespace App.Tests
{
    /// <summary>
    /// The Customize tab as Main_Control builds it: a button's click opens KeyAssign, which is driven
    /// through its own buttons and menus; each result is checked in the saved profile file or in the
    /// user32 stand-in.
    /// </summary>
    [Collection("app")]
    public class CustomizeTests
    {
        private readonly AppFixture app;

        [DllImport("user32.dll")]
        private static extern int PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        public CustomizeTests(AppFixture app)
        {
            this.app = app;
        }

        private CustomizePanel Panel()
        {
            return app.Ui(() => F<CustomizePanel>(app.Hid.m_MainUI, "pnlCustomize"));
        }

        /// <summary>Clicks the panel's button (0-based), as the user does, and returns the dialog it opens.</summary>
        private KeyAssign Open(int button)
        {
            CustomizePanel pnl = Panel();
            app.Hid.BeginInvoke(new Action(() =>
                Call(pnl, "lblCustomizeButton_Click", F<FelineLabel[]>(pnl, "lblCustomizeButton")[button], EventArgs.Empty)));
            return app.Dialog<KeyAssign>();
        }

        /// <summary>Clicks a dialog button; with a menu item caption, then picks that item.</summary>
        private void Click(Form dlg, string button, string item = null)
        {
            app.Ui(() =>
            {
                Call(dlg, "Btn_MouseClick", F<BitmapBtn>(dlg, button), null);
                if (item != null)
                {
                    DropDownMenu menu = F<DropDownMenu>(dlg, "ddmMenuSelect");
                    menu.SelectedItemIndex = menu.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(item);
                    Assert.NotEqual(-1, menu.SelectedItemIndex);
                    Call(dlg, "MenuSelect_Click", menu, EventArgs.Empty);
                }
            });
        }

        /// <summary>Saves and waits until the panel is done with the dialog.</summary>
        private void Save(KeyAssign dlg)
        {
            Click(dlg, "m_BtnSave");
            AppFixture.WaitFor(() => app.Ui(() => dlg.IsDisposed));
        }

        /// <summary>The profile as a restart reads it from its file.</summary>
        private ModeData Reloaded()
        {
            return app.Ui(() =>
            {
                ProfileData pro = Main_Control.g_Setting.profileData;
                ModeData mode = new ModeData();
                mode.FullFilePathName = pro.ProfilePath + pro.CurProfileName + ".xml";
                return mode;
            });
        }

        private BtnKey[] Saved()
        {
            return Reloaded().mousenormalkeys;
        }

        [Fact]
        public void EachKindAssignedAndSavedReloadsFromTheProfileFile()
        {
            FileManage macros = Main_Control.g_Setting.m_MacroManage, texts = Main_Control.g_Setting.m_TextManage;
            app.Ui(() =>
            {
                new MacroDocument().FullFilePathName = macros.FilePath + "Assigned" + macros.FileExtension;
                new TextDocument().FullFilePathName = texts.FilePath + "Greeting" + texts.FileExtension;
            });

            KeyAssign dlg = Open(1);
            Click(dlg, "m_BtnAssign", "Mouse function");
            Click(dlg, "m_BtnMouse", "Back");
            Save(dlg);
            dlg = Open(2);
            Click(dlg, "m_BtnAssign", "Multimedia");
            Click(dlg, "m_BtnMulti", "Mute");
            Save(dlg);
            dlg = Open(3);
            Click(dlg, "m_BtnAssign", "Shortcuts");
            Click(dlg, "m_BtnShortcuts", "Copy");
            Save(dlg);
            dlg = Open(4);
            Click(dlg, "m_BtnAssign", "DPI");
            Click(dlg, "m_BtnDpi", "Direct DPI Change");
            Assert.True(app.Ui(() => F<BitmapBtn>(dlg, "m_BtnDpiStage").Visible));
            Click(dlg, "m_BtnDpiStage", "3");
            Save(dlg);
            dlg = Open(5);
            Click(dlg, "m_BtnAssign", "Sniper");
            int aim = app.Ui(() =>
            {
                BitmapBtn thumb = F<PngHSliderBar>(dlg, "m_SniperSlider").ControlBar;
                Call(F<PngHSliderBar>(dlg, "m_SniperSlider"), "lblSlider_MouseMove", thumb, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                Call(F<PngHSliderBar>(dlg, "m_SniperSlider"), "lblSlider_MouseMove", thumb, new MouseEventArgs(MouseButtons.Left, 0, 80, 0, 0));
                return ((SniperKey)dlg.funcKey).SliderValue;
            });
            Assert.True(aim > 100);
            Save(dlg);
            dlg = Open(6);
            Click(dlg, "m_BtnAssign", "Launch");
            Click(dlg, "m_BtnWebsiteSel");
            app.Ui(() => F<BitmapEdit>(dlg, "m_BtnWebsite").txtEdit.Text = "https://example.org/");
            Save(dlg);
            dlg = Open(7);
            Click(dlg, "m_BtnAssign", "Macro");
            Click(dlg, "m_BtnMacro", "Assigned");
            Click(dlg, "m_BtnPlayback", "Play several times");
            app.Ui(() => F<BitmapEdit>(dlg, "m_BtnPlayTimes").txtEdit.Text = "7");
            Save(dlg);
            dlg = Open(8);
            Click(dlg, "m_BtnAssign", "Text");
            Click(dlg, "m_BtnText", "Greeting");
            Save(dlg);
            dlg = Open(9);
            Click(dlg, "m_BtnAssign", "Off");
            Save(dlg);

            BtnKey[] keys = Saved();
            Assert.Equal((byte)MouseKey.FuncTypes.Back, ((MouseKey)keys[1]).func);
            Assert.Equal((byte)MultimediaKey.FuncTypes.VolumeMute, ((MultimediaKey)keys[2]).func);
            Assert.Equal((byte)ShortcutKey.FuncTypes.Copy, ((ShortcutKey)keys[3]).func);
            Assert.Equal((byte)DpiKey.FuncTypes.DirectDpiChange, ((DpiKey)keys[4]).func);
            Assert.Equal(3, ((DpiKey)keys[4]).Stage);
            Assert.Equal(aim, ((SniperKey)keys[5]).SliderValue);
            Assert.Equal((byte)LaunchKey.FuncTypes.LaunchWebsite, ((LaunchKey)keys[6]).func);
            Assert.Equal("https://example.org/", ((LaunchKey)keys[6]).webPath);
            MacroKey macro = (MacroKey)keys[7];
            Assert.Equal("Assigned", macro.macroName);
            Assert.Equal(MacroKey.PlaybackType.PlayMultiTimes, macro.playType);
            Assert.Equal(7, macro.repeatTimes);
            Assert.Equal("Greeting", ((TextKey)keys[8]).textName);
            Assert.IsType<DisableKey>(keys[9]);

            // Cancel keeps the saved key; Default puts the button back.
            dlg = Open(2);
            Click(dlg, "m_BtnAssign", "Default");
            Click(dlg, "m_BtnCancel");
            AppFixture.WaitFor(() => app.Ui(() => dlg.IsDisposed));
            Assert.IsType<MultimediaKey>(Saved()[2]);
            dlg = Open(9);
            Click(dlg, "m_BtnAssign", "Default");
            Save(dlg);
            Assert.IsType<DefaultKey>(Saved()[9]);

            // A profile switch is refused with ProfEnable's notice while switching is off.
            ProfileData profile = Main_Control.g_Setting.profileData;
            bool enabled = profile.enableProfileSwitch;
            try
            {
                profile.enableProfileSwitch = false;
                dlg = Open(9);
                Click(dlg, "m_BtnAssign", "Profile switch");
                app.Hid.BeginInvoke(new Action(() => Call(dlg, "Btn_MouseClick", F<BitmapBtn>(dlg, "m_BtnSave"), null)));
                ProfEnable notice = app.Dialog<ProfEnable>();
                app.Ui(() => Call(notice, "Btn_MouseClick", F<BitmapBtn>(notice, "m_BtnCancel"), null));
                AppFixture.WaitFor(() => app.Ui(() => dlg.IsDisposed));
                Assert.IsType<DefaultKey>(Saved()[9]);

                profile.enableProfileSwitch = true;
                dlg = Open(9);
                Click(dlg, "m_BtnAssign", "Profile switch");
                Save(dlg);
                Assert.Equal((byte)ProfileSwitchKey.FuncTypes.CycleSwitchUp, ((ProfileSwitchKey)Saved()[9]).func);
            }
            finally
            {
                profile.enableProfileSwitch = enabled;
            }
        }

        [Fact]
        public void KeyboardKeyIsCapturedFromAPostedKeystroke()
        {
            KeyAssign dlg = Open(3);
            Click(dlg, "m_BtnAssign", "Keyboard key");
            Assert.True(app.Ui(() => F<BitmapBtn>(dlg, "m_BtnSave").IsDisabled));
            IntPtr rec = app.Ui(() => F<MacroPanel.MacroRecord>(F<MacroPanel.MacroEditRec>(dlg, "m_keyRec"), "m_macroRecord").Handle);
            Assert.NotEqual(0, PostMessage(rec, 0x040A, (IntPtr)Keys.K, IntPtr.Zero));
            AppFixture.WaitFor(() => app.Ui(() => dlg.funcKey is KeyboardKey && ((KeyboardKey)dlg.funcKey).map == Keys.K));
            Assert.False(app.Ui(() => F<BitmapBtn>(dlg, "m_BtnSave").IsDisabled));
            Save(dlg);
            Assert.Equal(Keys.K, ((KeyboardKey)Saved()[3]).map);
        }

        [Fact]
        public void NoButtonLeftOnLeftClickBringsTheWarning()
        {
            KeyAssign dlg = Open(0);
            Click(dlg, "m_BtnAssign", "Mouse function");
            Click(dlg, "m_BtnMouse", "Right click");
            Click(dlg, "m_BtnSave");
            WarningLeftClick warning = app.Dialog<WarningLeftClick>();
            app.Ui(() => warning.Close());
            AppFixture.WaitFor(() => app.Ui(() => dlg.IsDisposed));

            dlg = Open(0);
            Click(dlg, "m_BtnMouse", "Left click");
            Save(dlg);
            Assert.Equal((byte)MouseKey.FuncTypes.LeftClick, Saved()[0].func);
            Assert.Empty(app.Ui(() => Application.OpenForms.OfType<WarningLeftClick>().ToList()));

            // At its default the primary button still clicks, so there is no warning either.
            dlg = Open(0);
            Click(dlg, "m_BtnAssign", "Default");
            Click(dlg, "m_BtnSave");
            AppFixture.WaitFor(() => app.Ui(() => dlg.IsDisposed || Application.OpenForms.OfType<WarningLeftClick>().Any()));
            Assert.Empty(app.Ui(() => Application.OpenForms.OfType<WarningLeftClick>().ToList()));
            Assert.IsType<DefaultKey>(Saved()[0]);
        }

        [Fact]
        public void LeftHandModeSwapsThePrimaryButtonOfTheOS()
        {
            CustomizePanel pnl = Panel();
            FelineLabel swap = app.Ui(() => F<FelineLabel>(pnl, "SwapMouseOSButton"));
            bool was = app.Ui(() => Main_Control.g_Setting.currentModeData.custData.enableLeftHandMode);
            app.Ui(() => Call(pnl, "SwapMouseButton_Click", swap, EventArgs.Empty));
            Assert.Equal(was ? 0 : 1, GetSystemMetrics(23));
            Assert.Equal(!was, Reloaded().custData.enableLeftHandMode);
            app.Ui(() => Call(pnl, "SwapMouseButton_Click", swap, EventArgs.Empty));
            Assert.Equal(was ? 1 : 0, GetSystemMetrics(23));
            Assert.Equal(was, Reloaded().custData.enableLeftHandMode);
        }
    }
}
