using System;
using System.IO;
using System.Xml;
using GARREVEX;
using GARREVEX.Tools;
using System.Collections;
using System.Diagnostics;
using System.Linq;

namespace App.Struct
{
    /// <summary>
    /// Keeps global profile state in profile.ini as XML. Every setter that changes a value rewrites
    /// the whole file at once.
    /// </summary>
    public class ProfileData
    {
        public int curprofile;

        protected string curProfileName = "";
        protected string fwProfileName = "";
        /// <summary>
        /// Both switch-name arrays hold exactly 5 entries. Load and Save map them to the elements
        /// FwProfileSwitchName0-4 and CurfwProfileSwitchName0-4.
        /// </summary>
        public string[] fwProfileSwitchName = new string[CommDefine.PROFILE_NUM];
        protected string curLang = "";
        public string strLanguage="";

        public bool restart;

        public string FullFilePathName;

        string profilePath;

        public bool enableProfileSwitch;

        public int AllowProfile;

        public string[] CurfwProfileSwitchName = new string[CommDefine.PROFILE_NUM];

        UsedModeManage usedModeManage = new UsedModeManage();

        UsedMouseProfileManage usedMouseProfileManage = new UsedMouseProfileManage();
        private XmlDocument rootXml = new XmlDocument();

        public string ProfilePath
        {
            get { return profilePath; }
        }
        public UsedMouseProfileManage UsedMouseProfileManage
        {
            get { return usedMouseProfileManage; }
        }
        public int CurProfile
        {
            get
            {
                return curprofile;
            }
            set
            {
                if (curprofile != value)
                {
                    curprofile = value;
                    Save();
                }
            }
        }
        public string CurLang
        {
            get
            {
                return curLang;
            }
            set
            {
                if (curLang != value)
                {
                    curLang = value;
                    Save();
                }
            }
        }

        public string CurProfileName
        {
            get
            {
                return curProfileName;
            }
            set
            {
                if (curProfileName != value)
                {
                    curProfileName = value;
                    // Assigning FilePath on this manager only stores the path, so the mouse
                    // profile data is not reloaded here.
                    usedMouseProfileManage.FilePath = CommDefine.ProfilePath;
                    Save();
                }
            }
        }

        public string FwProfileName
        {
            get
            {
                return fwProfileName;
            }
            set
            {
                if (fwProfileName != value)
                {
                    fwProfileName = value;
                    Save();
                }
            }
        }

        public string[] CURfwProfileSwitchName
        {
            get
            {
                // A copy is returned, so callers editing the array do not change the stored names.
                // Use SetCURFWUsedName to store changes.
                string[] fwPname = new string[CommDefine.PROFILE_NUM];
                fwPname[0] = CurfwProfileSwitchName[0];
                fwPname[1] = CurfwProfileSwitchName[1];
                fwPname[2] = CurfwProfileSwitchName[2];
                fwPname[3] = CurfwProfileSwitchName[3];
                fwPname[4] = CurfwProfileSwitchName[4];
                return fwPname;
            }
        }

        /// <summary>
        /// newName must have at least 5 entries, or this throws IndexOutOfRangeException. Only the
        /// first 5 are used.
        /// </summary>
        public void SetCURFWUsedName(string[] newName)
        {
            for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
            {
                CurfwProfileSwitchName[i] = newName[i];
            }
            Save();

        }

        public string[] FwProfileSwitchName
        {
            get
            {
                string[] fwPname = new string[CommDefine.PROFILE_NUM];
                fwPname[0] = fwProfileSwitchName[0];
                fwPname[1] = fwProfileSwitchName[1];
                fwPname[2] = fwProfileSwitchName[2];
                fwPname[3] = fwProfileSwitchName[3];
                fwPname[4] = fwProfileSwitchName[4];
                return fwPname;
            }
        }

        public void SetFWUsedName(string[] newName)
        {
            for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
            {
                fwProfileSwitchName[i] = newName[i];
            }
            Save();
              
        }

        public ProfileData()
        {
            profilePath = CommDefine.ProfilePath;

            // ProfilePath is joined without a separator, so it must end with a path separator.
            FullFilePathName = CommDefine.ProfilePath + "profile.ini";
            if (File.Exists(FullFilePathName))
            {
                rootXml.Load(FullFilePathName);
            }
            else
            {
                // The default file writes CurrentMode, but Load reads CurrentProfile. A fresh file
                // therefore yields curprofile from a missing element.
                rootXml.RemoveAll();
                XmlElement rootElement = rootXml.CreateElement("Profile");
                rootXml.AppendChild(rootElement);

                XmlDeclaration xmldecl;
                xmldecl = rootXml.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                rootXml.InsertBefore(xmldecl, rootElement);

                //1、CurrentProfileName
                XmlElement newElement = rootXml.CreateElement("CurrentProfileName");
                newElement.InnerText = "Profile1";
                rootElement.AppendChild(newElement);

                //2、CurrentMode
                newElement = rootXml.CreateElement("CurrentMode");
                newElement.InnerText = Convert.ToString(0);
                rootElement.AppendChild(newElement);

                //4、FwProfileName
                newElement = rootXml.CreateElement("FwProfileName");
                newElement.InnerText = "";
                rootElement.AppendChild(newElement);

                newElement = rootXml.CreateElement("AllowProfileSwitch");
                newElement.InnerText = Convert.ToString(2);
                rootElement.AppendChild(newElement);

                newElement = rootXml.CreateElement("Lang");
                newElement.InnerText = "English";
                rootElement.AppendChild(newElement);

                newElement = rootXml.CreateElement("Restart");
                newElement.InnerText = false.ToString();
                rootElement.AppendChild(newElement);

                // The default file is saved before Load runs, because Load always re-reads it from
                // disk.
                rootXml.Save(FullFilePathName);
            }
            Load();
        }

        public void Load()
        {
            rootXml.Load(FullFilePathName);

            XmlElement xe = (XmlElement)rootXml.SelectSingleNode("Profile");
            if (xe != null)
            {
                XmlNode profileElement = xe;
                curProfileName = profileElement.GetXmlChildNodeValueStr("CurrentProfileName");
                fwProfileName = profileElement.GetXmlChildNodeValueStr("FwProfileName");
                // Elements such as CurrentProfile and EnableProfileSwitch can be missing. Load
                // relies on the helper to return a default for them, and Save then creates them.
                curprofile = profileElement.GetXmlChildNodeValueInt("CurrentProfile");
                enableProfileSwitch = profileElement.GetXmlChildNodeValueBool("EnableProfileSwitch");
                AllowProfile = profileElement.GetXmlChildNodeValueInt("AllowProfileSwitch");
                curLang = profileElement.GetXmlChildNodeValueStr("Lang");
                restart = profileElement.GetXmlChildNodeValueBool("Restart");
                
                for (int i = 0; i < fwProfileSwitchName.Length; i++)
                {
                    string fwName = string.Format("FwProfileSwitchName{0}", i);
                    fwProfileSwitchName[i] = profileElement.GetXmlChildNodeValueStr(fwName);
                }

                for (int i = 0; i < CurfwProfileSwitchName.Length; i++)
                {
                    string fwName = string.Format("CurfwProfileSwitchName{0}", i);
                    CurfwProfileSwitchName[i] = profileElement.GetXmlChildNodeValueStr(fwName);
                }

                CommDefine.CreatePath(CommDefine.ProfilePath);
                usedMouseProfileManage.FilePath = CommDefine.ProfilePath;
            }
        }

        public void Save()
        {
            XmlElement xe = (XmlElement)rootXml.SelectSingleNode("Profile");
            if (xe != null)
            {
                XmlNode profileElement = xe;

                GARREVEX.PublicObj.SetDataNode(profileElement, "CurrentProfileName", curProfileName, rootXml);
                GARREVEX.PublicObj.SetDataNode(profileElement, "FwProfileName", fwProfileName, rootXml);
                GARREVEX.PublicObj.SetDataNode(profileElement, "CurrentProfile", curprofile.ToString(), rootXml);

                GARREVEX.PublicObj.SetDataNode(profileElement, "EnableProfileSwitch", enableProfileSwitch.ToString(), rootXml);
                GARREVEX.PublicObj.SetDataNode(profileElement, "AllowProfileSwitch", AllowProfile.ToString(), rootXml);

                GARREVEX.PublicObj.SetDataNode(profileElement, "Lang", curLang, rootXml);
                GARREVEX.PublicObj.SetDataNode(profileElement, "Restart", restart.ToString(), rootXml);
                for (int i = 0; i < fwProfileSwitchName.Length; i++)
                {
                    string fwName = string.Format("FwProfileSwitchName{0}", i);
                    GARREVEX.PublicObj.SetDataNode(profileElement, fwName, fwProfileSwitchName[i], rootXml);
                }

                for (int i = 0; i < CurfwProfileSwitchName.Length; i++)
                {
                    string fwName = string.Format("CurfwProfileSwitchName{0}", i);
                    GARREVEX.PublicObj.SetDataNode(profileElement, fwName, CurfwProfileSwitchName[i], rootXml);
                }
            }
            rootXml.Save(FullFilePathName);
        }

        public void ExportSave(string exportPath)
        {
            // The export is a copy of use.ini with each mode's children moved under Mode_0, Mode_1
            // and so on. The usedModeManage here is never given a FilePath, so its documents are
            // whatever it holds at that point.
            XmlDocument exportXml = (XmlDocument)usedModeManage.usedXml.CloneNode(true);
            XmlNode exElement= exportXml.SelectSingleNode("Profile");
            int modeCount=usedModeManage.modeData.Length;
            for (int i = 0; i < modeCount; i++)
            {
                XmlDocument rootNode = (XmlDocument)usedModeManage.modeData[i].rootXml.CloneNode(true);
              
                string modeNum = string.Format("Mode_{0}", i);
                XmlElement xe = rootNode.CreateElement(modeNum);
                // Moving ChildNodes[0] one by one empties the clone's root. The source document is
                // never changed.
                while (rootNode.DocumentElement.HasChildNodes)
                {
                    xe.AppendChild(rootNode.DocumentElement.ChildNodes[0]);
                }
                // xe belongs to the clone, so it must be imported into exportXml before appending.
                exportXml.DocumentElement.AppendChild(exportXml.ImportNode(xe, true));
            }
            exportXml.Save(exportPath);
        }

        /// <summary>
        /// Reverses ExportSave. The Mode_i elements are stripped out, and the rest becomes use.ini
        /// in ImportPath. Each mode's children then go into ImportPath/&lt;mode name&gt;.xml. A
        /// missing Mode_i makes RemoveChild throw.
        /// </summary>
        public void Import(string importFile, string ImportPath)
        {
            XmlDocument importXml = new XmlDocument();
            importXml.Load(importFile);
            int modeCount = usedModeManage.modeData.Length;
            ModeData[] modeData = new ModeData[modeCount];
            XmlNode[] modeNodes = new XmlNode[modeCount];
            for (int i = 0; i < modeCount; i++)
            {
                modeData[i] = new ModeData();
                string modeNum = string.Format("Mode_{0}", i);
                modeNodes[i] = importXml.DocumentElement.SelectSingleNode(modeNum);
                importXml.DocumentElement.RemoveChild(modeNodes[i]);
            }
            // use.ini must be written before the new manager reads it, since setting FilePath
            // loads that file.
            importXml.Save(ImportPath + "use.ini");
            UsedModeManage importusedModeManage = new UsedModeManage();
            importusedModeManage.FilePath = ImportPath;
            // The mode file names come from the imported use.ini, so mode i pairs with
            // Used_Mode_i.
            string[] useModeName = importusedModeManage.UsedModeName;
            for (int i = 0; i < modeCount; i++)
            {
                ModeData data = modeData[i];
                string modeName = useModeName[i];
                data.FullFilePathName = ImportPath + modeName + ".xml";
                XmlNode rootNode = data.rootXml.SelectSingleNode("Mode");
                // The node comes from another document, so it is imported before its children are
                // moved.
                XmlNode xe = data.rootXml.ImportNode(modeNodes[i], true);
                while (xe.HasChildNodes)
                {
                    rootNode.AppendChild(xe.ChildNodes[0]);
                }
                data.LoadMode();
                data.Save();
            }
        }
    }


    public class UsedMouseProfileManage
    {
        ArrayList fileList;
        public readonly ModeData MouseProfileData = new ModeData();

        public readonly XmlDocument usedXml = new XmlDocument();
        string filePath = "";
        public UsedMouseProfileManage()
        {
            MouseProfileData = new ModeData();
        }
        public ArrayList FileList
        {
            set
            {
                fileList = value;
            }
            get
            {
                return fileList;
            }

        }

        public string FilePath
        {
            set
            {
                if (filePath != value)
                {
                    filePath = value;
                }
            }
            get
            {
                return filePath;
            }

        }

        public string MouseProfileName
        {
            get
            {
                return MouseProfileData.Name;
            }
        }       
    }

    public class UsedModeManage
    {
        ArrayList fileList;
        bool bLinkProgram;
        /// <summary>
        /// Exactly 3 modes. UsedModeName, SetUsedModeName and GetUseMode all assume index 0-2.
        /// </summary>
        public readonly ModeData[] modeData = new ModeData[CommDefine.MODE_NUM];

        public readonly XmlDocument usedXml = new XmlDocument();
        string filePath = "";
        string LinkProgramPath = "";
        string curLang = "";
        public UsedModeManage()
        {
            int count = modeData.GetLength(0);
            for (int i = 0; i < count; i++)
            {
                modeData[i] = new ModeData();
            }
        }
        public ArrayList FileList
        {
            set
            {
                fileList = value;
            }
            get
            {
                return fileList;
            }

        }
        public string FilePath
        {
            set
            {
                // Setting a different path reloads use.ini, or creates it there, right away.
                // Setting the same path does nothing.
                if(filePath!=value)
                {
                    filePath = value;
                    GetUseMode();
                }
            }
            get
            {
                return filePath;
            }

        }

        public string[] UsedModeName
        {
            get
            {
                string[] names = new string[CommDefine.MODE_NUM];
                names[0] = modeData[0].Name;
                names[1] = modeData[1].Name;
                names[2] = modeData[2].Name;
                return names;
            }
           
        }

        public void SetUsedModeName(string[] newName)
        {
            // Trace.Assert reports the failure but does not stop the method. A shorter array then
            // throws on indexing.
            Trace.Assert((newName.Length >= CommDefine.MODE_NUM), "The length of Name need 3");
            int count = modeData.Length;
            for (int i = 0; i < count; i++)
                modeData[i].FullFilePathName = FilePath + newName[i] + ".xml";

            string fileName = FilePath + "use.ini";

            XmlNode root = usedXml.SelectSingleNode("Profile");

            for (int i = 0; i < CommDefine.MODE_NUM; i++)
            {
                string str = string.Format("Used_Mode_{0}", i);
                // Only Used_Mode_i elements that already exist are updated. Missing ones are not
                // created, though the file paths still change.
                XmlNode modeNode = root.SelectSingleNode(str);
                if (modeNode != null)
                {
                    modeNode.InnerText = newName[i];
                }
            }

            usedXml.Save(fileName);
        }

        public void SetLinkProgram(bool bLink,string linkPath)
        {
            string path = FilePath + "use.ini";
            XmlNode profileElement = usedXml.SelectSingleNode("Profile");
            bLinkProgram =bLink;
            LinkProgramPath = linkPath;
            PublicObj.SetDataNode(profileElement, "LinkProgram", bLink.ToString(), usedXml);
            PublicObj.SetDataNode(profileElement, "LinkProgramPath", linkPath, usedXml);
            usedXml.Save(path);
        }

        public void GetLinkProgram(out bool bLink,out string linkPath)
        {
            bLink = bLinkProgram;
            linkPath = LinkProgramPath;
        }
     

        /// <summary>
        /// Reads use.ini, creating it with 3 empty Used_Mode elements if absent. It then resolves
        /// each mode's file path.
        /// </summary>
        public void GetUseMode()
        {
            bool isSave=false;
            string path = FilePath+"use.ini";
            if (File.Exists(path))
            {
                usedXml.Load(path);
            }
            else
            {
                usedXml.RemoveAll();
                XmlElement rootElement = usedXml.CreateElement("Profile");
                usedXml.AppendChild(rootElement);

                XmlDeclaration xmldecl;
                xmldecl = usedXml.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                usedXml.InsertBefore(xmldecl, rootElement);

                for (int i = 0; i < CommDefine.MODE_NUM; i++)
                {
                    string str = string.Format("Used_Mode_{0}", i);
                    XmlElement newElement = usedXml.CreateElement(str);
                    rootElement.AppendChild(newElement);
                }
                usedXml.Save(path);
            }

            XmlNode xe = usedXml.SelectSingleNode("Profile");
            string[] usedNames = new string[CommDefine.MODE_NUM];
            for (int i = 0; i < CommDefine.MODE_NUM; i++)
            {
                string str=string.Format("Used_Mode_{0}",i);
                XmlNode node = xe.SelectSingleNode(str);
                if (node != null)
                {                   
                    usedNames[i] = xe.SelectSingleNode(str).InnerText;
                }
                else
                {
                    usedNames[i] = "";
                }
            }

            for (int i = 0; i < CommDefine.MODE_NUM; i++)
            {
                string str=string.Format("Used_Mode_{0}",i);
                if (fileList != null)
                {
                    // A slot with an empty or unlisted name takes the first listed file not
                    // already used by a slot. Example: with names {"A","","Z"} and files {A,B,C},
                    // slot 1 becomes B and slot 2 becomes C.
                    if (usedNames[i] == ""||!fileList.Contains(usedNames[i]))
                    {
                        for (int index = 0; index < fileList.Count; index++)
                        {
                            string fileName = (string)fileList[index];
                            if (!usedNames.Contains(fileName))
                            {
                                usedNames[i] = fileName;
                               // This assumes the Used_Mode_i element exists. A use.ini without it
                               // throws here.
                               xe.SelectSingleNode(str).InnerText=fileName;
                               modeData[i].FullFilePathName = FilePath + fileName + ".xml";
                                  isSave=true;
                                break;
                            }
                        }
                    }
                    else
                     {
                         modeData[i].FullFilePathName = FilePath + usedNames[i] + ".xml";
                     }
                }
                else
                {
                    modeData[i].FullFilePathName = FilePath + usedNames[i] + ".xml";
                }
            }
            bLinkProgram = xe.GetXmlChildNodeValueBool("LinkProgram");
            LinkProgramPath = xe.GetXmlChildNodeValueStr("LinkProgramPath");
            curLang = xe.GetXmlChildNodeValueStr("Lang");

            // The file is written only when a slot was reassigned.
            if (isSave)
            {
                usedXml.Save(path);
            }
        }
    }

}
