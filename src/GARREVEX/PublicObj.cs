/*
 * Shared UI helpers: selecting one button in a group, loading bitmaps through a process-wide
 * cache, reading and writing XML settings with fallbacks for missing or bad data, and copying a
 * folder tree. The readers and writers that take an XPath into a settings document show an error
 * box for a missing node. The child-node and attribute readers instead return an empty string, 0
 * or false without a message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace GARREVEX
{
    static class PublicObj
    {
        /// <summary>
        /// Keyed by the normalized file path, and entries are never removed. Every caller gets the
        /// same Bitmap object for a path, so disposing it affects all users.
        /// </summary>
        private static Dictionary<string, Bitmap> imageList = new Dictionary<string, Bitmap>();

        /// <summary>
        /// Same as the overload below, but also returns the index through iClick.
        /// </summary>
        public static int SetBtnCheckArr(object clickBtn, BitmapBtn[] btnArr, out int iClick)
        {
            iClick = SetBtnCheckArr(clickBtn, btnArr);
            return iClick;
        }

        /// <summary>
        /// Finds clickBtn by reference and selects only that button. If it is not in the array, the
        /// selection is left alone and -1 is returned. For example, clicking the third of four
        /// buttons sets IsSelected to false, false, true, false and returns 2.
        /// </summary>
        public static int SetBtnCheckArr(object clickBtn, BitmapBtn[] btnArr)
        {
            int clickIndex = -1;
            for (int i = 0; i < btnArr.Length; i++)
            {
                if (clickBtn == btnArr[i])
                {
                    clickIndex = i;
                    break;
                }
            }

            if (clickIndex != -1)
            {
                for (int i = 0; i < btnArr.Length; i++)
                    btnArr[i].IsSelected = (i == clickIndex);
            }
            return clickIndex;
        }

        /// <summary>
        /// Reads a file name from the node at xmlPath and loads it from the given folder; path
        /// "Skins\" with text "a.png" loads Skins\a.png. A missing node shows an error and returns
        /// null, while a missing file returns null silently.
        /// </summary>
        public static Bitmap GetImageFile(string xmlPath, XmlNode xmlSetting, string path)
        {
            XmlNode node = xmlSetting.SelectSingleNode(xmlPath);
            if (node != null)
                return GetImageFileByFileName(path + node.InnerText);

            MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return null;
        }

        public static Bitmap GetImageFileByFileName(string bmpFileName)
        {
            // Backslashes are replaced by the platform separator first, so the cache key is the
            // same however the path was written.
            bmpFileName = bmpFileName.Replace('\\', Path.DirectorySeparatorChar);
            if (imageList.ContainsKey(bmpFileName))
                return imageList[bmpFileName];

            // A missing file is not cached, so a later call checks the disk again.
            if (File.Exists(bmpFileName))
            {
                Bitmap bmp = new Bitmap(bmpFileName);
                imageList.Add(bmpFileName, bmp);
                return bmp;
            }
            return null;
        }

        /// <summary>
        /// GetAttribute gives an empty string for a missing attribute, and a failed TryParse sets
        /// the value to 0, so missing and non-numeric text both read as 0.
        /// </summary>
        public static int GetXmlChildNodeAttributeInt(XmlElement xe, string attributeName)
        {
            int value;
            int.TryParse(xe.GetAttribute(attributeName), out value);
            return value;
        }

        public static float GetXmlChildNodeAttributeSingle(XmlElement xe, string attributeName)
        {
            string str = xe.GetAttribute(attributeName);
            // Keeps only the first 6 characters before parsing, e.g. "0.123456789" becomes
            // "0.1234" and parses to 0.1234, where that cuts decimals alone and no whole digit or
            // exponent. The text is read with a period as the decimal mark, whatever the culture.
            if (str.Length > 5 && str.IndexOf('.', 0, 6) >= 0 && str.IndexOfAny(new char[] { 'e', 'E' }) < 0)
                str = str.Substring(0, 6);

            float value;
            float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>
        /// Reads an attribute despite its name. The text parses when it is "true" or "false" in any
        /// letter case; anything else gives false.
        /// </summary>
        public static bool GetXmlChildNodeValueBool(XmlElement xe, string attributeName)
        {
            string str = xe.GetAttribute(attributeName);
            bool value = false;
            bool.TryParse(str, out value);
            return value;
        }

        /// <summary>
        /// Extension on XmlNode that reads a child by XPath. A missing child gives an empty string,
        /// which the Int and Bool versions turn into 0 and false.
        /// </summary>
        public static string GetXmlChildNodeValueStr(this XmlNode aNode, string ChildNodeName)
        {
            XmlNode node = aNode.SelectSingleNode(ChildNodeName);
            if (node != null)
                return node.InnerText;
            return "";
        }

        public static int GetXmlChildNodeValueInt(this XmlNode aNode, string ChildNodeName)
        {
            int value;
            int.TryParse(GetXmlChildNodeValueStr(aNode, ChildNodeName), out value);
            return value;
        }

        public static bool GetXmlChildNodeValueBool(this XmlNode aNode, string ChildNodeName)
        {
            bool value = false;
            bool.TryParse(GetXmlChildNodeValueStr(aNode, ChildNodeName), out value);
            return value;
        }

        /// <summary>
        /// A missing node shows an error box and returns 0. Text that is not an integer also
        /// returns 0 but shows no message, so the result alone cannot tell the two cases apart.
        /// </summary>
        public static int GetXmlValueInt(string xmlPath, XmlDocument xmlSetting)
        {
            XmlNode node = xmlSetting.SelectSingleNode(xmlPath);
            if (node != null)
            {
                int value;
                int.TryParse(node.InnerText, out value);
                return value;
            }

            MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return 0;
        }

        public static string GetXmlValueStr(string xmlPath, XmlDocument xmlSetting)
        {
            XmlNode node = xmlSetting.SelectSingleNode(xmlPath);
            if (node != null)
                return node.InnerText;

            MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return "";
        }

        /// <summary>
        /// Changes only a node that already exists; SetDataNode creates one when it is missing.
        /// </summary>
        public static bool SetXmlValueStr(string xmlPath, XmlNode xmlSetting, string Value)
        {
            XmlNode node = xmlSetting.SelectSingleNode(xmlPath);
            if (node != null)
            {
                node.InnerText = Value;
                return true;
            }

            MessageBox.Show(string.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        /// <summary>
        /// nodeStr is both the XPath searched under root and the name of a new element, so it must
        /// be a single element name for the created node to match the lookup.
        /// </summary>
        public static void SetDataNode(XmlNode root, string nodeStr, string value, XmlDocument doc)
        {
            XmlNode node = root.SelectSingleNode(nodeStr);
            if (node == null)
            {
                XmlElement element = doc.CreateElement(nodeStr);
                element.InnerText = value;
                root.AppendChild(element);
                return;
            }
            node.InnerText = value;
        }

        /// <summary>
        /// Recreates every subfolder and copies every file, overwriting existing ones. Target paths
        /// are built by cutting sourceDir off the front: sourceDir "src", file "src\sub\f.txt" and
        /// targetDir "dst" give "dst\sub\f.txt". Both folder strings must end with a separator, or
        /// neither.
        /// </summary>
        public static void CopyDir(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);

            foreach (string dir in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(targetDir + dir.Substring(sourceDir.Length));

            foreach (string file in Directory.GetFiles(sourceDir, "*.*", SearchOption.AllDirectories))
                File.Copy(file, targetDir + file.Substring(sourceDir.Length), true);
        }
    }
}
