/*
 * Static helpers that read typed values from XML attributes, child nodes and XPath settings, write
 * one setting back, and load bitmaps through a cache keyed by file path. The readers give 0, false
 * or "" on missing or malformed text and do not throw. The XPath helpers also show an error
 * message box when the node is missing. GetImageFile resolves a file name from settings and passes
 * it to GetImageFileByFileName, which caches each Bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace App
{
    class PublicObj1
    {
        /// <summary>
        /// Shared by all callers; no code here removes entries, so every caller that asks for the
        /// same path gets the same Bitmap instance.
        /// </summary>
        static Dictionary<String, Bitmap> imageList = new Dictionary<string, Bitmap>();

        #region// 엑스엠엘에서 정수값, 문자열, 부울 값 을 읽어온다
        public static int GetXmlChildNodeAttributeInt(XmlElement xe, String attributeName)
        {
            // A missing attribute gives "" from GetAttribute, and TryParse then leaves 0, so
            // absent and unparsable values both read as 0.
            Int32.TryParse(xe.GetAttribute(attributeName), out int iData);
            return iData;
        }
        public static Single GetXmlChildNodeAttributeSingle(XmlElement xe, String attributeName)
        {
            String val = xe.GetAttribute(attributeName);
            // Values are cut to six characters before parsing, for example "1.234567" becomes
            // "1.2345", where that cuts decimals alone and no whole digit or exponent. The text is
            // read with a period as the decimal mark, whatever the culture.
            if (val.Length > 5 && val.IndexOf('.', 0, 6) >= 0 && val.IndexOfAny(new char[] { 'e', 'E' }) < 0)
                val = val.Substring(0, 6);
            // With AllowThousands and the invariant culture, "1,234.5" reads as 1234.5; a failed
            // parse leaves 0.
            Single.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Single fData);
            return fData;
        }
        public static bool GetXmlChildNodeValueBool(XmlElement xe, String attributeName)
        {
            String val = xe.GetAttribute(attributeName);
            bool bData = false;
            // Boolean.TryParse accepts only "True" or "False" in any case, so "1" or a missing
            // attribute gives false.
            Boolean.TryParse(val, out bData);
            return bData;
        }
        public static String GetXmlChildNodeValueStr(XmlNode aNode, String ChildNodeName)
        {
            XmlNode pNode = aNode.SelectSingleNode(ChildNodeName);
            if (pNode != null)
                return pNode.InnerText;

            // An empty string for a missing child is what makes the Int and Bool readers below
            // return 0 and false.
            return "";
        }
        public static int GetXmlChildNodeValueInt(XmlNode aNode, String ChildNodeName)
        {
            String str = GetXmlChildNodeValueStr(aNode, ChildNodeName);
            Int32.TryParse(str, out int iRes);
            return iRes;
        }
        public static bool GetXmlChildNodeValueBool(XmlNode aNode, String ChildNodeName)
        {
            int val = GetXmlChildNodeValueInt(aNode, ChildNodeName);
            // Any nonzero integer is true, e.g. "2" or "-1"; the text "true" fails the int parse
            // and reads as false.
            return Convert.ToBoolean(val);
        }
        #endregion

        #region// 엑스엠엘에서 정수값을 문자열을 가져오고 설정
        public static int GetXmlValueInt(string xmlPath, XmlDocument xmlSetting)
        {
            XmlNode cnode = xmlSetting.SelectSingleNode(xmlPath);
            if (cnode != null)
            {
                // Unlike the element readers above, a missing node here is reported to the user
                // before 0 is returned.
                Int32.TryParse(cnode.InnerText, out int nResult);
                return nResult;
            }
            else
                MessageBox.Show(String.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return 0;
        }
        public static string GetXmlValueStr(string xmlPath, XmlDocument xmlSetting)
        {
            XmlNode cnode = xmlSetting.SelectSingleNode(xmlPath);
            if (cnode != null)
                return cnode.InnerText;
            else
                MessageBox.Show(String.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return "";
        }
        public static bool SetXmlValueStr(string xmlPath, XmlDocument xmlSetting, string Value)
        {
            XmlNode cnode = xmlSetting.SelectSingleNode(xmlPath);
            if (cnode != null)
            {
                // Changes only the in-memory document; nothing is saved here.
                cnode.InnerText = Value;
                return true;
            }
            else
                MessageBox.Show(String.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return false;
        }
        #endregion

        public static Bitmap GetImageFile(string xmlPath, XmlDocument xmlSetting, string path)
        {
            XmlNode cnode = xmlSetting.SelectSingleNode(xmlPath);
            if (cnode != null)
            {
                // path is joined with no separator, so it must already end in one, e.g. "Images\"
                // + "a.png".
                return GetImageFileByFileName(path + cnode.InnerText);
            }
            else
                MessageBox.Show(String.Format("Can't find XML setting: {0}", xmlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return null;
        }

        public static Bitmap GetImageFileByFileName(String bmpFileName)
        {
            // The lookup uses the exact string, so one file written as two different path strings
            // is loaded and cached twice.
            if (imageList.ContainsKey(bmpFileName))
                return imageList[bmpFileName];
            else
            {
                if (File.Exists(bmpFileName))
                {
                    // A Bitmap built from a file keeps that file locked while the Bitmap is alive,
                    // and the cache keeps it alive.
                    Bitmap imageBitmap = new Bitmap(bmpFileName);
                    imageList.Add(bmpFileName, imageBitmap);
                    return imageBitmap;
                }
            }
            // A missing file returns null and caches nothing, so later calls check the disk again.
            return null;
        }
    }
}
