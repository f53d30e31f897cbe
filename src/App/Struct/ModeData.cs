/*
 * Keeps one mouse profile both as typed fields and as an XML document in rootXml, and moves data
 * between the two. LoadMode reads the file into rootXml, resets all fields through Verify(true),
 * copies each section found into the fields, then pulls stray values back into range with
 * Verify(false). Save goes the other way: it refreshes each section of rootXml from the fields and
 * writes the tree to FullFilePathName. Setting FullFilePathName triggers a load, while
 * SaveFwFullFilePathName only changes where the next Save writes. VerifyBtns and VerifyEffect
 * repair macro, text and effect references whose files were renamed or removed, and save when
 * anything changed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using GARREVEX;
using System.Xml;

namespace App.Struct
{
    /// <summary>
    /// The data objects and rootXml are created once and never reassigned, since they are readonly.
    /// Init, LoadMode and Verify change their contents in place, so references that other code
    /// holds to them stay valid.
    /// </summary>
    public class ModeData
    {
        /// <summary>
        /// Derived from the path on each read, e.g. Profiles\Game.xml gives Game. LoadMode treats
        /// an empty result as having no file to read.
        /// </summary>
        public string Name
        {
            get
            {
                return Path.GetFileNameWithoutExtension(FullFilePathName);
            }
        }

        private string fullFilePathName = "";
        /// <summary>
        /// Assigning a different path reloads the profile at once through LoadMode. Assigning the
        /// same string again does nothing, and the comparison is case-sensitive, so a change of
        /// letter case alone also triggers a reload.
        /// </summary>
        public string FullFilePathName
        {
            get
            {
                return fullFilePathName;
            }
            set
            {
                if (fullFilePathName != value)
                {
                    fullFilePathName = value;
                    LoadMode();
                }
            }
        }

        /// <summary>
        /// Shares the backing field with FullFilePathName but never calls LoadMode. The fields and
        /// rootXml stay as they are; only the name and the target of the next Save change.
        /// </summary>
        public string SaveFwFullFilePathName
        {
            get
            {
                return fullFilePathName;
            }
            set
            {
                if (fullFilePathName != value)
                {
                    fullFilePathName = value;
                }
            }
        }

        /// <summary>
        /// Each slot holds a BtnKey subclass that matches its function. Verify(true) fills slots 0
        /// to 9, LoadBtnInfo replaces them from the file, and VerifyMacro may swap one for a
        /// DefaultKey.
        /// </summary>
        public readonly BtnKey[] mousenormalkeys = new BtnKey[CommDefine.MOUSE_NORMAL_NUM];
        public readonly SettingsData settingsData = new SettingsData();   //setting按鍵資訊
        public readonly LightingData lightData = new LightingData();
        public readonly CustomizeData custData = new CustomizeData();
        public readonly ProfilePanelData profilepanelData = new ProfilePanelData();

        /// <summary>
        /// In-memory copy of the profile file with a single Mode root. Save updates the tree rather
        /// than rebuilding it, so any sections this class does not handle survive a load followed
        /// by a save.
        /// </summary>
        public readonly XmlDocument rootXml = new XmlDocument();

        /// <summary>
        /// Only Verify(true) touches this instance, where it sets the BtnReg flag for every
        /// lighting slot.
        /// </summary>
        App.Feline feline = new App.Feline();

        /// <summary>
        /// Assigns the backing field instead of the property, so no load happens. Init builds
        /// default data, and Save then writes it to basePath, overwriting any file already there.
        /// </summary>
        public ModeData(int NewID, string basePath)
        {
            this.fullFilePathName = basePath;

            Init();
            Save();
        }

        /// <summary>
        /// Builds defaults in memory only. With the path still empty, Save writes nothing until a
        /// path is set.
        /// </summary>
        public ModeData()
        {
            Init();
        }

        /// <summary>
        /// Appends a new Mode element, and an XML document can hold only one root, so rootXml must
        /// be empty when this runs; LoadMode clears it before calling.
        /// </summary>
        void Init()
        {
            //根節點<Mode></Mode>
            XmlElement root = rootXml.CreateElement("Mode");
            rootXml.AppendChild(root);

            //<?xml version="1.0" encoding="UTF-8"?>
            XmlDeclaration xmldpV = rootXml.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            // The declaration goes in front of the root so that it is the first node in the
            // document, as XML requires.
            rootXml.InsertBefore(xmldpV, root);

            Verify(true);
        }


        /// <summary>
        /// Each section is looked up and created only when absent, so repeated saves update one
        /// tree instead of adding copies. If rootXml has no Mode root, the field data is skipped,
        /// but the file is still written.
        /// </summary>
        public void Save()
        {
            XmlElement root = (XmlElement)rootXml.SelectSingleNode("Mode");
            if (null != root)
            {
                // Profiles, Settings and Lighting are reused when present and their values set
                // through SetDataNode; they are not cleared first.
                XmlNode NodeProfiles = root.SelectSingleNode("Profiles");
                if (null == NodeProfiles)
                {
                    NodeProfiles = rootXml.CreateElement("Profiles");
                    root.AppendChild(NodeProfiles);
                }
                PublicObj.SetDataNode(NodeProfiles, "LinkProgram", this.profilepanelData.bLinkProgram.ToString(), rootXml);
                PublicObj.SetDataNode(NodeProfiles, "LinkProgramPath", this.profilepanelData.LinkProgramPath, rootXml);

                //settings NODE
                XmlNode NodeSetting = root.SelectSingleNode("Settings");
                if (null == NodeSetting)
                {
                    NodeSetting = rootXml.CreateElement("Settings");
                    root.AppendChild(NodeSetting);
                }
                // Enums are cast to numbers before ToString, so the file holds an integer rather
                // than a member name, matching the integer reads in LoadMode. PollingRate goes
                // through a byte cast first.
                PublicObj.SetDataNode(NodeSetting, "PollingRate", ((byte)settingsData.pollingRate).ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "AllowDPIStage", ((int)settingsData.AllowDPIStage).ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "CurDPIStage", ((int)settingsData.CurrentDPIStage).ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "enableXY", this.settingsData.enableXY.ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "enablePointerPrecision", this.settingsData.enablePointerPrecision.ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "enablePerpage", this.settingsData.enablePerpage.ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "enablelifton", this.settingsData.enablelifton.ToString(), rootXml);

                PublicObj.SetDataNode(NodeSetting, "doubleClick", this.settingsData.doubleClick.ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "scrollSpeed", this.settingsData.scrollSpeed.ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "liftOff", this.settingsData.liftOff.ToString(), rootXml);
                PublicObj.SetDataNode(NodeSetting, "pointerPrecision", this.settingsData.pointerPrecision.ToString(), rootXml);

                // Writes DPIX_i and DPIY_i for stages 0 to DPI_STAGE - 1, e.g. DPIX_0, DPIY_0,
                // DPIX_1. LoadMode reads the same names with the same bound.
                for (int i = 0; i < CommDefine.DPI_STAGE; ++i)
                {
                    PublicObj.SetDataNode(NodeSetting, "DPIX_" + i, settingsData.MouseDPIs[i].DPI_X.ToString(), rootXml);
                    PublicObj.SetDataNode(NodeSetting, "DPIY_" + i, settingsData.MouseDPIs[i].DPI_Y.ToString(), rootXml);
                }

                //Lighting NODE
                XmlNode NodeLighting = root.SelectSingleNode("Lighting");
                if (null == NodeLighting)
                {
                    NodeLighting = rootXml.CreateElement("Lighting");
                    root.AppendChild(NodeLighting);
                }
                PublicObj.SetDataNode(NodeLighting, "LightKind", ((int)lightData.lightKind).ToString(), rootXml);
                PublicObj.SetDataNode(NodeLighting, "LightBrightness", this.lightData.brightness.ToString(), rootXml);
                PublicObj.SetDataNode(NodeLighting, "LightDisable", this.lightData.enableDisLight.ToString(), rootXml);
                PublicObj.SetDataNode(NodeLighting, "LightSyncWithSystem", this.lightData.enableSyncWithSystem.ToString(), rootXml);
                PublicObj.SetDataNode(NodeLighting, "SelColor", ((int)this.lightData.m_iSelColor).ToString(), rootXml);

                // Light buttons are rewritten from scratch each time. An existing section is
                // emptied first; otherwise SaveLightingBtnInfo would append a second set of
                // LightButton_i elements.
                XmlNode lightbtnNodes = root.SelectSingleNode("LightButtons");
                if (null == lightbtnNodes)
                {
                    lightbtnNodes = rootXml.CreateElement("LightButtons");
                    root.AppendChild(lightbtnNodes);

                    // When the section is new, the in-memory lighting keys are replaced by
                    // LightingDefaultKey before writing. The first save into a tree without
                    // LightButtons therefore stores defaults, not the current key data.
                    for (int i = 0; i < this.lightData.mouselightingkeys.Length; i++)
                    {
                        this.lightData.mouselightingkeys[i] = new LightingDefaultKey();
                    }
                }
                else
                {
                    lightbtnNodes.RemoveAll();
                }
                SaveLightingBtnInfo(lightData.mouselightingkeys ,this.lightData.btnColorCheck ,this.lightData.btnEffectCheck, "LightButton_", lightbtnNodes, rootXml);

                XmlNode btnNodes = root.SelectSingleNode("Buttons");
                if (null == btnNodes)
                {
                    btnNodes = rootXml.CreateElement("Buttons");
                    root.AppendChild(btnNodes);
                }
                else
                {
                    // RemoveAll also drops enableLeftHandMode, which is why it is written again
                    // straight after.
                    btnNodes.RemoveAll();
                }
                PublicObj.SetDataNode(btnNodes, "enableLeftHandMode", this.custData.enableLeftHandMode.ToString(), rootXml);
                // Writes one Button_i element for every slot of mousenormalkeys; custData.btncheck
                // must be at least as long.
                SaveBtnInfo(this.mousenormalkeys, this.custData.btncheck, "Button_", btnNodes, rootXml);        //normalkey 10
            }

            // The file is written only for a usable path. Null or empty paths are skipped, and so
            // is a path whose name part is empty: Profiles\.xml gives an empty filename. The null
            // test comes before filename.Length, so a null name is never read.
            string filename = Path.GetFileNameWithoutExtension(FullFilePathName);
            if ((FullFilePathName != null) && (FullFilePathName != "") && (filename.Length > 0))
            {
                rootXml.Save(FullFilePathName);
            }
        }

        /// <summary>
        /// Removes the child named by the argument plus s, e.g. Button removes Buttons. The next
        /// Save recreates that section from the fields; for LightButtons this first resets the
        /// lighting keys to defaults.
        /// </summary>
        public void RemoveContentInMode(string strContent)
        {
            XmlNode root = rootXml.SelectSingleNode("Mode");
            if (root != null)
            {
                XmlNode node = root.SelectSingleNode(strContent + "s");
                if (null != node)
                {
                    root.RemoveChild(node);
                }
            }
        }

        /// <summary>
        /// Writes one LightButton_i element per key. btnColorCheck and btnEffectCheck must be at
        /// least as long as the key array.
        /// </summary>
        public void SaveLightingBtnInfo(LightingBtnKey[] lightingbtnKey,bool [] btnColorCheck ,bool[] btnEffectCheck, string caption, XmlNode node, XmlDocument doc)
        {
            int len = lightingbtnKey.Length;
            for (int i = 0; i < len; ++i)
            {
                // Element names carry the index: caption LightButton_ with i = 2 gives
                // LightButton_2, which LoadLightingBtnInfo looks up by the same name.
                string nodeName = string.Format("{0}{1}", caption, i);

                XmlElement btnNode = doc.CreateElement(nodeName);
                node.AppendChild(btnNode);

                // Values are stored as attributes on each element. lightBtn, Color, EffectName,
                // EffectKind and EffectID are read back as attributes by LoadLightingBtnInfo.
                btnNode.SetAttribute("lightBtn", lightingbtnKey[i].lightBtn.ToString());
                btnNode.SetAttribute("Color", lightingbtnKey[i].lightBtnColor.ToString());
                btnNode.SetAttribute("btnColorCheck", btnColorCheck[i].ToString());
                btnNode.SetAttribute("EffectCheck", btnEffectCheck[i].ToString());

                btnNode.SetAttribute("EffectName", lightingbtnKey[i].effectname);
                btnNode.SetAttribute("EffectKind", lightingbtnKey[i].effectKind);
                btnNode.SetAttribute("EffectID", lightingbtnKey[i].effectID.ToString());
            }
        }

        /// <summary>
        /// Writes one Button_i element per slot. The runtime class name, function code and assign
        /// flag go in as attributes, plus child data nodes that depend on the key class. btnCheck
        /// must be at least as long as btnKey, and no slot may be null.
        /// </summary>
        public void SaveBtnInfo(BtnKey[] btnKey ,bool[] btnCheck ,string caption, XmlNode node, XmlDocument doc)
        {
            int len = btnKey.Length;
            for (int i = 0; i < len; ++i)
            {
                string nodeName = string.Format("{0}{1}", caption, i);

                XmlElement btnNode = doc.CreateElement(nodeName);
                node.AppendChild(btnNode);

                // Type records only the class name. LoadBtnInfo does not read it and rebuilds the
                // class from Function instead.
                Type type = btnKey[i].GetType();

                btnNode.SetAttribute("Type", type.Name);
                btnNode.SetAttribute("Function", btnKey[i].func.ToString());
                btnNode.SetAttribute("KeyassignCheck", btnCheck[i].ToString());

                // A DefaultKey carries nothing beyond its function, and MouseKey, MultimediaKey,
                // ShortcutKey and DisableKey add no nodes either. The branches are tested in
                // order, so a key matching several types is written by the first one.
                if (!(btnKey[i] is DefaultKey))
                {
                    if (btnKey[i] is KeyboardKey)
                    {
                        KeyboardKey key = (KeyboardKey)btnKey[i];
                        // The key code is saved as a byte, so its value must lie between 0 and
                        // 255. Convert.ToByte throws OverflowException for larger values, such as
                        // Keys values with modifier flags set. LoadBtnInfo reads it back as a
                        // byte.
                        PublicObj.SetDataNode(btnNode, "MAP", System.Convert.ToByte(key.map).ToString(), rootXml);
                    }
                    else if (btnKey[i] is MouseKey)
                    {
                    }
                    else if (btnKey[i] is MultimediaKey)
                    {
                    }
                    else if (btnKey[i] is MacroKey)
                    {
                        MacroKey key = (MacroKey)btnKey[i];
                        PublicObj.SetDataNode(btnNode, "MacroName", key.macroName, rootXml);
                        // The ID is stored beside the name so that VerifyMacro can find the macro
                        // again after its file is renamed.
                        PublicObj.SetDataNode(btnNode, "ID", key.iID.ToString(), rootXml);
                        PublicObj.SetDataNode(btnNode, "PlaybackType", System.Convert.ToString((int)key.playType), rootXml);
                        PublicObj.SetDataNode(btnNode, "RepeatTimes", System.Convert.ToString(key.repeatTimes), rootXml);
                    }
                    else if (btnKey[i] is TextKey)
                    {
                        TextKey key = (TextKey)btnKey[i];
                        PublicObj.SetDataNode(btnNode, "TextName", key.textName, rootXml);
                        PublicObj.SetDataNode(btnNode, "ID", key.iID.ToString(), rootXml);
                    }
                    else if (btnKey[i] is ShortcutKey)
                    {
                    }
                    else if (btnKey[i] is LaunchKey)
                    {
                        LaunchKey key = (LaunchKey)btnKey[i];
                        PublicObj.SetDataNode(btnNode, "LaunchPath", key.launchPath, rootXml);
                        PublicObj.SetDataNode(btnNode, "WebPath", key.webPath, rootXml);
                    }
                    else if (btnKey[i] is DisableKey)
                    {
                    }
                    else if (btnKey[i] is DpiKey)
                    {
                        DpiKey key = (DpiKey)btnKey[i];
                        PublicObj.SetDataNode(btnNode, "Stage", key.Stage.ToString(), rootXml);
                    }
                    else if (btnKey[i] is SniperKey)
                    {
                        SniperKey key = (SniperKey)btnKey[i];
                        PublicObj.SetDataNode(btnNode, "SliderValue", key.SliderValue.ToString(), rootXml);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here. If the file exists it replaces rootXml. Verify(true) then resets
        /// every field to its default, so a section missing from the file leaves its defaults in
        /// place. Verify(false) at the end brings out-of-range values back into range. If the file
        /// does not exist, rootXml starts again empty, as a new profile.
        /// </summary>
        public void LoadMode()
        {
            // An empty name means there is no file to use. rootXml keeps whatever it already
            // holds, and the fields are still reset and reread from it below.
            if (Name.Length > 0)
            {
                if (File.Exists(fullFilePathName))
                {
                    rootXml.Load(fullFilePathName);
                }
                else
                {
                    // The tree is emptied first because Init appends a fresh root and declaration.
                    rootXml.RemoveAll();
                    Init();
                }
            }

            Verify(true);
            XmlElement Root = (XmlElement)rootXml.SelectSingleNode("Mode");
            if (null != Root)
            {
                //Profiles NODE
                XmlNode NodeProfiles = Root.SelectSingleNode("Profiles");
                if (null != NodeProfiles)
                {
                    this.profilepanelData.bLinkProgram = PublicObj.GetXmlChildNodeValueBool(NodeProfiles, "LinkProgram");
                    this.profilepanelData.LinkProgramPath = PublicObj.GetXmlChildNodeValueStr(NodeProfiles, "LinkProgramPath"); 
                }

                //Settings NODE
                XmlNode NodeSetting = Root.SelectSingleNode("Settings");
                if (null != NodeSetting)
                {
                    // The int is cast straight to the enum without checks. Verify(false) at the
                    // end resets an undefined polling rate to 1000 Hz.
                    settingsData.pollingRate =  (SettingsData.POLLING_RATE)PublicObj.GetXmlChildNodeValueInt(NodeSetting, "PollingRate");
                    settingsData.AllowDPIStage = (MouseDPIStageTypes)PublicObj.GetXmlChildNodeValueInt(NodeSetting, "AllowDPIStage");
                    settingsData.CurrentDPIStage = (MouseDPIStageTypes)PublicObj.GetXmlChildNodeValueInt(NodeSetting, "CurDPIStage");
                    this.settingsData.enableXY = PublicObj.GetXmlChildNodeValueBool(NodeSetting, "enableXY");
                    settingsData.enablePointerPrecision = PublicObj.GetXmlChildNodeValueBool(NodeSetting, "enablePointerPrecision");
                    settingsData.enablePerpage = PublicObj.GetXmlChildNodeValueBool(NodeSetting, "enablePerpage");
                    settingsData.enablelifton = PublicObj.GetXmlChildNodeValueBool(NodeSetting, "enablelifton");

                    // These narrowing casts keep only the low byte. In the default unchecked
                    // context, a stored 300 becomes 44 instead of failing.
                    this.settingsData.doubleClick = (byte)PublicObj.GetXmlChildNodeValueInt(NodeSetting, "doubleClick");
                    settingsData.scrollSpeed = (byte)PublicObj.GetXmlChildNodeValueInt(NodeSetting, "scrollSpeed");
                    this.settingsData.liftOff = (byte)PublicObj.GetXmlChildNodeValueInt(NodeSetting, "liftOff");
                    this.settingsData.pointerPrecision = (byte)PublicObj.GetXmlChildNodeValueInt(NodeSetting, "pointerPrecision");

                    //解析DPI
                    for (int i = 0; i < CommDefine.DPI_STAGE; ++i)
                    {
                        this.settingsData.MouseDPIs[i].DPI_X = PublicObj.GetXmlChildNodeValueInt(NodeSetting, "DPIX_" + i);
                        this.settingsData.MouseDPIs[i].DPI_Y = PublicObj.GetXmlChildNodeValueInt(NodeSetting, "DPIY_" + i);
                    }
                }

                //Lighting NODE
                XmlNode NodeLighting = Root.SelectSingleNode("Lighting");
                if (null != NodeLighting)
                {
                    this.lightData.lightKind = (LightingData.LightKind)PublicObj.GetXmlChildNodeValueInt(NodeLighting, "LightKind");
                    this.lightData.brightness = PublicObj.GetXmlChildNodeValueInt(NodeLighting, "LightBrightness");
                    this.lightData.enableDisLight = PublicObj.GetXmlChildNodeValueBool(NodeLighting, "LightDisable");
                    this.lightData.enableSyncWithSystem = PublicObj.GetXmlChildNodeValueBool(NodeLighting, "LightSyncWithSystem");
                    this.lightData.m_iSelColor = (byte)PublicObj.GetXmlChildNodeValueInt(NodeLighting, "SelColor");
                }

                XmlNode lightbtnNodes = Root.SelectSingleNode("LightButtons");
                // Every lighting key is replaced with a plain LightingBtnKey before reading. The
                // LightingDefaultKey objects set by Verify(true) are gone even when the file has
                // no LightButtons section.
                for (int i = 0; i < this.lightData.mouselightingkeys.Length; i++)
                {
                    this.lightData.mouselightingkeys[i] = new LightingBtnKey();
                }
                if (null != lightbtnNodes)
                {
                    //light file format
                    LoadLightingBtnInfo(this.lightData.mouselightingkeys, this.lightData.btnColorCheck, this.lightData.btnEffectCheck, "LightButton_", lightbtnNodes);
                }

                XmlNode btnNodes = Root.SelectSingleNode("Buttons");
                if (null!=btnNodes)
                {
                    // enableLeftHandMode sits beside the Button_i elements inside Buttons, where
                    // Save writes it.
                    this.custData.enableLeftHandMode = PublicObj.GetXmlChildNodeValueBool(btnNodes, "enableLeftHandMode");
                    LoadBtnInfo(this.mousenormalkeys, this.custData.btncheck, "Button_", btnNodes);	//normalkey 10
                }

                // Runs only when a Mode root exists. With bInit false, it checks only polling
                // rate, light kind and brightness and keeps every other loaded value.
                Verify(false);
            }
        }

        /// <summary>
        /// Reads LightButton_0 onward into the keys, the two check arrays and lightData.btnColor.
        /// All of these must be at least as long as lightingbtnKey, and the keys must be non-null;
        /// LoadMode creates them just before calling.
        /// </summary>
        public void LoadLightingBtnInfo(LightingBtnKey[] lightingbtnKey, bool[] btnColorCheck ,bool[] btnEffectCheck ,string caption, XmlNode btnNodes)
        {
            int len = lightingbtnKey.Length;
            for (int i = 0; i < len; ++i)
            {
                string nodeName = string.Format("{0}{1}", caption, i);

                // Each LightButton_i up to the array length must exist. A missing element leaves
                // btnNode null, and at the latest GetAttribute below then throws
                // NullReferenceException.
                XmlElement btnNode = (XmlElement)btnNodes.SelectSingleNode(nodeName);

                lightingbtnKey[i].lightBtn = (byte)PublicObj.GetXmlChildNodeAttributeInt(btnNode, "lightBtn");
                // Color is read twice: the full int goes into lightData.btnColor and a
                // byte-truncated copy into the key.
                this.lightData.btnColor[i]= PublicObj.GetXmlChildNodeAttributeInt(btnNode, "Color");
                lightingbtnKey[i].lightBtnColor = (byte)PublicObj.GetXmlChildNodeAttributeInt(btnNode, "Color");

                btnColorCheck[i] = PublicObj.GetXmlChildNodeValueBool(btnNode, "btnColorCheck");
                btnEffectCheck[i] = PublicObj.GetXmlChildNodeValueBool(btnNode, "EffectCheck");

                lightingbtnKey[i].effectname = btnNode.GetAttribute("EffectName");
                lightingbtnKey[i].effectKind = btnNode.GetAttribute("EffectKind");
                lightingbtnKey[i].effectID = PublicObj.GetXmlChildNodeAttributeInt(btnNode, "EffectID");
            }
        }

        /// <summary>
        /// Rebuilds each slot from its Button_i element. The stored Function code picks the BtnKey
        /// subclass through GetDeriveObj, and that class's child nodes then fill its fields.
        /// </summary>
        public void LoadBtnInfo(BtnKey[] btnKeys ,bool[] btnCheck ,string caption, XmlNode btnNodes)
        {
            int len = btnKeys.Length;
            for (int i = 0; i < len; ++i)
            {
                string nodeName = string.Format("{0}{1}", caption, i);

                XmlElement btnNode = (XmlElement)btnNodes.SelectSingleNode(nodeName);

                int Function = PublicObj.GetXmlChildNodeAttributeInt(btnNode, "Function");
                // The assign flag is set even when no key class is found for the function.
                btnCheck[i] = PublicObj.GetXmlChildNodeValueBool(btnNode, "KeyassignCheck");

                BtnKey key = BtnKey.GetDeriveObj((byte)Function);
                // When GetDeriveObj returns null, the slot keeps its earlier key, which after
                // LoadMode's Verify(true) is the default for that position.
                if (key != null)
                {
                    btnKeys[i] = key;
                    if (!(btnKeys[i] is DefaultKey))
                    {
                        if (btnKeys[i] is KeyboardKey)
                        {
                            KeyboardKey keyboardKey = (KeyboardKey)btnKeys[i];
                            // Read as a byte to match SaveBtnInfo, then cast back to Keys.
                            byte keyboardfunc = (byte)PublicObj.GetXmlChildNodeValueInt(btnNode, "MAP");
                            keyboardKey.map = (Keys)keyboardfunc;
                        }
                        else if (btnKeys[i] is MouseKey)
                        {
                        }
                        else if (btnKeys[i] is MultimediaKey)
                        {
                        }
                        else if (btnKeys[i] is MacroKey)
                        {
                            MacroKey macroKey = (MacroKey)btnKeys[i];
                            macroKey.macroName = PublicObj.GetXmlChildNodeValueStr(btnNode, "MacroName");
                            macroKey.iID = PublicObj.GetXmlChildNodeValueInt(btnNode, "ID");
                            macroKey.playType = (MacroKey.PlaybackType)PublicObj.GetXmlChildNodeValueInt(btnNode, "PlaybackType");
                            macroKey.repeatTimes = PublicObj.GetXmlChildNodeValueInt(btnNode, "RepeatTimes");
                        }
                        else if (btnKeys[i] is TextKey)
                        {
                            TextKey textKey = (TextKey)btnKeys[i];
                            textKey.textName = PublicObj.GetXmlChildNodeValueStr(btnNode, "TextName");
                            textKey.iID = PublicObj.GetXmlChildNodeValueInt(btnNode, "ID");
                        }
                        else if (btnKeys[i] is ShortcutKey)
                        {
                        }
                        else if (btnKeys[i] is LaunchKey)
                        {
                            LaunchKey launchKey = (LaunchKey)btnKeys[i];
                            launchKey.launchPath = PublicObj.GetXmlChildNodeValueStr(btnNode, "LaunchPath");
                            launchKey.webPath = PublicObj.GetXmlChildNodeValueStr(btnNode, "WebPath");
                        }
                        else if (btnKeys[i] is DisableKey)
                        {
                        }
                        else if (btnKeys[i] is DpiKey)
                        {
                            DpiKey dpiKey = (DpiKey)btnKeys[i];
                            dpiKey.Stage = PublicObj.GetXmlChildNodeValueInt(btnNode, "Stage");
                        }
                        else if (btnKeys[i] is SniperKey)
                        {
                            SniperKey sniperKey = (SniperKey)btnKeys[i];
                            sniperKey.SliderValue = PublicObj.GetXmlChildNodeValueInt(btnNode, "SliderValue");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the macro and text references in mousenormalkeys. The profile is written
        /// only when one of them was renamed or replaced.
        /// </summary>
        public void VerifyBtns(FileManage macroManage, FileManage textManage)
        {
            bool bNeedSave = false;
            bNeedSave |= VerifyMacro(mousenormalkeys, macroManage, textManage);

            if (bNeedSave)
            {
                Save();
            }
        }

        /// <summary>
        /// Returns true when any slot changed. A key needs work only when GetNamePath gives null or
        /// empty for its stored name. It is then matched by ID against every listed file: renamed
        /// on a match, replaced by a DefaultKey when nothing matches.
        /// </summary>
        bool VerifyMacro(BtnKey[] btnArr, FileManage macroManage, FileManage textManage)
        {
            bool bNeedSave = false;

            int len = btnArr.Length;
            for (int i = 0; i < len; ++i)
            {
                // Uses an exact type comparison, so subclasses of MacroKey or TextKey are skipped.
                if (btnArr[i].GetType() == typeof(MacroKey) || btnArr[i].GetType() == typeof(TextKey))
                {
                    // Exactly one of the two casts below succeeds, which picks the file manager
                    // and the name to check.
                    FileManage fileManage = null;
                    string name = "";

                    MacroKey macroKey = btnArr[i] as MacroKey;
                    if (macroKey != null)
                    {
                        fileManage = macroManage;

                        name = macroKey.macroName;
                    }

                    TextKey textKey = btnArr[i] as TextKey;
                    if (textKey != null)
                    {
                        fileManage = textManage;

                        name = textKey.textName;
                    }

                    name = fileManage.GetNamePath(name);

                    if (string.IsNullOrEmpty(name))
                    {
                        bool bFound = false;

                        // Each listed file is opened through a document object, and its creation
                        // ID is compared with the key's iID. The first match wins and ends the
                        // search.
                        foreach (string item in fileManage.fileList)
                        {
                            name = fileManage.GetNamePath(item);

                            if (macroKey != null)
                            {
                                MacroDocument doc = new MacroDocument();
                                doc.FullFilePathName = name;

                                if (macroKey.iID == doc.GetCreateID())
                                {
                                    // The list entry is stored, which is the same form the check
                                    // above passes to GetNamePath.
                                    macroKey.macroName = item;
                                    bFound = true;
                                    break;
                                }
                            }
                            else
                            {
                                TextDocument doc = new TextDocument();
                                doc.FullFilePathName = name;

                                if (textKey.iID == doc.GetCreateID())
                                {
                                    textKey.textName = item;
                                    bFound = true;
                                    break;
                                }
                            }
                        }

                        if (!bFound)
                        {
                            //不存在，改成一般功能鍵
                            btnArr[i] = new DefaultKey();
                        }

                        // A save is requested whether the key was renamed or replaced.
                        bNeedSave = true;
                    }
                }
            }

            return bNeedSave;
        }

        /// <summary>
        /// 判斷特效是否存在，如果特效不存在了，改掉記錄，然后保存，還要刷新
        /// </summary>
        public void VerifyEffect()
        {
            bool bNeedSave = false;

            // A lighting button keeps its effect by name: a renamed file is found again by its ID.
            foreach (LightingBtnKey key in lightData.mouselightingkeys)
            {
                // A temporary EffectItem lets the key pass through VerifyEffectItem. Only the
                // corrected name is copied back, because the key keeps name, kind and ID in
                // separate fields.
                EffectItem keyItem = new EffectItem();
                keyItem.name = key.effectname;
                keyItem.iID = key.effectID;
                // The checks run left to right. A kind string that does not parse as the enum
                // skips the key. The final test writes back only a non-empty name.
                if (Enum.TryParse(key.effectKind, out keyItem.kind) && VerifyEffectItem(ref keyItem) && keyItem.name != "")
                {
                    key.effectname = keyItem.name;
                    bNeedSave = true;
                }
            }

            // The panel's own effect is passed by ref, so a rename or reset lands directly in
            // lightData.effItem.
            bool bNeed = VerifyEffectItem(ref lightData.effItem);
            if (bNeed)
            {
                // If the reset left the name empty, lighting falls back to BackLighting. Whenever
                // the item changed, a MSG_REFRESH_LIGHTING event then goes to
                // Main_Control.g_Setting.
                if (lightData.effItem.name == "")
                {
                    lightData.lightKind = LightingData.LightKind.BackLighting;
                }
                Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
            }

            bNeedSave |= bNeed;

            if (bNeedSave)
            {
                Save();
            }
        }

        /// <summary>
        /// 验证特效是否OK，不OK返回true,并做重新矫正,在调用这个函数后必须刷新和保存
        /// </summary>
        public bool VerifyEffectItem(ref EffectItem effectItem)
        {
            bool bChange = false;

            // An item that names no effect has nothing to verify.
            if (effectItem == null || string.IsNullOrEmpty(effectItem.name))
            {
                return bChange;
            }

            // Effects are listed per kind. GetEffFileManage picks the file list for the item's
            // kind, and with no list there is nothing to check.
            FileManage fm = LightingPanel.GetEffFileManage(effectItem.kind);
            if (fm == null)
            {
                return bChange;
            }

            // A name still present in the list counts as valid, and the method returns false.
            if (!fm.IsContains(effectItem.name))
            {
                bChange = true;

                bool bFound = false;
                EffDocument doc = new EffDocument();
                doc.kind = effectItem.kind;

                // Looks for a file with the same creation ID under another name. The loop has no
                // break, so when several files share the ID, the last one in fileList wins.
                foreach (string item in fm.fileList)
                {
                    doc.FullFilePathName = fm.GetNamePath(item);
                    if (effectItem.iID == doc.GetCreateID())
                    {
                        effectItem.name = item;
                        bFound = true;
                    }
                }

                // With no match, the caller's item is replaced through ref by a fresh EffectItem.
                // The method still returns true, so the caller saves and refreshes.
                if (!bFound)
                {
                    effectItem = new EffectItem();
                }
            }
            else
            {
                bChange = false;
            }

            return bChange;
        }

        /// <summary>
        /// With bInit true, every field below gets its default. With false, only polling rate,
        /// light kind and brightness are checked and pulled back into range.
        /// </summary>
        public void Verify(bool bInit)
        {
            // Sized by the number of MouseDPIStageTypes names. Only the first DPI_STAGE entries
            // are filled, to supply each stage's default DPI.
            MouseDPI[] dpiStages = new MouseDPI[Enum.GetNames(typeof(MouseDPIStageTypes)).Length];

            if (!Enum.IsDefined(typeof(SettingsData.POLLING_RATE), settingsData.pollingRate) || bInit)
            {
                settingsData.pollingRate = SettingsData.POLLING_RATE.RATE_1000HZ;
            }

            if (bInit)
            {
                custData.enableLeftHandMode = false;

                settingsData.AllowDPIStage = MouseDPIStageTypes.Stage5;

                settingsData.liftOff = 0;
                settingsData.scrollSpeed = 3;
                settingsData.pointerPrecision = 5;
                settingsData.doubleClick = 5;

                // Only stage index 1 is marked; the other StageCheck entries keep their current
                // values.
                settingsData.StageCheck[1] = true;
                settingsData.CurrentDPIStage = MouseDPIStageTypes.Stage2;
                settingsData.enablelifton = false;

                for (int i = 0; i < CommDefine.DPI_STAGE; ++i)
                {
                    dpiStages[i] = new MouseDPI((MouseDPIStageTypes)i);
                    settingsData.MouseDPIs[i].DPI_X = dpiStages[i].DPI_X;
                    settingsData.MouseDPIs[i].DPI_Y = dpiStages[i].DPI_Y;
                }

                for (int i = 0; i < CommDefine.mouse_lighting_num; ++i)
                {
                    feline.BtnReg[i] = true;
                }

                for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; ++i)
                {
                    // bInit is always true inside this block, so the body runs for every i. Each
                    // pass writes slots 0 to 9 by fixed index, which needs at least ten slots and
                    // gives the same result each time; each pass also clears btncheck[i].
                    if (mousenormalkeys[i] == null || bInit)
                    {
                        mousenormalkeys[0] = new MouseKey();
                        mousenormalkeys[0].func = (byte)FuncKind.FN_LEFT_BUTTON;

                        mousenormalkeys[1] = new MouseKey();
                        mousenormalkeys[1].func = (byte)FuncKind.FN_RIGHT_BUTTON;

                        mousenormalkeys[2] = new DpiKey();
                        mousenormalkeys[2].func = (byte)FuncKind.FN_DPI;

                        mousenormalkeys[3] = new MouseKey();
                        mousenormalkeys[3].func = (byte)FuncKind.FN_MIDDLE_BUTTON;

                        mousenormalkeys[4] = new MouseKey();
                        mousenormalkeys[4].func = (byte)FuncKind.FN_DOUBLE_CLICK;

                        mousenormalkeys[5] = new DefaultKey();
                        mousenormalkeys[5].func = (byte)FuncKind.FN_DISABLE;

                        mousenormalkeys[6] = new DefaultKey();
                        mousenormalkeys[6].func = (byte)FuncKind.FN_DISABLE;

                        mousenormalkeys[7] = new MouseKey();
                        mousenormalkeys[7].func = (byte)FuncKind.FN_BUTTON_UP;

                        mousenormalkeys[8] = new MouseKey();
                        mousenormalkeys[8].func = (byte)FuncKind.FN_BUTTON_DOWN;

                        mousenormalkeys[9] = new MouseKey();
                        mousenormalkeys[9].func = (byte)FuncKind.FN_NEXTPAGE;

                        custData.btncheck[i] = false;
                    }
                }

                for (int i = 0; i < lightData.mouselightingkeys.Length; i++)
                {
                    // Each lighting slot gets a default key, its color is copied into btnColor,
                    // color is enabled and effect is disabled.
                    lightData.mouselightingkeys[i] = new LightingDefaultKey();
                    lightData.btnColor[i] = lightData.mouselightingkeys[i].lightBtnColor;

                    lightData.btnColorCheck[i] = true;
                    lightData.btnEffectCheck[i] = false;
                }
            }

            // An undefined kind, such as a file integer that matches no member, becomes
            // EffectLighting, as does any kind when bInit is true.
            if (!Enum.IsDefined(typeof(LightingData.LightKind), lightData.lightKind) || bInit)
            {
                lightData.lightKind = LightingData.LightKind.EffectLighting;
            }

            // Brightness always ends on one of four steps: 0, 33, 66 or 100. Values outside 0 to
            // 100, and any value when bInit is true, become 100.
            if (lightData.brightness < 0 || lightData.brightness > 100 || bInit)
            {
                lightData.brightness = 100;
            }
            else
            {
                // Integer division snaps down to a step of 33: 50 gives 1 and so 33, 70 gives 2
                // and so 66, while 99 or 100 give 3 and map to 100.
                int i = lightData.brightness / 33;
                if (i < 3)
                {
                    lightData.brightness = i * 33;
                }
                else
                {
                    lightData.brightness = 100;
                }
            }
        }

		/// <summary>
		/// 用色數返回指定顏色
		/// </summary>
		public Color SetMouseColor(int colorpagenumber)
		{
			// Numbers 1 to 25 pick the matching DefaultColor entry. Anything else, including 0 and
			// negatives, keeps color25.
			Color TheColor = DefaultColor.color25;

			switch (colorpagenumber)
			{
				case 1:
					{
						TheColor = DefaultColor.color01;
						break;
					}
				case 2:
					{
						TheColor = DefaultColor.color02;
						break;
					}
				case 3:
					{
						TheColor = DefaultColor.color03;
						break;
					}
				case 4:
					{
						TheColor = DefaultColor.color04;
						break;
					}
				case 5:
					{
						TheColor = DefaultColor.color05;
						break;
					}
				case 6:
					{
						TheColor = DefaultColor.color06;
						break;
					}
				case 7:
					{
						TheColor = DefaultColor.color07;
						break;
					}
				case 8:
					{
						TheColor = DefaultColor.color08;
						break;
					}
				case 9:
					{
						TheColor = DefaultColor.color09;
						break;
					}
				case 10:
					{
						TheColor = DefaultColor.color10;
						break;
					}
				case 11:
					{
						TheColor = DefaultColor.color11;
						break;
					}
				case 12:
					{
						TheColor = DefaultColor.color12;
						break;
					}
				case 13:
					{
						TheColor = DefaultColor.color13;
						break;
					}
				case 14:
					{
						TheColor = DefaultColor.color14;
						break;
					}
				case 15:
					{
						TheColor = DefaultColor.color15;
						break;
					}
				case 16:
					{
						TheColor = DefaultColor.color16;
						break;
					}
				case 17:
					{
						TheColor = DefaultColor.color17;
						break;
					}
				case 18:
					{
						TheColor = DefaultColor.color18;
						break;
					}
				case 19:
					{
						TheColor = DefaultColor.color19;
						break;
					}
				case 20:
					{
						TheColor = DefaultColor.color20;
						break;
					}
				case 21:
					{
						TheColor = DefaultColor.color21;
						break;
					}
				case 22:
					{
						TheColor = DefaultColor.color22;
						break;
					}
				case 23:
					{
						TheColor = DefaultColor.color23;
						break;
					}
				case 24:
					{
						TheColor = DefaultColor.color24;
						break;
					}
				case 25:
					{
						TheColor = DefaultColor.color25;
						break;
					}
			}

			return TheColor;
		}
		/// <summary>
		/// 用顏色返回指定色數
		/// </summary>
		public int GetMouseColor(Color color)
		{
			// Checks the 25 palette colors in order and returns the number of the first equal one.
			// colorDisable and any unknown color give 25, the same as color25.
			int Number = 25;

			// Color equality in System.Drawing compares how a color was made, such as its known
			// name, as well as its ARGB value. A color with the same channels but built another
			// way may not match and falls through to 25.
			if (color == DefaultColor.color01)
			{
				Number = 1;
			}
			else if (color == DefaultColor.color02)
			{
				Number = 2;
			}
			else if (color == DefaultColor.color03)
			{
				Number = 3;
			}
			else if (color == DefaultColor.color04)
			{
				Number = 4;
			}
			else if (color == DefaultColor.color05)
			{
				Number = 5;
			}
			else if (color == DefaultColor.color06)
			{
				Number = 6;
			}
			else if (color == DefaultColor.color07)
			{
				Number = 7;
			}
			else if (color == DefaultColor.color08)
			{
				Number = 8;
			}
			else if (color == DefaultColor.color09)
			{
				Number = 9;
			}
			else if (color == DefaultColor.color10)
			{
				Number = 10;
			}
			else if (color == DefaultColor.color11)
			{
				Number = 11;
			}
			else if (color == DefaultColor.color12)
			{
				Number = 12;
			}
			else if (color == DefaultColor.color13)
			{
				Number = 13;
			}
			else if (color == DefaultColor.color14)
			{
				Number = 14;
			}
			else if (color == DefaultColor.color15)
			{
				Number = 15;
			}
			else if (color == DefaultColor.color16)
			{
				Number = 16;
			}
			else if (color == DefaultColor.color17)
			{
				Number = 17;
			}
			else if (color == DefaultColor.color18)
			{
				Number = 18;
			}
			else if (color == DefaultColor.color19)
			{
				Number = 19;
			}
			else if (color == DefaultColor.color20)
			{
				Number = 20;
			}
			else if (color == DefaultColor.color21)
			{
				Number = 21;
			}
			else if (color == DefaultColor.color22)
			{
				Number = 22;
			}
			else if (color == DefaultColor.color23)
			{
				Number = 23;
			}
			else if (color == DefaultColor.color24)
			{
				Number = 24;
			}
			else if (color == DefaultColor.color25)
			{
				Number = 25;
			}
			else if (color == DefaultColor.colorDisable)
			{
				Number = 25;
			}
			return Number;
		}
    }
}
