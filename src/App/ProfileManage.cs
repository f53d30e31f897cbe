/*
 * Keeps profile names in Profiles and mirrors each change as a folder under
 * m_profileData.ProfilePath. Copying, importing and renaming all pass the requested name through
 * GetNewName first, so no two folders collide. Export and import go through save and open dialogs
 * that start on the desktop and hand the chosen file to ProfileData. The constructor links a
 * MouseProfileManage to the same ProfileData and has it load its files before any other call.
 */
using System;
using System.IO;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using GARREVEX;
using App.Struct;

namespace App {
    public class ProfileManage {

        #region 变量属性

        private const string defaultName = "Profile";
        public ProfileData m_profileData;
        public MouseProfileManage mouseProfileManage;

        public string CurrentProfile {
            get {
                return m_profileData.CurProfileName;
            }
            set {
                // The file path is reset only when the name actually changes; setting the same
                // name again does nothing.
                if (m_profileData.CurProfileName != value) {
                    mouseProfileManage.FilePath = CommDefine.ProfilePath;
                    m_profileData.CurProfileName = value;
                }
            }
        }
        /// <summary>
        /// Entries double as folder names, and the disk matches folder names without regard to
        /// case, which GetNewName and Rename account for.
        /// </summary>
        public ArrayList Profiles = new ArrayList();

        #endregion

        #region 构造器

        public ProfileManage(ProfileData profileData) {
            m_profileData = profileData;
            mouseProfileManage = new MouseProfileManage(
                profileData.UsedMouseProfileManage,
                OnCreateMouseProfile);
            mouseProfileManage.GetFiles();
        }

        void OnCreateMouseProfile(int iIndex, string name) {
            // The new ModeData is not stored.
            new ModeData(iIndex, name);
        }

        #endregion

        #region 方法

        public string Copy(string name) {
            // The new name is reserved in Profiles before the folder copy runs.
            string newName = GetNewName(name);
            Profiles.Add(newName);
            // Paths are joined by plain concatenation, so ProfilePath must already end with a
            // separator.
            string srcPath = m_profileData.ProfilePath + name;
            string desPath = m_profileData.ProfilePath + newName;
            PublicObj.CopyDir(srcPath, desPath);
            return newName;
        }

        public bool ExportFile(string exportName, string fileExtension) {


            SaveFileDialog sfd = new SaveFileDialog();
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            sfd.InitialDirectory = desktopDir;
            sfd.FileName = exportName;
            // For an extension of ".cfg" this reads "Profile files (*.cfg)|*.cfg", a single filter
            // entry, hence FilterIndex 1.
            string filter = defaultName + " files (*" + fileExtension + ")|*" + fileExtension;
            sfd.Filter = filter;
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;

            //保存文件
            if (sfd.ShowDialog() == DialogResult.OK) {
                m_profileData.ExportSave(sfd.FileName);
                sfd.Dispose();
                return true;
            }
            sfd.Dispose();
            return false;

        }

        public string ImportFile(string fileExtension) {
            string name = "";
            //导入文件
            OpenFileDialog ofd = new OpenFileDialog();
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            ofd.InitialDirectory = desktopDir;
            string filter = defaultName + " files (*" + fileExtension + ")|*" + fileExtension;
            ofd.Filter = filter;
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == DialogResult.OK) {
                // The imported profile takes the file's base name, made unique, and gets a new
                // folder of its own before ProfileData fills it.
                name = Path.GetFileNameWithoutExtension(ofd.FileName);
                name = GetNewName(name);
                string desPath = m_profileData.ProfilePath + name+@"\";
                Directory.CreateDirectory(desPath);
                m_profileData.Import(ofd.FileName, desPath);
            }
            ofd.Dispose();
            // Returns an empty string when the dialog is cancelled.
            return name;
        }

        public string Rename(string oldName, string newName) {
            int index = -1;
            // ArrayList.Contains matches exactly, case included.
            if (Profiles.Contains(oldName)) {
                index = Profiles.IndexOf(oldName);
                // Skipped for a case-only change. Otherwise GetNewName would find the old name
                // itself and turn "Game" into "game(1)". With the skip, "Game" moves to "Game~"
                // and then to "game".
                if (string.Compare(oldName, newName, true) != 0) {
                    newName = GetNewName(newName);
                }
                Profiles[index] = newName;
                string oldDir = m_profileData.ProfilePath + oldName;
                string newDir = m_profileData.ProfilePath + newName;
                // An unchanged or case-only name is the same folder to the disk, so it moves
                // through a temporary name.
                if (string.Compare(oldName, newName, true) == 0) {
                    Directory.Move(oldDir, oldDir + "~");
                    oldDir += "~";
                }
                Directory.Move(oldDir, newDir);

            } else {
                MessageBox.Show("File is not found.");
            }

            // When oldName isn't listed, the caller gets newName back unchanged even though
            // nothing moved.
            return newName;
        }

        /// <summary>
        /// Returns name as given if it is free. Otherwise it returns the first "name(i)", counting
        /// i from 1, that no entry matches ignoring case. With "Profile" and "profile(1)" listed,
        /// "Profile" becomes "Profile(2)".
        /// </summary>
        public string GetNewName(string name) {
            string newName = name;
            // Names differing only in case count as taken, as the disk keeps one folder for both.
            if (Profiles.Cast<string>().Any(p => string.Compare(p, name, true) == 0)) {
                int i = 1;
                do {
                    newName = string.Format("{0}({1})", name, i++);
                } while (Profiles.Cast<string>().Any(p => string.Compare(p, newName, true) == 0));
            }
            return newName;
        }
        #endregion
    }
}
