/*
 * Models a lighting effect as a name, notes, duration, direction and 3 to 12 color points, each
 * with RGB, brightness and a 0 to 100 position. Verify brings values back into range, and Add
 * inserts points midway between neighbours. The constructor resets to default points and writes a
 * default breathing and cycle file when their folders list none. EffDocument stores an effect as
 * XML under an element named after its mode, optionally nested by name. SetData writes the effect,
 * LoadData reads it back through Verify, and IsSameData compares a stored effect with one in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace App.Struct
{
	public class EffectData
    {
        /// <summary> Max Saving color </summary>
        public const int MAX_Control = 12;
        /// <summary> Min Saving color </summary>
        public const int MIN_Control = 3;

        /// <summary> Max Position </summary>
        public const int MAX_POSITION = 100;
        /// <summary> Min Position </summary>
        public const int MIN_POSITION = 0;
        /// <summary> Interval of position </summary>
        public const int POS_INTERNAL = 4;

        /// <summary> Max Brightness </summary>
        public const int MAX_BRIGHTNESS = 100;
        /// <summary> Min Brightness </summary>
        public const int MIN_BRIGHTNESS = 0;

    	/// <summary>
    	/// One color point. Verify turns any brightness below 0, or at or above 100, into 100;
    	/// positions run from 0 to 100 along the gradient.
    	/// </summary>
    	public class ControlData
    	{
    		public byte r;
    		public byte g;
    		public byte b;
    		public int iBrightness;
    		public int iPosition;
    	}
		public EffectModeKind effMode;
		public string name;
		public string notes;
		/// <summary>
		/// Verify resets anything outside 0 to 255 to 3.
		/// </summary>
		public int duration;
		//[ 0-Left to Right , 1-Right to Left ]
		public enum EffectDirection{
			EffectLeft, //Left > Right
			EffectRight, //Right > Left
		}
		/// <summary>
		/// Verify pins the first entry to position 0 and the last to 100, and keeps the count
		/// between MIN_Control and MAX_Control.
		/// </summary>
		public List<ControlData> controlList = new List<ControlData>();
		public EffectDirection direction;

        public enum EffectModeKind
        {
            EffectModeAll,
            EffectModeBreathing,      // breathing
            EffectModeCycle,	// cycle
        }

        #region file operation
        private string EffectCyclePath;
        private string EffectBreathingPath;
        /// <summary>
        /// After construction this points at the cycle file manager, the last one assigned.
        /// </summary>
        private FileManage m_fileManage;
        #endregion

        public EffectData()
        {
            EffDocument effDocument = new EffDocument();

            // Resets to three points, traced through Add: red at 0, then blue at 100, then green
            // inserted between them at 50. Duration becomes 3 and direction left.
            Verify(true);

            //part1. Breathing Effect Folder Check
            EffectBreathingPath = CommDefine.EffBreathingPath;
			m_fileManage = Main_Control.g_Setting.m_BreathingManage;
            // An empty breathing list gets a default file built from the freshly reset data, and
            // the list is reread.
            if (m_fileManage.fileList.Count == 0)
            {
                // Assigning the path loads that file if it exists, otherwise it builds an empty
                // effect structure.
                effDocument.FullFilePathName = EffectBreathingPath + "Default Breathing" + ".bre";
                name = "Default Breathing";
                effDocument.kind = EffectModeKind.EffectModeBreathing;
                effDocument.SetData(this);
                effDocument.Save();
                m_fileManage.GetFiles();
            }

            //part2. Cycle Effect Folder Check
            EffectCyclePath = CommDefine.EffCyclePath;
			m_fileManage = Main_Control.g_Setting.m_CycleManage ;
            // The same document object is reused; the new path and kind rebuild its content before
            // the cycle default is written.
            if (m_fileManage.fileList.Count == 0)
            {
                effDocument.FullFilePathName = EffectCyclePath + "Default Cycle" + ".cycle";
                name = "Default Cycle";
                effDocument.kind = EffectModeKind.EffectModeCycle;
                effDocument.SetData(this);
                effDocument.Save();
                m_fileManage.GetFiles();
            }
        }

        /// <summary>
        /// With bInit the effect is reset to defaults first. Either way, counts, endpoints,
        /// brightness, duration and direction are then brought back into range.
        /// </summary>
        public void Verify(bool bInit)
        {
            if (bInit)
            {
                controlList.Clear();
                for (int i = 0; i < 3; i++)
                    Add(controlList.Count);
                notes = "";
            }
            if (duration < 0 || duration > 255 || bInit)
            {
                duration = 3;
            }
            // Checked because direction may hold any integer cast from stored data.
            if (Enum.IsDefined(typeof(EffectDirection), direction) == false || bInit)
            {
                direction = EffectDirection.EffectLeft;
            }
            if (controlList.Count > MAX_Control)
            {
                // Keeps the first twelve points.
                controlList.RemoveRange(MAX_Control, controlList.Count - MAX_Control);
            }
            else if (controlList.Count < MIN_Control)
            {
                // Up to three points are added, which can overshoot the minimum. Starting from one
                // point at 0, the result is 0, 50, 75 and 100.
                for (int i = 0; i < 3; i++)
                    Add(controlList.Count);
            }

            for (int i = 0; i < controlList.Count; i++)
            {
                ControlData controlData = controlList[i];

                if (i == 0)
                    controlData.iPosition = MIN_POSITION;
                else if (i == controlList.Count - 1)
                    controlData.iPosition = MAX_POSITION;

                if ((controlData.iBrightness < MIN_BRIGHTNESS) || (controlData.iBrightness >= MAX_BRIGHTNESS))
                    controlData.iBrightness = MAX_BRIGHTNESS;
            }
        }
        /// <summary>
        /// Inserts a point before index iInsert and returns its index, or -1 when twelve points
        /// exist or the gap is too small. The first two points become red at 0 and blue at 100. The
        /// third is green and later ones white. Each later point sits at the integer midpoint of
        /// its neighbours, so inserting at 2 into 0, 50, 100 gives (50+100)/2 = 75.
        /// </summary>
        public int Add(int iInsert)
        {
            if (controlList.Count >= MAX_Control)
                return -1;
            if (iInsert > controlList.Count)
                iInsert = controlList.Count;
            ControlData controlData = new ControlData();
            if (controlList.Count <= 0)
            {
                controlData.iPosition = MIN_POSITION;
                controlData.r = 255;
                controlData.g = 0;
                controlData.b = 0;
            }
            else if (controlList.Count <= 1)
            {
                controlData.iPosition = MAX_POSITION;
                controlData.r = 0;
                controlData.g = 0;
                controlData.b = 255;
            }
            else
            {
                // An index at or past the end moves to the last index, so a new point always goes
                // before the final one and the end point stays last.
                if (iInsert >= controlList.Count)
                    iInsert = controlList.Count - 1;
                int d = controlList[iInsert].iPosition - controlList[iInsert - 1].iPosition;
                // Neighbours closer than POS_INTERNAL refuse the insert; for example, 48 and 50
                // differ by only 2.
                if (d < POS_INTERNAL)
                    return -1;
                int iPos = (controlList[iInsert - 1].iPosition + controlList[iInsert].iPosition) / 2;
                controlData.iPosition = iPos;
                if (controlList.Count == 2)
                {
                    controlData.r = 0;
                    controlData.g = 255;
                    controlData.b = 0;
                }
                else
                {
                    controlData.r = 255;
                    controlData.g = 255;
                    controlData.b = 255;
                }
            }
            controlData.iBrightness = MAX_BRIGHTNESS;
            controlList.Insert(iInsert, controlData);

            return iInsert;
        }

		public enum EffectMouseLight
        {
			Light01,
			Light02,
			Light03,
			Light04,
			Light05,
			Light06,
			Light07,
		}
    }

    /// <summary>
    /// An XML document holding one effect. Its element is named after kind, either at document
    /// level or, with SubNameInMode, under Mode inside a per-kind container.
    /// </summary>
    internal class EffDocument : XmlDocument
    {
        private string fullFilePathName;
        public string FullFilePathName
        {
            get
            {
                return fullFilePathName;
            }
            set
            {
                fullFilePathName = value;
                if (File.Exists(fullFilePathName))
                {
                    Load(fullFilePathName);
                }
                else
                {
                    Create();
                }
            }
        }
        public string SubNameInMode = "";
        public EffectData.EffectModeKind kind = EffectData.EffectModeKind.EffectModeBreathing;

        public EffDocument()
        {
            // No resolver, so external entities and DTDs are not fetched while loading.
            XmlResolver = null;
        }

        /// <summary>
        /// Clears the whole document, or with SubNameInMode only this effect's element. It then
        /// builds a new element named after kind, with an XML declaration at document level and a
        /// NAME attribute when needed, and stamps an ID, which also saves.
        /// </summary>
        public void Create()
        {
            // create file
            if (String.IsNullOrEmpty(SubNameInMode))
            {
                RemoveAll();
            }
            else
            {
                XmlElement modeadd = GetEffRoot();
                if (modeadd != null)
                {
                    GetRoot().RemoveChild(modeadd);
                }
            }
            XmlElement eff_root = GetEffRoot();
            if (eff_root == null)
            {
                XmlNode root = GetRoot();
                eff_root = CreateElement(kind.ToString());
                root.AppendChild(eff_root);
                if (root is XmlDocument)
                {
                    XmlDeclaration dec = CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    InsertBefore(dec, eff_root);
                }

                if (String.IsNullOrEmpty(SubNameInMode) == false)
                {
                    eff_root.SetAttribute("NAME", SubNameInMode);
                }

                SetCreateID();
                return;
            }
            // If an element for this effect is still found, it is emptied in place and keeps its
            // ID.
            eff_root.RemoveAll();
        }
        public void SetCreateID()
        {
            XmlElement eff_root = GetEffRoot();
            if (eff_root != null)
            {
                // Masking with int.MaxValue clears the sign bit, so the ID stays non-negative even
                // when TickCount has wrapped negative.
                int iID = System.Environment.TickCount & int.MaxValue;
                eff_root.SetAttribute("ID", Convert.ToString(iID));
                Save();
            }
        }
        public int GetCreateID()
        {
            int iID = 0;
            XmlElement eff_root = GetEffRoot();
            if (eff_root != null)
            {
                iID = GARREVEX.PublicObj.GetXmlChildNodeAttributeInt(eff_root, "ID");
            }
            return iID;
        }
        public void Save()
        {
            // Nothing is written when the path is null or has no file name part.
            string tmpfilename = Path.GetFileNameWithoutExtension(FullFilePathName);
            if (String.IsNullOrEmpty(tmpfilename) == false)
            {
                Save(FullFilePathName);
            }
        }
        /// <summary>
        /// Returns the first element named after kind, or with SubNameInMode the one whose NAME
        /// matches; null when none exists.
        /// </summary>
        public XmlElement GetEffRoot()
        {
            XmlElement root = null;

            XmlNode eff_root = GetRoot();
            if (String.IsNullOrEmpty(SubNameInMode))
            {
                root = (XmlElement)eff_root.SelectSingleNode(kind.ToString());
            }
            else
            {
                XmlNodeList modeNodes = eff_root.SelectNodes(kind.ToString());
                foreach (XmlElement retNode in modeNodes)
                {
                    if (retNode.GetAttribute("NAME") == SubNameInMode)
                    {
                        root = retNode;
                        break;
                    }
                }
            }
            return root;
        }
        /// <summary>
        /// With SubNameInMode the container is Mode/&lt;kind&gt;s, for example EffectModeCycles,
        /// created under Mode when missing.
        /// </summary>
        public XmlNode GetRoot()
        {
            XmlNode root;
            if (String.IsNullOrEmpty(SubNameInMode))
            {
                root = this;
            }
            else
            {
                XmlNode AllRoot = SelectSingleNode("Mode");

                root = AllRoot.SelectSingleNode(kind.ToString() + "s");
                if (root == null)
                {
                    XmlElement elementAdd = CreateElement(kind.ToString() + "s");
                    AllRoot.AppendChild(elementAdd);
                    root = elementAdd;
                }
            }
            return root;
        }


        /// <summary>
        /// Writes the base fields and replaces every Data node with one per point in list order,
        /// with direction stored as its integer. It does not save; callers call Save afterwards.
        /// </summary>
        public void SetData(EffectData effData)
        {
            XmlElement eff_root = GetEffRoot();
            if (eff_root == null)//New
            {
                Create();
                eff_root = GetEffRoot();
            }
            if (eff_root != null)
            {
                XmlNode BaseData = eff_root.SelectSingleNode("BaseData");
                if (BaseData == null)
                {
                    BaseData = CreateElement("BaseData");
                    eff_root.AppendChild(BaseData);
                }
                GARREVEX.PublicObj.SetDataNode(BaseData, "Name", effData.name, this);
                GARREVEX.PublicObj.SetDataNode(BaseData, "Notes", effData.notes, this);
                GARREVEX.PublicObj.SetDataNode(BaseData, "Duration", effData.duration.ToString(), this);
                GARREVEX.PublicObj.SetDataNode(BaseData, "Direction", ((int)effData.direction).ToString(), this);

                XmlNode ctrldata_root = eff_root.SelectSingleNode("ControlData");
                if (ctrldata_root == null)
                {
                    ctrldata_root = CreateElement("ControlData");
                    eff_root.AppendChild(ctrldata_root);
                }

                XmlNode ctrldataXML = ctrldata_root.SelectSingleNode("Data");
                // Removes Data children one at a time until none remain, so no points from an
                // earlier write survive.
                while (ctrldataXML != null)
                {
                    ctrldata_root.RemoveChild(ctrldataXML);
                    ctrldataXML = ctrldata_root.SelectSingleNode("Data");
                }

                foreach (var controlData in effData.controlList)
                {
                    XmlElement anode = CreateElement("Data");
                    anode.SetAttribute("Red", Convert.ToString(controlData.r));
                    anode.SetAttribute("Green", Convert.ToString(controlData.g));
                    anode.SetAttribute("Blue", Convert.ToString(controlData.b));
                    anode.SetAttribute("Brightness", Convert.ToString(controlData.iBrightness));
                    anode.SetAttribute("Position", Convert.ToString(controlData.iPosition));
                    ctrldata_root.AppendChild(anode);
                }
            }
            else
            {
                Create();
            }
        }
        public EffectData LoadData()
        {
            // Starts from the three default points, so a missing ControlData section still yields
            // a valid effect. Constructing EffectData also runs its default-file checks.
            EffectData effData = new EffectData();
            effData.Verify(true);
            XmlElement eff_root = GetEffRoot();
            if (eff_root != null)
            {
                XmlNode BaseData = eff_root.SelectSingleNode("BaseData");
                if (BaseData != null)
                {
                    effData.name = GARREVEX.PublicObj.GetXmlChildNodeValueStr(BaseData, "Name");
                    effData.notes = GARREVEX.PublicObj.GetXmlChildNodeValueStr(BaseData, "Notes");
                    effData.direction = (EffectData.EffectDirection)GARREVEX.PublicObj.GetXmlChildNodeValueInt(BaseData, "Direction");
                    effData.duration = GARREVEX.PublicObj.GetXmlChildNodeValueInt(BaseData, "Duration");
                }
                XmlNode ctrldata_root = eff_root.SelectSingleNode("ControlData");
                if (ctrldata_root != null)
                {
                    effData.controlList.Clear();
                    foreach (XmlElement anode in ctrldata_root.ChildNodes)
                    {
                        EffectData.ControlData controlData = new EffectData.ControlData();
                        controlData.r = (byte)GARREVEX.PublicObj.GetXmlChildNodeAttributeInt(anode, "Red");
                        controlData.g = (byte)GARREVEX.PublicObj.GetXmlChildNodeAttributeInt(anode, "Green");
                        controlData.b = (byte)GARREVEX.PublicObj.GetXmlChildNodeAttributeInt(anode, "Blue");
                        controlData.iBrightness = (byte)GARREVEX.PublicObj.GetXmlChildNodeAttributeInt(anode, "Brightness");
                        controlData.iPosition = (byte)GARREVEX.PublicObj.GetXmlChildNodeAttributeInt(anode, "Position");
                        effData.controlList.Add(controlData);    
                    }
                }
                // Normalizes what was read: trims or pads the count, pins the endpoints, and fixes
                // brightness, duration and direction. This step is skipped when no effect element
                // exists.
                effData.Verify(false);
            }
            return effData;
        }
        /// <summary>
        /// Reloads the stored effect and compares every base field, then each point. Counts are
        /// compared first, so the per-point loop never indexes past either list. effMode is not
        /// part of the comparison.
        /// </summary>
        public bool IsSameData(EffectData effData)
        {
            bool bIs = true;
            EffectData tempeff = LoadData();
            if ((effData.notes != tempeff.notes) ||
               (effData.duration != tempeff.duration) ||
               (effData.direction != tempeff.direction) ||
               (effData.controlList.Count != tempeff.controlList.Count) ||
               (effData.name != tempeff.name))
            {
                bIs = false;
            }

            else
            {
                int icnt = effData.controlList.Count;
                for (int i = 0; i < icnt; i++)
                {
                    EffectData.ControlData data = tempeff.controlList[i];
                    EffectData.ControlData dataDoc = effData.controlList[i];
                    if ((data.r != dataDoc.r) ||
                        (data.g != dataDoc.g) ||
                        (data.b != dataDoc.b) ||
                        (data.iBrightness != dataDoc.iBrightness) ||
                        (data.iPosition != dataDoc.iPosition) )
                    {
                        bIs = false;
                    }
                }
            }
            return bIs;
        }
    }
}
