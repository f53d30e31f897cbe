using System;
using System.IO;
using System.Xml;
using App.Struct;

namespace App
{
    /// <summary>
    /// The settings root: profile.ini, the profile files, the macro, text and effect libraries,
    /// and the skin documents of the chosen language. It is built in Main_Control's type
    /// initializer, so it must not reach Main_Control.g_Setting itself.
    /// </summary>
    public class ZalleRa
    {
        public string CurrentFolder;
        public string CurrentLangFolder;
        public XmlDocument xmlSkinSet = new XmlDocument();
        public XmlDocument xmlBtnSet = new XmlDocument();
        public XmlDocument xmlString = new XmlDocument();
        public XmlDocument xmlKeyboardBtn = new XmlDocument();
        public ProfileData profileData;
        public ProfileManage m_profileManage;
        public ModeData currentModeData;
        public FileManage m_MacroManage;
        public FileManage m_TextManage;
        public FileManage m_CycleManage;
        public FileManage m_BreathingManage;

        public event EventHandler DataEvent;

        public ZalleRa()
        {
            CurrentFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            profileData = new ProfileData();
            CurrentLangFolder = CurrentFolder + profileData.CurLang + Path.DirectorySeparatorChar;
            m_profileManage = new ProfileManage(profileData);
            currentModeData = profileData.UsedMouseProfileManage.MouseProfileData;
            currentModeData.FullFilePathName = profileData.ProfilePath
                + (profileData.FwProfileName != "" ? profileData.FwProfileName : profileData.CurProfileName) + ".xml";

            m_MacroManage = NewLibrary(CommDefine.MACRO_DEF_NAME, CommDefine.MACRO_EXT_NAME, CommDefine.MacroPath);
            m_TextManage = NewLibrary(CommDefine.MACRO_TEXT_DEF_NAME, CommDefine.MACRO_TEXT_EXT_NAME, CommDefine.MacroTextPath);
            m_CycleManage = NewLibrary(CommDefine.EFF_CYCLE_DEF_NAME, CommDefine.EFF_CYCLE_EXT_NAME, CommDefine.EffCyclePath);
            m_BreathingManage = NewLibrary(CommDefine.EFF_BREATHING_DEF_NAME, CommDefine.EFF_BREATHING_EXT_NAME, CommDefine.EffBreathingPath);

            xmlSkinSet.Load(CurrentLangFolder + "SkinSet.xml");
            xmlBtnSet.Load(CurrentLangFolder + "BtnSet.xml");
            xmlString.Load(CurrentLangFolder + "String.xml");
            xmlKeyboardBtn.Load(CurrentLangFolder + "KeyboardBtn.xml");
        }

        // Name and extension come before the folder: each setter rescans the folder.
        private static FileManage NewLibrary(string defaultName, string extension, string path)
        {
            FileManage fileManage = new FileManage();
            fileManage.DefaultName = defaultName;
            fileManage.FileExtension = extension;
            fileManage.FilePath = path;
            return fileManage;
        }

        public void RefreshData(SettingEvent e)
        {
            EventHandler handler = DataEvent;
            if (handler != null)
                handler(this, e);
        }
    }
}
