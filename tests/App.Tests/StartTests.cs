using System.IO;
using System.Windows.Forms;
using App.Hid;
using Xunit;

namespace App.Tests
{
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void StartOpensTheMainWindowOnCustomizeAndReadsTheMouse()
        {
            Main_Control ui = app.Hid.m_MainUI;
            Assert.True(app.Ui(() => AppFixture.Field<Control>(ui, "pnlCustomize").Visible));
            Assert.True(app.Ui(() => AppFixture.Field<Control>(ui, "pnlProfile").Visible));
            Assert.False(app.Ui(() => AppFixture.Field<Control>(ui, "pnlSetting").Visible));

            Assert.True(AppFixture.Field<UsbDriver>(app.Hid, "usb").IsOpen);
            AppFixture.WaitFor(() => File.ReadAllText(AppFixture.MouseLog).Contains("0C C4 0C 04 00"));
            AppFixture.WaitFor(() => app.Hid.m_fwModeData[4].Name == "Profile5");
            Assert.Equal("Profile1", app.Hid.m_fwModeData[0].Name);
        }

        [Fact]
        public void TrayOpenShowsTheWindowAgainAndExitEndsTheProgram()
        {
            SysTrayApp tray = AppFixture.Field<SysTrayApp>(app.Hid, "m_sysTray");
            app.Ui(() => app.Hid.OnOpenUI(false));
            AppFixture.WaitFor(() => app.Hid.m_MainUI == null);
            app.Ui(() => tray.CallbackOnSysTrayClick(SysTrayApp.TRAY_CLICK.TRAY_OPEN));
            Assert.True(app.Ui(() => app.Hid.m_MainUI.Visible));

            app.Ui(() => tray.CallbackOnSysTrayClick(SysTrayApp.TRAY_CLICK.TRAY_EXIT));
            Assert.True(app.UiThread.Join(10000));
            app.Start();
        }
    }
}
