using System;
using System.Collections;
using System.Diagnostics;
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
    public class ProfileTests
    {
        private readonly AppFixture app;

        public ProfileTests(AppFixture app)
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

        /// <summary>Types a path into the open file dialog and presses its Save/Open button.</summary>
        private void ChooseFile(string path)
        {
            FileDialog fd = null;
            AppFixture.WaitFor(() => (fd = app.Ui(() => Application.OpenForms.Cast<Form>()
                .Where(f => f.Visible && f.GetType().Name == "DialogForm")
                .Select(f => AppFixture.Field<CommonDialog>(f, "owner") as FileDialog).FirstOrDefault(d => d != null))) != null);
            app.Ui(() =>
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(fd)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", flags).GetValue(fd)).PerformClick();
            });
        }

        private void SwitchTo(string name)
        {
            Call(Panel, "SwitchProfile", name, true);
        }

        /// <summary>Leaves exactly these (new, default) profiles, none on the device or in a slot, and shows the first.</summary>
        private void UseProfiles(params string[] names)
        {
            app.Ui(() =>
            {
                foreach (string f in Directory.GetFiles(G.profileData.ProfilePath, "*.xml"))
                    File.Delete(f);
                foreach (string n in names)
                    new ModeData(0, ProfileFile(n));
                G.m_profileManage.mouseProfileManage.GetFiles();
                G.profileData.FwProfileName = "";
                G.profileData.SetFWUsedName(new string[] { "", "", "", "", "" });
                G.profileData.SetCURFWUsedName(new string[] { "", "", "", "", "" });
                G.currentModeData.LoadMode();
                SwitchTo(names[0]);
                app.Hid.GetLinkList();
            });
        }

        private static XmlDocument Xml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        [Fact]
        public void ChoosingFromTheListMakesItCurrentForAllTabsAndTheNextStart()
        {
            UseProfiles("Profile1", "Fast");
            ModeData fast = new ModeData();
            fast.FullFilePathName = ProfileFile("Fast");
            fast.settingsData.scrollSpeed = 6;
            fast.Save();

            app.Ui(() =>
            {
                Click(Btn("m_BtnProfSel"));
                Assert.True(Panel.ddmMenuSelect.Visible);
                Click(Btn("m_BtnProfSel"));
                Assert.False(Panel.ddmMenuSelect.Visible);
                Click(Btn("m_BtnProfSel"));
                Pick(Panel.ddmMenuSelect, "Fast");
            });

            Assert.Equal("Fast", app.Ui(() => Btn("m_BtnProf").Text));
            Assert.Equal("Fast", G.currentModeData.Name);
            Assert.Equal(6, G.currentModeData.settingsData.scrollSpeed);
            Assert.Equal(6, app.Ui(() => AppFixture.Field<PngHSliderBar>(AppFixture.Field<SettingPanel>(app.Hid.m_MainUI, "pnlSetting"), "m_SdScrollSpeed").Value));
            Assert.Equal("Fast", new ProfileData().CurProfileName);
        }

        [Fact]
        public void AddMakesANewDefaultProfileAndOpensItsName()
        {
            UseProfiles("Profile1");

            app.Ui(() => Click(Btn("m_BtnProfAdd")));

            Assert.True(File.Exists(ProfileFile("Profile2")));
            Assert.Equal("Profile2", G.currentModeData.Name);
            Assert.True(app.Ui(() => AppFixture.Field<BitmapEdit>(Panel, "m_BtnProfNameEdit").Visible));
            app.Ui(() => Call(Panel, "EndEdit"));

            // A name taken in other letter case is taken, as Windows keeps one file for both.
            UseProfiles("Profile1", "profile3");
            app.Ui(() => Click(Btn("m_BtnProfAdd")));
            Assert.Equal("Profile3(1)", G.currentModeData.Name);
            app.Ui(() => Call(Panel, "EndEdit"));
        }

        [Fact]
        public void RenameEndsOnEnterOrAClickElsewhereAndRenamesTheSlots()
        {
            UseProfiles("Old", "Profile1");
            app.Ui(() =>
            {
                G.profileData.SetFWUsedName(new string[] { "Profile1", "Old", "", "", "" });
                G.profileData.SetCURFWUsedName(new string[] { "Profile1", "Old", "", "", "" });
                BitmapEdit edit = AppFixture.Field<BitmapEdit>(Panel, "m_BtnProfNameEdit");

                Click(Btn("m_BtnProf"));
                edit.txtEdit.Text = "New";
                Call(edit.txtEdit, "OnKeyPress", new KeyPressEventArgs('\r'));
                Assert.False(edit.Visible);

                Click(Btn("m_BtnProf"));
                edit.txtEdit.Text = "Newer";
                Call(Panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
            });

            Assert.False(File.Exists(ProfileFile("Old")));
            Assert.False(File.Exists(ProfileFile("New")));
            Assert.True(File.Exists(ProfileFile("Newer")));
            Assert.Equal("Newer", G.currentModeData.Name);
            ProfileData ini = new ProfileData();
            Assert.Equal("Newer", ini.CurProfileName);
            Assert.Equal(new[] { "Profile1", "Newer", "", "", "" }, ini.FwProfileSwitchName);
            Assert.Equal(new[] { "Profile1", "Newer", "", "", "" }, ini.CurfwProfileSwitchName);
        }

        [Fact]
        public void DeleteAsksAndRemovesTheProfileButNeverTheDevicesOrTheLast()
        {
            // Every name left contains the deleted one, as after copying Pd and deleting the original.
            UseProfiles("Pd", "Pd(1)");
            app.Ui(() =>
            {
                G.profileData.FwProfileName = "Pd";
                SwitchTo("Pd");
                Assert.True(Btn("m_BtnProfDel").IsDisabled);
                G.profileData.FwProfileName = "";
                SwitchTo("Pd");
            });

            WarnPopDlg dlg = app.ClickToDialog<WarnPopDlg>(Btn("m_BtnProfDel"));
            app.Ui(() => Click((Control)typeof(ProfEnable).GetField("m_BtnSave", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg)));

            AppFixture.WaitFor(() => G.currentModeData.Name == "Pd(1)");
            Assert.False(File.Exists(ProfileFile("Pd")));
            Assert.Equal(new[] { "Pd(1)" }, G.m_profileManage.mouseProfileManage.fileList.Cast<string>());
            Assert.True(app.Ui(() => Btn("m_BtnProfDel").IsDisabled));
        }

        [Fact]
        public void CopyMakesAnEqualProfileAndShowsIt()
        {
            UseProfiles("Profile1");

            app.Ui(() =>
            {
                Click(Btn("m_BtnProfExt"));
                Pick(AppFixture.Field<DropDownMenu>(AppFixture.Field<ExtensionMenu>(Panel, "m_extensionMenu"), "ddmMenuSelect"), "Copy");
            });

            Assert.Equal(File.ReadAllBytes(ProfileFile("Profile1")), File.ReadAllBytes(ProfileFile("Profile1(1)")));
            Assert.Equal("Profile1(1)", G.currentModeData.Name);
            Assert.Equal("Profile1(1)", new ProfileData().CurProfileName);
        }

        [Fact]
        public void ExportThenImportCarriesTheMacroTextAndEffectIntoTheLibraries()
        {
            UseProfiles("Share", "Profile1");
            string macroFile = G.m_MacroManage.FilePath + "H10Macro" + G.m_MacroManage.FileExtension;
            string textFile = G.m_TextManage.FilePath + "H10Text" + G.m_TextManage.FileExtension;
            string effFile = G.m_BreathingManage.FilePath + "H10Bre" + G.m_BreathingManage.FileExtension;
            string effFile1 = G.m_BreathingManage.FilePath + "H10Bre(1)" + G.m_BreathingManage.FileExtension;
            string exported = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Share.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(exported));
            app.Ui(() =>
            {
                MacroDocument macro = new MacroDocument();
                macro.FullFilePathName = macroFile;
                macro.CopyFormArrayList(new ArrayList { new MacroStep { map = 4, wDelay = 30 }, new MacroStep { map = 4, IsKeyUp = true } });
                macro.Save();
                TextDocument text = new TextDocument();
                text.FullFilePathName = textFile;
                text.InputText("hello");
                text.Save();
                EffectData eff = new EffectData();
                eff.duration = 7;
                EffDocument effDoc = new EffDocument();
                effDoc.FullFilePathName = effFile;
                effDoc.SetData(eff);
                effDoc.Save();
                eff.duration = 5;
                effDoc.FullFilePathName = effFile1;
                effDoc.SetData(eff);
                effDoc.Save();

                ModeData mode = G.currentModeData;
                mode.mousenormalkeys[5] = new MacroKey { macroName = "H10Macro" };
                mode.mousenormalkeys[6] = new TextKey { textName = "H10Text" };
                mode.mousenormalkeys[7] = new MacroKey { macroName = "H10Macro" };
                mode.mousenormalkeys[8] = new TextKey { textName = "H10Text" };
                mode.lightData.lightKind = LightingData.LightKind.EffectLighting;
                for (int i = 1; i < 4; i++)
                {
                    mode.lightData.btnEffectCheck[i] = true;
                    mode.lightData.mouselightingkeys[i].effectKind = "EffectModeBreathing";
                    mode.lightData.mouselightingkeys[i].effectname = i < 3 ? "H10Bre" : "H10Bre(1)";
                }
                mode.Save();
            });
            ExtensionMenu ext = app.Ui(() => AppFixture.Field<ExtensionMenu>(Panel, "m_extensionMenu"));

            app.Hid.BeginInvoke(new MethodInvoker(delegate
            {
                Click(Btn("m_BtnProfExt"));
                Pick(AppFixture.Field<DropDownMenu>(ext, "ddmMenuSelect"), "Export");
            }));
            ChooseFile(exported);
            // The export then finishes on the UI thread before this runs there.
            AppFixture.WaitFor(() => File.Exists(exported));
            app.Ui(() => { });
            XmlDocument doc = Xml(exported);
            Assert.Equal(2, doc.SelectNodes("Mode/Macros/Macro[@NAME='H10Macro']/Action").Count);
            Assert.Equal("hello", doc.SelectSingleNode("Mode/TextMacros/TextMacro[@NAME='H10Text']/Content").InnerText);
            Assert.Equal("7", doc.SelectSingleNode("Mode/EffectModeBreathings/EffectModeBreathing[@NAME='H10Bre']/BaseData/Duration").InnerText);

            // On another computer: none of the three in the libraries.
            app.Ui(() =>
            {
                File.Delete(macroFile);
                File.Delete(textFile);
                File.Delete(effFile);
                File.Delete(effFile1);
                G.m_MacroManage.GetFiles();
                G.m_TextManage.GetFiles();
                G.m_BreathingManage.GetFiles();
            });
            app.Hid.BeginInvoke(new MethodInvoker(delegate
            {
                Click(Btn("m_BtnProfExt"));
                Pick(AppFixture.Field<DropDownMenu>(ext, "ddmMenuSelect"), "Import");
            }));
            ChooseFile(exported);

            AppFixture.WaitFor(() => G.currentModeData.Name == "Share(1)");
            Assert.Equal(2, Xml(macroFile).SelectNodes("Macro/Action").Count);
            Assert.Equal("hello", Xml(textFile).SelectSingleNode("TextMacro/Content").InnerText);
            Assert.Equal("7", Xml(effFile).SelectSingleNode("EffectModeBreathing/BaseData/Duration").InnerText);
            XmlDocument imported = Xml(ProfileFile("Share(1)"));
            Assert.Null(imported.SelectSingleNode("Mode/Macros"));
            Assert.Null(imported.SelectSingleNode("Mode/TextMacros"));
            Assert.Null(imported.SelectSingleNode("Mode/EffectModeBreathings"));
            Assert.Equal("H10Macro", ((MacroKey)G.currentModeData.mousenormalkeys[5]).macroName);
            Assert.Contains("H10Macro", G.m_MacroManage.fileList.Cast<string>());

            // Imported again where the libraries' copies have changed, and H10Bre(1) is gone:
            // every key that used one moves to the single renamed copy, by name and by ID.
            app.Ui(() =>
            {
                File.Delete(effFile1);
                G.m_BreathingManage.GetFiles();
                TextDocument text = new TextDocument();
                text.FullFilePathName = textFile;
                text.InputText("changed");
                text.Save();
                EffDocument effDoc = new EffDocument();
                effDoc.FullFilePathName = effFile;
                EffectData eff = effDoc.LoadData();
                eff.duration = 3;
                effDoc.SetData(eff);
                effDoc.Save();
                MacroDocument macro = new MacroDocument();
                macro.FullFilePathName = macroFile;
                macro.CopyFormArrayList(new ArrayList { new MacroStep { map = 5, wDelay = 30 } });
                macro.Save();
            });
            app.Hid.BeginInvoke(new MethodInvoker(delegate
            {
                Click(Btn("m_BtnProfExt"));
                Pick(AppFixture.Field<DropDownMenu>(ext, "ddmMenuSelect"), "Import");
            }));
            ChooseFile(exported);

            AppFixture.WaitFor(() => G.currentModeData.Name == "Share(2)");
            MacroDocument macroCopy = new MacroDocument();
            macroCopy.FullFilePathName = G.m_MacroManage.FilePath + "H10Macro(1)" + G.m_MacroManage.FileExtension;
            TextDocument textCopy = new TextDocument();
            textCopy.FullFilePathName = G.m_TextManage.FilePath + "H10Text(1)" + G.m_TextManage.FileExtension;
            EffDocument effCopy = new EffDocument();
            effCopy.FullFilePathName = G.m_BreathingManage.FilePath + "H10Bre(1)" + G.m_BreathingManage.FileExtension;
            foreach (int i in new[] { 5, 7 })
            {
                Assert.Equal("H10Macro(1)", ((MacroKey)G.currentModeData.mousenormalkeys[i]).macroName);
                Assert.Equal(macroCopy.GetCreateID(), ((MacroKey)G.currentModeData.mousenormalkeys[i]).iID);
                Assert.Equal("H10Text(1)", ((TextKey)G.currentModeData.mousenormalkeys[i + 1]).textName);
                Assert.Equal(textCopy.GetCreateID(), ((TextKey)G.currentModeData.mousenormalkeys[i + 1]).iID);
            }
            for (int i = 1; i < 3; i++)
            {
                Assert.Equal("H10Bre(1)", G.currentModeData.lightData.mouselightingkeys[i].effectname);
                Assert.Equal(effCopy.GetCreateID(), G.currentModeData.lightData.mouselightingkeys[i].effectID);
            }
            Assert.Equal("7", Xml(effFile1).SelectSingleNode("EffectModeBreathing/BaseData/Duration").InnerText);
            Assert.Equal("H10Bre(1)(1)", G.currentModeData.lightData.mouselightingkeys[3].effectname);
        }

        [Fact]
        public void LinkedProfileIsCurrentWhileItsProgramRuns()
        {
            UseProfiles("Game", "Profile1");
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string prog = Path.Combine(dir, "h10game");
            File.Copy("/bin/sleep", prog);
            Process.Start("chmod", "+x " + prog).WaitForExit();

            SelProgramDlg dlg = app.ClickToDialog<SelProgramDlg>(Btn("m_BtnProfLink"));
            app.Ui(() =>
            {
                dlg.LinkProgram = prog;
                Click(AppFixture.Field<BitmapBtn>(dlg, "m_BtnSave"));
            });
            AppFixture.WaitFor(() => app.Ui(() => Btn("m_BtnProfLink").IsSelected));
            Assert.Equal("True", Xml(ProfileFile("Game")).SelectSingleNode("Mode/Profiles/LinkProgram").InnerText);
            Assert.Equal(prog, Xml(ProfileFile("Game")).SelectSingleNode("Mode/Profiles/LinkProgramPath").InnerText);

            app.Ui(() => SwitchTo("Profile1"));
            Process p = Process.Start(new ProcessStartInfo(prog, "60") { UseShellExecute = false });
            try
            {
                AppFixture.WaitFor(() => app.Ui(() => Btn("m_BtnProf").Text) == "Game");
                Assert.Equal("Game", G.currentModeData.Name);
                Assert.Equal("Game", new ProfileData().CurProfileName);
            }
            finally
            {
                p.Kill();
                p.WaitForExit();
            }
            AppFixture.WaitFor(() => app.Ui(() => Btn("m_BtnProf").Text) == "Profile1");

            // Unlinking takes no dialog.
            app.Ui(() =>
            {
                SwitchTo("Game");
                Click(Btn("m_BtnProfLink"));
            });
            Assert.Equal("False", Xml(ProfileFile("Game")).SelectSingleNode("Mode/Profiles/LinkProgram").InnerText);
            Assert.Empty(AppFixture.Field<IDictionary>(app.Hid, "m_linkList"));
        }
    }
}
