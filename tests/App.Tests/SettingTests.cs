using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using App.Struct;
using GARREVEX;
using Xunit;
using static App.Tests.Drive;

namespace App.Tests
{
    /// <summary>
    /// The Setting tab as Main_Control builds it: each change through the panel's own controls,
    /// checked in the saved profile or in what the OS setting (user32 stand-in) received.
    /// </summary>
    [Collection("app")]
    public class SettingTests
    {
        private readonly AppFixture app;
        private readonly SettingPanel panel;
        private readonly ModeData mode;

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint action, uint param, ref int value, uint winIni);

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint action, uint param, int[] value, uint winIni);

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        [DllImport("user32.dll")]
        private static extern bool SetDoubleClickTime(uint ms);

        public SettingTests(AppFixture app)
        {
            this.app = app;
            panel = app.Ui(() => AppFixture.Field<SettingPanel>(app.Hid.m_MainUI, "pnlSetting"));
            mode = AppFixture.Field<ModeData>(panel, "modeData");
        }

        private T F<T>(string name)
        {
            return AppFixture.Field<T>(panel, name);
        }

        /// <summary>Drags a slider handle by dx: a hover, the press that takes hold, the move.</summary>
        private static void Drag(Control handle, int grabX, int dx)
        {
            Raise(handle, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, grabX, 5, 0));
            Raise(handle, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, grabX, 5, 0));
            Raise(handle, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, grabX + dx, 5, 0));
        }

        private static void Type(TextBox box, string text)
        {
            box.Text = text;
            Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
        }

        private string Saved(string node)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(mode.FullFilePathName);
            return doc.SelectSingleNode("Mode/Settings/" + node).InnerText;
        }

        /// <summary>Sets enableXY through its check label if it is not already as wanted.</summary>
        private void SetXY(bool on)
        {
            if (mode.settingsData.enableXY != on)
                OnClick(F<FelineLabel>("lblSettingEnableXYSensitivity"));
        }

        [Fact]
        public void StagesCurrentStageAndDpiBySliderAndTypingAreSavedAndShownAgain()
        {
            app.Ui(() =>
            {
                SetXY(false);
                OnClick(F<FelineLabel[]>("lblSettingStage")[4]);
                Assert.Equal("4", Saved("CurDPIStage"));

                // Three stages: the current stage 5 falls back to stage 3.
                DropDownMenu ddm = F<DropDownMenu>("ddmSettingNumberOfStage");
                ddm.SelectedItemIndex = 2;
                OnClick(AppFixture.Field<ListBox>(ddm, "Menu"));
                Assert.Equal("2", Saved("AllowDPIStage"));
                Assert.Equal("2", Saved("CurDPIStage"));

                TextBox[] x = F<TextBox[]>("txtSettingStageX");
                TextBox[] y = F<TextBox[]>("txtSettingStageY");
                Type(x[2], "2000");
                Type(x[0], "50");
                Type(y[1], "9000");
                // Pasted text that is no number counts as an empty box.
                Raise(x[3], "OnKeyPress", new KeyPressEventArgs((char)22));
                Type(x[3], "abc");
                Assert.Equal("100", Saved("DPIX_3"));
                // Left in the current stage's box when X and Y are set apart, it reads as the minimum.
                x[2].Text = "abc";
                SetXY(true);
                Assert.Equal(100, F<FelineSlider>("sldSettingSensitivitySlider").ValueUpper);
                SetXY(false);
                Type(x[2], "2000");
                Assert.Equal("2000", Saved("DPIX_2"));
                Assert.Equal("2000", Saved("DPIY_2"));
                Assert.Equal("100", Saved("DPIX_0"));
                Assert.Equal("8200", Saved("DPIY_1"));

                // Two drags; the second takes hold further left in the handle and must not jump.
                FelineSlider slider = F<FelineSlider>("sldSettingSensitivitySlider");
                Label handle = AppFixture.Field<Label>(slider, "lblSlider");
                int left = handle.Left;
                Drag(handle, 7, 70);
                Drag(handle, 2, 35);
                Assert.Equal(left + 105, handle.Left);
                Assert.Equal(slider.Value.ToString(), Saved("DPIX_2"));
                Assert.Equal(slider.Value.ToString(), Saved("DPIY_2"));
                Assert.Equal(x[2].Text, Saved("DPIX_2"));

                // A profile switch rereads the file and the panel shows it again.
                mode.settingsData.MouseDPIs[0].DPI_X = 400;
                mode.LoadMode();
                Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_ALL));
                Assert.Equal("3", F<FelineLabel>("lblSettingNumberOfStage").Text);
                Assert.Equal("100", x[0].Text);
                Assert.Equal(x[2].Text, slider.Value.ToString());
                Assert.True(mode.settingsData.StageCheck[2]);
            });
        }

        [Fact]
        public void XAndYApartAreSavedApart()
        {
            app.Ui(() =>
            {
                SetXY(true);
                Assert.Equal("True", Saved("enableXY"));
                OnClick(F<FelineLabel[]>("lblSettingStage")[0]);
                Type(F<TextBox[]>("txtSettingStageX")[0], "800");
                Type(F<TextBox[]>("txtSettingStageY")[0], "1600");
                Assert.Equal("800", Saved("DPIX_0"));
                Assert.Equal("1600", Saved("DPIY_0"));

                FelineSlider slider = F<FelineSlider>("sldSettingSensitivitySlider");
                Drag(AppFixture.Field<Label>(slider, "lblSliderLower"), 7, 60);
                Assert.Equal("800", Saved("DPIX_0"));
                Assert.Equal(slider.ValueLower.ToString(), Saved("DPIY_0"));
                Assert.True(slider.ValueLower > 1600);
                SetXY(false);
            });
        }

        [Fact]
        public void PollingRateIsSaved()
        {
            app.Ui(() =>
            {
                OnClick(F<FelineLabel>("lblSetting125Hz"));
                Assert.Equal(((byte)SettingsData.POLLING_RATE.RATE_125HZ).ToString(), Saved("PollingRate"));
                Assert.False(F<FelineLabel>("lblSetting1000Hz").IsSelected);
                OnClick(F<FelineLabel>("lblSetting1000Hz"));
                Assert.Equal(((byte)SettingsData.POLLING_RATE.RATE_1000HZ).ToString(), Saved("PollingRate"));
                Assert.True(F<FelineLabel>("lblSetting1000Hz").IsSelected);
            });
        }

        [Fact]
        public void LiftOffRangeAndLiftOnAreSavedAndTheChangeButtonTurnsLiftOnOff()
        {
            app.Ui(() =>
            {
                PngHSliderBar range = F<PngHSliderBar>("m_SdLiftOff");
                Drag(range.ControlBar, 2, 1000);
                Assert.Equal("10", Saved("liftOff"));

                FelineLabel liftOn = F<FelineLabel>("lblSettingLiftOn");
                BitmapBtn change = F<BitmapBtn>("m_LiftOnChange");
                if (mode.settingsData.enablelifton)
                    OnClick(liftOn);
                OnClick(liftOn);
                Assert.Equal("True", Saved("enablelifton"));
                Assert.False(change.IsDisabled);
                Raise(change, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal("False", Saved("enablelifton"));
                Assert.True(change.IsDisabled);
            });
        }

        [Fact]
        public void PointerSpeedAndEnhancedPrecisionReachTheOS()
        {
            int speed = 0;
            int[] accel = new int[3];
            app.Ui(() =>
            {
                if (mode.settingsData.enablePointerPrecision)
                    OnClick(F<FelineLabel>("lblSettingPointerPrecision"));
                Drag(F<PngHSliderBar>("m_SdPointerPrecision").ControlBar, 2, 1000);
                OnClick(F<FelineLabel>("lblSettingPointerPrecision"));
            });
            SystemParametersInfo(0x70, 0, ref speed, 0);
            SystemParametersInfo(0x3, 0, accel, 0);
            Assert.Equal(20, speed);
            Assert.Equal(new[] { 6, 10, 1 }, accel);

            app.Ui(() => OnClick(F<FelineLabel>("lblSettingPointerPrecision")));
            SystemParametersInfo(0x3, 0, accel, 0);
            Assert.Equal(new[] { 0, 0, 0 }, accel);
        }

        [Fact]
        public void DoubleClickSpeedReachesTheOSAtOnceAndAgainOnAProfileSwitch()
        {
            app.Ui(() => Drag(F<PngHSliderBar>("m_SdDoubleClick").ControlBar, 2, 1000));
            Assert.Equal(200u, GetDoubleClickTime());
            Assert.Equal("11", app.Ui(() => Saved("doubleClick")));

            SetDoubleClickTime(500);
            app.Ui(() =>
            {
                mode.LoadMode();
                Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_ALL));
            });
            Assert.Equal(200u, GetDoubleClickTime());
        }

        [Fact]
        public void ScrollSpeedAndScrollAPageReachTheOS()
        {
            int lines = 0;
            app.Ui(() =>
            {
                if (mode.settingsData.enablePerpage)
                    OnClick(F<FelineLabel>("lblSettingPerPage"));
                Drag(F<PngHSliderBar>("m_SdScrollSpeed").ControlBar, 2, 1000);
            });
            SystemParametersInfo(0x68, 0, ref lines, 0);
            Assert.Equal(8, lines);

            app.Ui(() => OnClick(F<FelineLabel>("lblSettingPerPage")));
            SystemParametersInfo(0x68, 0, ref lines, 0);
            Assert.Equal(-1, lines);
        }
    }
}
