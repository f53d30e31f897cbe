using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using App.Popup;
using App.Struct;
using GARREVEX;
using Xunit;
using static App.Tests.Drive;

namespace App.Tests
{
    [Collection("app")]
    public class LightingTests
    {
        private readonly AppFixture app;
        // The device code of each lighting button in the background preview (UsbDriver).
        private static readonly string[] BtnCode = { "06", "01", "02", "03", "04", "05", "07" };

        public LightingTests(AppFixture app)
        {
            this.app = app;
            app.Ui(() => app.Hid.m_MainUI.SwitchTab(AppFixture.Field<BitmapBtn>(app.Hid.m_MainUI, "m_LightingBtn")));
        }

        private LightingPanel Panel
        {
            get { return AppFixture.Field<LightingPanel>(app.Hid.m_MainUI, "pnlLighting"); }
        }

        private static LightingData Ld
        {
            get { return Main_Control.g_Setting.currentModeData.lightData; }
        }

        private FelineLabel Label(string field, int i = -1)
        {
            return i < 0 ? AppFixture.Field<FelineLabel>(Panel, field) : AppFixture.Field<FelineLabel[]>(Panel, field)[i];
        }

        /// <summary>Clicks a mouse button of the picture: the plain label, or its colour region once coloured.</summary>
        private void ClickButton(int j)
        {
            OnClick(Label("lblLightingButton", j).Visible ? Label("lblLightingButton", j) : Label("lblLightingButtonRegion", j));
        }

        private static XmlElement Saved(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Main_Control.g_Setting.currentModeData.FullFilePathName);
            return (XmlElement)doc.SelectSingleNode("Mode/" + path);
        }

        private static int LogMark()
        {
            return File.ReadAllText(AppFixture.MouseLog).Length;
        }

        private static string LogSince(int mark)
        {
            return File.ReadAllText(AppFixture.MouseLog).Substring(mark);
        }

        private static string Rgb(int swatch)
        {
            System.Drawing.Color c = Main_Control.g_Setting.currentModeData.SetMouseColor(swatch + 1);
            return string.Format("{0:X2} {1:X2} {2:X2}", c.R, c.G, c.B);
        }

        /// <summary>Opens LightDlg on effect button j as a click does (modal, so posted) and returns it.</summary>
        private LightDlg OpenDlg(int j, out IAsyncResult shown)
        {
            FelineLabel btn = Label("lblLightingEffectButton", j);
            shown = app.Hid.BeginInvoke((Action)(() => OnClick(btn)));
            return app.Dialog<LightDlg>();
        }

        private static void PickEffect(LightDlg dlg, EffectData.EffectModeKind kind, string name)
        {
            DropDownMenu menu = AppFixture.Field<DropDownMenu>(dlg, "ddmMenuSelect");
            for (int i = 0; i < menu.Items.Count; i++)
                if (((ListItem)menu.Items[i]).value == (int)kind)
                    menu.SelectedItemIndex = i;
            Call(dlg, "OnMenuSelect_Click", menu, EventArgs.Empty);
            ListBox list = AppFixture.Field<ListBox>(dlg, "m_EffList");
            list.SelectedItem = list.Items.Cast<EffectItem>().First(it => it.name == name);
        }

        [Fact]
        public void ColourOnOneButtonIsSavedAndPreviewed()
        {
            int c = 0, other = 0;
            app.Ui(() =>
            {
                OnClick(Label("lblLightingBackgroundLighting"));
                other = Ld.m_iSelColor;
                while (c == other || c == Ld.btnColor[2])
                    c++;
            });
            int mark = LogMark();
            app.Ui(() =>
            {
                // Picking another swatch and coming back leaves the chosen one highlighted.
                OnClick(Label("lblLightingColorRect", c));
                OnClick(Label("lblLightingColorRect", other));
                OnClick(Label("lblLightingColorRect", c));
                ClickButton(2);
            });

            Assert.True(app.Ui(() => Label("lblLightingColorRect", c).IsSelected));
            Assert.False(app.Ui(() => Label("lblLightingColorRect", other).IsSelected));
            Assert.Equal(c.ToString(), Saved("LightButtons/LightButton_2").GetAttribute("Color"));
            Assert.Equal("True", Saved("LightButtons/LightButton_2").GetAttribute("btnColorCheck"));
            Assert.Equal(c.ToString(), Saved("Lighting/SelColor").InnerText);
            Assert.Contains("0C C7 0B 02 " + Rgb(c), LogSince(mark));
        }

        [Fact]
        public void BoxOverSeveralButtonsColoursEachOfThem()
        {
            int c = 0;
            string colour0 = Saved("LightButtons/LightButton_0").GetAttribute("Color");
            app.Ui(() =>
            {
                OnClick(Label("lblLightingBackgroundLighting"));
                c = (Ld.m_iSelColor + 7) % 24;
                OnClick(Label("lblLightingColorRect", c));
            });
            int mark = LogMark();
            app.Ui(() =>
            {
                // A box from above-left of button 2 to below-right of button 5.
                Raise(Panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 135, 235, 0));
                Raise(Panel, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 270, 300, 0));
                Raise(Panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 270, 300, 0));
            });

            string log = LogSince(mark);
            for (int j = 1; j <= 4; j++)
            {
                Assert.Equal(c.ToString(), Saved("LightButtons/LightButton_" + j).GetAttribute("Color"));
                Assert.Equal("True", Saved("LightButtons/LightButton_" + j).GetAttribute("btnColorCheck"));
                Assert.Contains("0C C7 0B " + BtnCode[j] + " " + Rgb(c), log);
            }
            Assert.Equal(colour0, Saved("LightButtons/LightButton_0").GetAttribute("Color"));
        }

        [Fact]
        public void BrightnessSliderIsSavedAndPreviewed()
        {
            int mark = 0;
            app.Ui(() =>
            {
                OnClick(Label("lblLightingBackgroundLighting"));
                mark = LogMark();
                PngHSliderBar slider = AppFixture.Field<PngHSliderBar>(Panel, "m_SdBrightness");
                Control thumb = slider.ControlBar;
                // Drag the thumb to the second stop, then the third (33, 66).
                Raise(thumb, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
                Raise(thumb, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                Raise(thumb, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 56 - thumb.Left, 0, 0));
                Raise(thumb, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 111 - thumb.Left, 0, 0));
            });

            Assert.Equal("66", Saved("Lighting/LightBrightness").InnerText);
            // 66 % is sent as 66 * 2.4 = 158.
            Assert.Contains("0C C7 0B 00 9E", LogSince(mark));
        }

        [Fact]
        public void LightsOffIsSavedPreviewedDarkAndALightsOnProfileEnablesTheControlsAgain()
        {
            app.Ui(() =>
            {
                if (Ld.enableDisLight)
                    OnClick(Label("lblDisableLighting1"));
                OnClick(Label("lblLightingBackgroundLighting"));
            });
            int j = Array.IndexOf(Ld.btnColorCheck, true);
            int mark = LogMark();
            app.Ui(() => OnClick(Label("lblDisableLighting1")));

            Assert.Equal("True", Saved("Lighting/LightDisable").InnerText);
            Assert.Contains("0C C7 0B " + BtnCode[j] + " 00 00 00", LogSince(mark));
            Assert.True(app.Ui(() => Label("lblLightingColorRect", 0).IsDisabled));
            Assert.False(app.Ui(() => AppFixture.Field<PngHSliderBar>(Panel, "m_SdBrightness").ControlBar.Enabled));

            // Then a profile with the lights on is loaded, as a profile switch does.
            app.Ui(() =>
            {
                Ld.enableDisLight = false;
                Main_Control.g_Setting.currentModeData.Save();
                Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
            });
            Assert.False(app.Ui(() => Label("lblLightingColorRect", 0).IsDisabled));
            Assert.False(app.Ui(() => Label("lblLightingBackgroundLighting").IsDisabled));
            Assert.True(app.Ui(() => AppFixture.Field<PngHSliderBar>(Panel, "m_SdBrightness").ControlBar.Enabled));
        }

        [Fact]
        public void EffectOnAGroupButtonGoesToAllFourWhoKeepTheirOwnColours()
        {
            FileManage breathing = Main_Control.g_Setting.m_BreathingManage;
            XmlDocument effDoc = new XmlDocument();
            effDoc.Load(breathing.FilePath + "Default Breathing" + breathing.FileExtension);
            string id = effDoc.DocumentElement.GetAttribute("ID");
            app.Ui(() =>
            {
                for (int k = 1; k < 5; k++)
                {
                    Ld.btnEffectCheck[k] = false;
                    Ld.mouselightingkeys[k].effectname = "";
                }
                OnClick(Label("lblLightingLightingEffect"));
            });
            int mark = LogMark();

            IAsyncResult shown;
            LightDlg dlg = OpenDlg(2, out shown);
            app.Ui(() =>
            {
                PickEffect(dlg, EffectData.EffectModeKind.EffectModeBreathing, "Default Breathing");
                Press(AppFixture.Field<BitmapBtn>(dlg, "m_BtnSave"));
            });
            app.Hid.EndInvoke(shown);

            for (int k = 1; k < 5; k++)
            {
                XmlElement key = Saved("LightButtons/LightButton_" + k);
                Assert.Equal("Default Breathing", key.GetAttribute("EffectName"));
                Assert.Equal("EffectModeBreathing", key.GetAttribute("EffectKind"));
                Assert.Equal(id, key.GetAttribute("EffectID"));
                Assert.Equal("True", key.GetAttribute("EffectCheck"));
            }
            Assert.Equal(Ld.mouselightingkeys[0].effectID.ToString(), Saved("LightButtons/LightButton_0").GetAttribute("EffectID"));
            // Effect lighting on, then button 3 breathes 3 colours, red first at 100 %.
            string log = LogSince(mark);
            Assert.Contains("0C C7 0C 01", log);
            Assert.Contains("0C C7 03 03", log);
            Assert.Contains("0C C7 04 00 F0 FF 00 00", log);

            // A colour given to button 4 afterwards is its own.
            string colour3 = Saved("LightButtons/LightButton_3").GetAttribute("Color");
            string colour1 = Saved("LightButtons/LightButton_1").GetAttribute("Color");
            int c = 0;
            app.Ui(() =>
            {
                OnClick(Label("lblLightingBackgroundLighting"));
                while (c == Ld.btnColor[4] || c == Ld.m_iSelColor)
                    c++;
                OnClick(Label("lblLightingColorRect", c));
                ClickButton(4);
            });
            Assert.Equal(c.ToString(), Saved("LightButtons/LightButton_4").GetAttribute("Color"));
            Assert.Equal(colour3, Saved("LightButtons/LightButton_3").GetAttribute("Color"));
            Assert.Equal(colour1, Saved("LightButtons/LightButton_1").GetAttribute("Color"));
        }

        [Fact]
        public void DeleteRefusesAnEffectInUseAndAsksBeforeDeletingAnother()
        {
            FileManage breathing = Main_Control.g_Setting.m_BreathingManage;
            string copy = app.Ui(() =>
            {
                Ld.mouselightingkeys[6].effectname = "Default Breathing";
                return breathing.Copy("Default Breathing");
            });

            IAsyncResult shown;
            LightDlg dlg = OpenDlg(0, out shown);
            BitmapBtn delete = AppFixture.Field<BitmapBtn>(dlg, "m_BtnDelete");
            app.Ui(() => PickEffect(dlg, EffectData.EffectModeKind.EffectModeBreathing, "Default Breathing"));
            IAsyncResult pressed = app.Hid.BeginInvoke((Action)(() => Press(delete)));
            Assert.True(pressed.AsyncWaitHandle.WaitOne(10000));
            Assert.True(File.Exists(breathing.GetNamePath("Default Breathing")));

            app.Ui(() => PickEffect(dlg, EffectData.EffectModeKind.EffectModeBreathing, copy));
            string copyPath = breathing.GetNamePath(copy);
            pressed = app.Hid.BeginInvoke((Action)(() => Press(delete)));
            AppFixture.WaitFor(() => app.Ui(() => Application.OpenForms.OfType<WarnPopDlg>().Any()));
            app.Ui(() => Press((BitmapBtn)typeof(ProfEnable).GetField("m_BtnSave", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Application.OpenForms.OfType<WarnPopDlg>().First())));
            app.Hid.EndInvoke(pressed);
            Assert.False(File.Exists(copyPath));
            Assert.True(File.Exists(breathing.GetNamePath("Default Breathing")));

            app.Ui(() =>
            {
                Press(AppFixture.Field<BitmapBtn>(dlg, "m_BtnCancel"));
                Ld.mouselightingkeys[6].effectname = "";
            });
            app.Hid.EndInvoke(shown);
        }
    }
}
