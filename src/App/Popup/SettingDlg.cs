using GARREVEX;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using App.Struct;

namespace App.Popup
{
	// The ProfEnable dialog under the skin key SETTING_DLG, with a language list at its LANGUAGE
	// rectangle. Save stores the chosen language in profile.ini; it is used from the next start.
	public class SettingDlg : ProfEnable
	{
		// A language folder is a sub-folder of CurrentFolder that holds this document.
		private const string LANG_DOCUMENT = "SkinSet.xml";

		private ComboBox m_LangList = new ComboBox();

		public SettingDlg() : base("SETTING_DLG")
		{
			XmlNode xmlNode = Main_Control.g_Setting.xmlBtnSet.SelectSingleNode("root/SETTING_DLG/LANGUAGE");
			m_LangList.Bounds = BitmapBtn.StringToPos(xmlNode.InnerText);
			m_LangList.DropDownStyle = ComboBoxStyle.DropDownList;
			m_LangList.Items.AddRange(GetLanguages(Main_Control.g_Setting.CurrentFolder));
			m_LangList.SelectedItem = Main_Control.g_Setting.profileData.CurLang;
			base.Controls.Add(m_LangList);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Only Save sets OK.
			if (base.DialogResult == DialogResult.OK && m_LangList.SelectedItem != null)
			{
				SaveLanguage(Main_Control.g_Setting.profileData, (string)m_LangList.SelectedItem);
			}
			base.OnFormClosed(e);
		}

		public static string[] GetLanguages(string folder)
		{
			List<string> langs = new List<string>();
			foreach (string dir in Directory.GetDirectories(folder))
			{
				if (File.Exists(Path.Combine(dir, LANG_DOCUMENT)))
				{
					langs.Add(Path.GetFileName(dir));
				}
			}
			langs.Sort();
			return langs.ToArray();
		}

		// The restart flag makes the next start run REST_DLG (Main_Control_Load), which clears it.
		public static void SaveLanguage(ProfileData profileData, string lang)
		{
			profileData.CurLang = lang;
			profileData.restart = true;
			profileData.Save();
		}
	}
}
