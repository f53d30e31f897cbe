using System.IO;
using System.Xml;
using App.Popup;
using App.Struct;
using Xunit;

namespace App.Tests
{
    public class DialogTests
    {
        [Fact]
        public void SettingDlgSaveWritesLanguageAndRestartFlag()
        {
            ProfileData data = new ProfileData();
            // Saved to a scratch copy, so the real profile.ini keeps its language.
            data.FullFilePathName = Path.GetTempFileName();
            SettingDlg.SaveLanguage(data, "Deutsch");

            XmlDocument ini = new XmlDocument();
            ini.Load(data.FullFilePathName);
            File.Delete(data.FullFilePathName);
            Assert.Equal("Deutsch", ini.SelectSingleNode("Profile/Lang").InnerText);
            Assert.Equal("True", ini.SelectSingleNode("Profile/Restart").InnerText);
        }
    }
}
