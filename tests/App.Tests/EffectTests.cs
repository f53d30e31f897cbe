using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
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
    public class EffectTests
    {
        private readonly AppFixture app;

        public EffectTests(AppFixture app)
        {
            this.app = app;
        }

        private static void Move(Control c, MouseButtons button, int x, int y)
        {
            Raise(c, "OnMouseMove", new MouseEventArgs(button, 0, x, y, 0));
        }

        /// <summary>Opens the Effects tab with a click, on the given kind, and adds a fresh effect.</summary>
        private EffectPanel OpenNew(bool cycle)
        {
            return app.Ui(() =>
            {
                Main_Control ui = app.Hid.m_MainUI;
                Press(ui.m_EffectBtn);
                EffectPanel pnl = ui.pnlEffect;
                Press(cycle ? pnl.m_btnCycle : pnl.m_btnBreathing);
                Press(F<BitmapBtn>(pnl, "m_btnAdd"));
                Raise(F<BitmapEdit>(pnl, "m_BtnSelNameEdit").txtEdit, "OnKeyPress", new KeyPressEventArgs('\r'));
                return pnl;
            });
        }

        private void Close()
        {
            app.Ui(() => Press(F<BitmapBtn>(app.Hid.m_MainUI, "m_CustomizeBtn")));
        }

        private static string PathOf(EffectPanel pnl, string name)
        {
            return pnl.m_fileManage.FilePath + name + pnl.m_fileManage.FileExtension;
        }

        private XmlElement Saved(EffectPanel pnl)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(PathOf(pnl, app.Ui(() => pnl.m_BtnName.Text))));
            return doc.DocumentElement;
        }

        private List<int[]> Points(EffectPanel pnl)
        {
            return Saved(pnl).SelectNodes("ControlData/Data").Cast<XmlElement>().Select(d => new[] {
                int.Parse(d.GetAttribute("Red")), int.Parse(d.GetAttribute("Green")), int.Parse(d.GetAttribute("Blue")),
                int.Parse(d.GetAttribute("Brightness")), int.Parse(d.GetAttribute("Position")) }).ToList();
        }

        private static List<ColorControl.ControlPanel> Markers(EffectPanel pnl)
        {
            return F<List<ColorControl.ControlPanel>>(F<ColorControl>(pnl, "m_ColorControl"), "m_controlList");
        }

        [Fact]
        public void LibraryListsTheDefaultsAndAddsRenamesCopiesDeletesAndChooses()
        {
            // The defaults written on the first start are listed with everything else in the folders.
            foreach (FileManage fm in new[] { Main_Control.g_Setting.m_BreathingManage, Main_Control.g_Setting.m_CycleManage })
            {
                Assert.NotEmpty(fm.fileList);
                Assert.Equal(Directory.GetFiles(fm.FilePath, "*" + fm.FileExtension).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n),
                    fm.fileList.Cast<string>().OrderBy(n => n));
            }
            ModeData mode = Main_Control.g_Setting.currentModeData;
            LightingBtnKey[] keys = mode.lightData.mouselightingkeys;
            string[] was = { keys[0].effectname, keys[0].effectKind };
            int wasID = keys[0].effectID;
            LightingData.LightKind wasKind = mode.lightData.lightKind;
            try
            {
                EffectPanel pnl = OpenNew(true);
                Assert.Same(Main_Control.g_Setting.m_CycleManage, pnl.m_fileManage);
                string added = app.Ui(() => pnl.m_BtnName.Text);
                Assert.True(File.Exists(PathOf(pnl, added)));

                // A lighting button uses the new effect; the rename must carry it along, and keep the
                // effect lighting that the Lighting tab shows, whose last button names no effect.
                int id = int.Parse(Saved(pnl).GetAttribute("ID"));
                app.Ui(() =>
                {
                    keys[0].effectname = added;
                    keys[0].effectKind = "EffectModeCycle";
                    keys[0].effectID = id;
                    keys[6].effectname = "";
                    keys[6].effectKind = "EffectModeBreathing";
                    mode.lightData.btnEffectCheck[6] = false;
                    mode.lightData.enableDisLight = false;
                    mode.lightData.lightKind = LightingData.LightKind.EffectLighting;
                    mode.Save();
                    Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
                });
                app.Ui(() =>
                {
                    Press(pnl.m_BtnName);
                    BitmapEdit edit = F<BitmapEdit>(pnl, "m_BtnSelNameEdit");
                    edit.txtEdit.Text = "Calm";
                    Raise(edit.txtEdit, "OnKeyPress", new KeyPressEventArgs('\r'));
                });
                Assert.Equal("Calm", app.Ui(() => pnl.m_BtnName.Text));
                Assert.True(File.Exists(PathOf(pnl, "Calm")));
                Assert.False(File.Exists(PathOf(pnl, added)));
                Assert.Equal("Calm", keys[0].effectname);
                XmlDocument profile = new XmlDocument();
                profile.LoadXml(File.ReadAllText(mode.FullFilePathName));
                Assert.Equal("Calm", ((XmlElement)profile.SelectSingleNode("//LightButton_0")).GetAttribute("EffectName"));
                Assert.Equal("1", profile.SelectSingleNode("//LightKind").InnerText);

                app.Ui(() =>
                {
                    Press(F<BitmapBtn>(pnl, "m_BtnExt"));
                    ListBox menu = F<ListBox>(F<DropDownMenu>(F<ExtensionMenu>(pnl, "m_extensionMenu"), "ddmMenuSelect"), "Menu");
                    menu.SelectedItem = menu.Items.Cast<ListItem>().First(i => i.value == (int)ExtensionMenu.MenuIndex.CopyMenu);
                    Raise(menu, "OnClick", EventArgs.Empty);
                });
                Assert.Equal("Calm(1)", app.Ui(() => pnl.m_BtnName.Text));
                Assert.NotEqual(id.ToString(), Saved(pnl).GetAttribute("ID"));

                app.Hid.BeginInvoke(new Action(() => Press(F<BitmapBtn>(pnl, "m_BtnDel"))));
                WarnPopDlg dlg = app.Dialog<WarnPopDlg>();
                app.Ui(() => Press((BitmapBtn)typeof(ProfEnable).GetField("m_BtnSave", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg)));
                AppFixture.WaitFor(() => !File.Exists(PathOf(pnl, "Calm(1)")));
                Assert.NotEqual("Calm(1)", app.Ui(() => pnl.m_BtnName.Text));

                app.Ui(() =>
                {
                    Press(F<BitmapBtn>(pnl, "m_BtnSelName"));
                    ListBox list = F<ListBox>(F<DropDownMenu>(pnl, "ddmMenuSelect"), "Menu");
                    list.SelectedItem = "Calm";
                    Raise(list, "OnClick", EventArgs.Empty);
                });
                Assert.Equal("Calm", app.Ui(() => pnl.m_BtnName.Text));
            }
            finally
            {
                app.Ui(() =>
                {
                    keys[0].effectname = was[0];
                    keys[0].effectKind = was[1];
                    keys[0].effectID = wasID;
                    mode.lightData.lightKind = wasKind;
                    mode.Save();
                });
                Close();
            }
        }

        [Fact]
        public void EachWayOfSettingAColourIsSavedToTheSelectedPoint()
        {
            EffectPanel pnl = OpenNew(false);
            try
            {
                app.Ui(() => Raise(Markers(pnl)[1], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0)));

                BitmapBtn swatch = app.Ui(() => F<BitmapBtn[]>(pnl, "m_BtnColor")[12]);
                Color swatchColour = app.Ui(() => swatch.BmpNormal.GetPixel(swatch.Width / 2, swatch.Height / 2));
                app.Ui(() => Press(swatch));
                Assert.Equal(new int[] { swatchColour.R, swatchColour.G, swatchColour.B, 100, 50 }, Points(pnl)[1]);

                // The screen picker samples the screen under the cursor: a pixel of the hue field.
                BitmapBtn tool = app.Ui(() => F<BitmapBtn>(pnl, "m_btnColorTool"));
                app.Ui(() => Cursor.Position = tool.PointToScreen(new Point(130, 30)));
                Thread.Sleep(500);
                Color hue = app.Ui(() => ((Bitmap)tool.BackgroundImage).GetPixel(130, 30));
                app.Ui(() => Press(tool));
                Assert.NotEqual(swatchColour.ToArgb(), hue.ToArgb());
                Assert.Equal(new int[] { hue.R, hue.G, hue.B }, Points(pnl)[1].Take(3));

                app.Ui(() =>
                {
                    F<BitmapEdit>(pnl, "m_btnR").txtEdit.Text = "300";
                    F<BitmapEdit>(pnl, "m_btnG").txtEdit.Text = "34";
                    F<BitmapEdit>(pnl, "m_btnB").txtEdit.Text = "56";
                });
                Assert.Equal(new[] { 255, 34, 56 }, Points(pnl)[1].Take(3));

                app.Ui(() => F<BitmapEdit>(pnl, "m_btnHex").txtEdit.Text = "A1B2C3");
                Assert.Equal(new[] { 0xA1, 0xB2, 0xC3 }, Points(pnl)[1].Take(3));
                Assert.Equal("161", app.Ui(() => F<BitmapEdit>(pnl, "m_btnR").txtEdit.Text));

                PngHSliderBar green = app.Ui(() => F<PngHSliderBar>(pnl, "m_SdGreen"));
                app.Ui(() =>
                {
                    Move(green.ControlBar, MouseButtons.Left, 5, 5);
                    Move(green.ControlBar, MouseButtons.Left, 5 - 60, 5);
                    Move(green.ControlBar, MouseButtons.None, 5, 5);
                });
                int moved = app.Ui(() => green.Value);
                Assert.True(moved < 0xB2);
                Assert.Equal(new[] { 0xA1, moved, 0xC3 }, Points(pnl)[1].Take(3));
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void PointsAreAddedAndRemovedEvenlyAndTheLastOneStaysAtTheRightEdge()
        {
            EffectPanel pnl = OpenNew(false);
            try
            {
                List<ColorControl.ControlPanel> markers = app.Ui(() => Markers(pnl));
                app.Ui(() =>
                {
                    Raise(markers[0], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                    Press(F<BitmapBtn>(pnl, "m_btnCtlAdd"));
                });
                Assert.Equal(new[] { 0, 33, 67, 100 }, Points(pnl).Select(p => p[4]));

                // Dragging the last point down lowers its brightness and keeps it at 100.
                app.Ui(() =>
                {
                    Raise(markers[3], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                    Move(markers[3], MouseButtons.Left, 2, 2);
                    Move(markers[3], MouseButtons.Left, 2, 22);
                    Move(markers[3], MouseButtons.Left, 2, 22);
                    Move(markers[3], MouseButtons.None, 2, 2);
                });
                Assert.Equal(new[] { 84, 100 }, Points(pnl)[3].Skip(3));

                app.Ui(() =>
                {
                    Raise(markers[1], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                    Press(F<BitmapBtn>(pnl, "m_btnCtlSub"));
                });
                Assert.Equal(new[] { 0, 50, 100 }, Points(pnl).Select(p => p[4]));
                Assert.Equal(new[] { false, true, false }, app.Ui(() => markers.Select(m => m.IsSelected).ToArray()));

                // Three points is the minimum.
                app.Ui(() =>
                {
                    Raise(markers[1], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                    Press(F<BitmapBtn>(pnl, "m_btnCtlSub"));
                });
                Assert.Equal(3, Points(pnl).Count);
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void DirectionNotesAndDurationAreSavedAndShownAgain()
        {
            EffectPanel pnl = OpenNew(true);
            try
            {
                Assert.Same(app.Ui(() => F<Bitmap>(pnl, "m_bmpCycle")), app.Ui(() => F<Control>(pnl, "m_pnlEffBreathing").BackgroundImage));
                app.Ui(() =>
                {
                    Press(F<BitmapBtn>(pnl, "m_btnRight"));
                    F<BitmapEdit>(pnl, "m_btnNotes").txtEdit.Text = "slow fade";
                    F<BitmapEdit>(pnl, "m_btnDuration").txtEdit.Text = "300";
                });
                XmlElement saved = Saved(pnl);
                Assert.Equal("1", saved.SelectSingleNode("BaseData/Direction").InnerText);
                Assert.Equal("slow fade", saved.SelectSingleNode("BaseData/Notes").InnerText);
                Assert.Equal("255", saved.SelectSingleNode("BaseData/Duration").InnerText);

                app.Ui(() =>
                {
                    Press(pnl.m_btnBreathing);
                    Press(pnl.m_btnCycle);
                });
                Assert.True(app.Ui(() => F<BitmapBtn>(pnl, "m_btnRight").IsSelected));
                Assert.False(app.Ui(() => F<BitmapBtn>(pnl, "m_btnLeft").IsSelected));
                Assert.Equal("slow fade", app.Ui(() => F<BitmapEdit>(pnl, "m_btnNotes").txtEdit.Text));
                Assert.Equal("255", app.Ui(() => F<BitmapEdit>(pnl, "m_btnDuration").txtEdit.Text));
            }
            finally
            {
                Close();
            }
        }
    }
}
