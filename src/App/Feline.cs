/*
 * Holds one loaded XML settings document and reads and writes its values by XPath, alongside a set
 * of on/off flags and three bool arrays that other code fills. The child-node helpers take a node
 * and quietly return "" or 0 when a path is absent. The whole-document helpers show an error box
 * first. Image files named in the settings are loaded once from the current language folder and
 * cached, so every caller gets the same Bitmap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Globalization;

namespace App
{
	public class Feline
	{
		/// <summary>
		/// Starts empty, so every whole-document lookup below fails and shows the error box until a
		/// document has been loaded into it through XmlSetting.
		/// </summary>
		private XmlDocument xmlSetting = new XmlDocument();

		private Dictionary<string, Bitmap> imageList = new Dictionary<string, Bitmap>();

		public SortedList Profiles = new SortedList();

		/// <summary>
		/// All three arrays are sized once from CommDefine and handed out by reference through
		/// BtnEffect, BtnReg and Colorindex, so callers change them in place.
		/// </summary>
		private bool[] btneffect = new bool[CommDefine.mouse_lighting_num];

		private bool[] btnreg = new bool[CommDefine.mouse_lighting_num];

		private bool[] colorindex = new bool[CommDefine.COLOR_DEFAULT_NUM];

		private EventHandler presetSelectChanged;

		/// <summary>
		/// Only the logo and scroll lights start on; every Enable flag starts false.
		/// </summary>
		public Feline()
		{
			LogoLightOn = true;
			MouseKeys = new MouseKeys();
			ScrollLightOn = true;
			EnableXYSensitivity = false;
			EnableKeyAssignmentXYSensitivity = false;
			EnableMouseProfileLinkProgram = false;
			EnablePreset = false;
			EnableMacroDisplay = false;
			EnableLaunchProgramPoint = false;
			EnableWebsiteAddressPoint = false;
			EnableDisableLighting = false;
			EnableSyncWithSystem = false;
		}

        public event EventHandler PresetSelectChanged
        {
            add { presetSelectChanged += value; }
            remove { presetSelectChanged -= value; }
        }

		public bool ScrollLightOn { get; set; }

		public bool EnableXYSensitivity { get; set; }

		public bool EnableKeyAssignmentXYSensitivity { get; set; }

		public bool EnableDisableLighting { get; set; }

		public bool EnableMouseProfileLinkProgram { get; set; }

		public bool EnablePreset { get; set; }

		public bool EnableMacroDisplay { get; set; }

		public bool EnableWebsiteAddressPoint { get; set; }

		public bool EnableLaunchProgramPoint { get; set; }

		public bool EnableSyncWithSystem { get; set; }

		public bool LogoLightOn { get; set; }

		public FelineLightingType LightingType { get; set; }

		public MouseKeys MouseKeys { get; set; }

		public bool[] BtnEffect
		{
			get
			{
				return btneffect;
			}
		}

		public bool[] BtnReg
		{
			get
			{
				return btnreg;
			}
		}

		public bool[] Colorindex
		{
			get
			{
				return colorindex;
			}
		}

		public XmlDocument XmlSetting
		{
			get
			{
				return xmlSetting;
			}
		}

		/// <summary>
		/// GetAttribute gives an empty string for a missing attribute, so absent and non-numeric
		/// text both come back as 0.
		/// </summary>
		public int GetXmlChildNodeAttributeInt(XmlElement xe, string attributeName)
		{
			int val = 0;
			int.TryParse(xe.GetAttribute(attributeName), out val);
			return val;
		}

		public float GetXmlChildNodeAttributeSingle(XmlElement xe, string attributeName)
		{
			string str    = xe.GetAttribute(attributeName);
			// Keeps at most six characters before parsing, so "1.234567" becomes "1.2345" and
			// parses to 1.2345, where that cuts decimals alone and no whole digit or exponent. The
			// text is read with a period as the decimal mark, whatever the culture.
			if (str.Length > 5 && str.IndexOf('.', 0, 6) >= 0 && str.IndexOfAny(new char[] { 'e', 'E' }) < 0)
				str       = str.Substring(0, 6);
			float val     = 0f;
			float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val);
			return val;
		}

		/// <summary>
		/// The XPath is relative to aNode, so a path such as "Picture/Normal/File" reaches nested
		/// children; an absent node gives "" with no message.
		/// </summary>
		public string GetXmlChildNodeValueStr(XmlNode aNode, string ChildNodeName)
		{
			XmlNode singleNode = aNode.SelectSingleNode(ChildNodeName);
			if (singleNode != null)
			{
				return singleNode.InnerText;
			}
			return "";
		}

		public int GetXmlChildNodeValueInt(XmlNode aNode, string ChildNodeName)
		{
			int num = 0;
			int.TryParse(GetXmlChildNodeValueStr(aNode, ChildNodeName), out num);
			return num;
		}

		/// <summary>
		/// Any nonzero integer counts as true: "2" gives true, while "true" fails the int parse,
		/// becomes 0 and gives false.
		/// </summary>
		public bool GetXmlChildNodeValueBool(XmlNode aNode, string ChildNodeName)
		{
			return Convert.ToBoolean(GetXmlChildNodeValueInt(aNode, ChildNodeName));
		}

		/// <summary>
		/// A node that exists but holds non-numeric text also returns 0, with no message, so 0
		/// alone doesn't tell the two cases apart.
		/// </summary>
		public int GetXmlValueInt(string xmlPath)
		{
			XmlNode node = xmlSetting.SelectSingleNode(xmlPath);
			if (node != null)
			{
				int val = 0;
				int.TryParse(node.InnerText, out val);
				return val;
			}
			MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return 0;
		}

		public string GetXmlValueStr(string xmlPath)
		{
			XmlNode singleNode = xmlSetting.SelectSingleNode(xmlPath);
			if (singleNode != null)
			{
				return singleNode.InnerText;
			}
			MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return "";
		}

		/// <summary>
		/// This method changes only the in-memory document and does not save it; false tells the
		/// caller the path was missing.
		/// </summary>
		public bool SetXmlValueStr(string xmlPath, string Value)
		{
			XmlNode singleNode = xmlSetting.SelectSingleNode(xmlPath);
			if (singleNode != null)
			{
				singleNode.InnerText = Value;
				return true;
			}
			MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return false;
		}

		/// <summary>
		/// Backslashes in the name become the platform separator after the language folder is
		/// prefixed, and that full path is the cache key. A missing file gives null and is not
		/// cached, so the disk is checked again next time. The cached Bitmap is shared by all
		/// callers, so disposing it would spoil it for the rest; FelineLabel crops its own copies
		/// with Clone.
		/// </summary>
		public Bitmap GetImageFileByFileName(string bmpFileName)
		{
			bmpFileName = (Main_Control.g_Setting.CurrentLangFolder + bmpFileName).Replace('\\', Path.DirectorySeparatorChar);
			if (imageList.ContainsKey(bmpFileName))
			{
				return imageList[bmpFileName];
			}
			if (File.Exists(bmpFileName))
			{
				Bitmap value = new Bitmap(bmpFileName);
				imageList.Add(bmpFileName, value);
				return value;
			}
			return null;
		}

		/// <summary>
		/// This is a two-step lookup: the node's text is a file name, which then goes through the
		/// cache. A missing node shows the error box, while a missing file returns null silently.
		/// </summary>
		public Bitmap GetImageFile(string xmlPath)
		{
			XmlNode singleNode = xmlSetting.SelectSingleNode(xmlPath);
			if (singleNode != null)
			{
				return GetImageFileByFileName(singleNode.InnerText);
			}
			MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return null;
		}
	}
}
