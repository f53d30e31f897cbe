/*
 * Keeps a list of document names, without folder or extension, that mirrors the files of one
 * extension in one folder, and applies add, copy, import, export, rename and delete to both the
 * list and the disk. Setting FilePath, DefaultName or FileExtension to a new value reloads the
 * list from the folder. New names come from GetNewFileName, which adds "(n)" until IsContains
 * finds no case-insensitive match. AddFiles writes no file; it passes the new full path to
 * OnCreateFile so the owner can create it. Full paths are FilePath + name + extension, so FilePath
 * must end with a separator.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace App.Struct
{
    public class FileManage
    {
        public delegate void CallBackCreateFile(int iIndex, String fileName);
        /// <summary>
        /// Called by AddFiles with the list index and full path of the new entry; when it is null,
        /// no file is created for that entry.
        /// </summary>
        public CallBackCreateFile OnCreateFile = null;

        private String filePath = "";
        protected String defaultName = "";
        private String fileExtension = ".xml";

        /// <summary>
        /// Untyped: elements are cast to String when read, so only strings may be put in it.
        /// </summary>
        public ArrayList fileList = new ArrayList();

        public FileManage()
        {
        }

        public String FilePath
        {
            get { return filePath; }
            set
            {
                // Reloading only on a real change avoids a rescan when the same value is assigned
                // again; the other two setters work the same way.
                if (filePath != value)
                {
                    filePath = value;
                    GetFiles();
                }
            }
        }
        public String DefaultName
        {
            get { return defaultName; }
            set
            {
                if (defaultName != value)
                {
                    defaultName = value;
                    GetFiles();
                }
            }
        }
        public String FileExtension
        {
            get { return fileExtension; }
            set
            {
                if (fileExtension != value)
                {
                    fileExtension = value;
                    GetFiles();
                }
            }
        }

        public virtual String AddFiles()
        {
            int idx = fileList.Count;
            // The candidate is DefaultName plus count + 1, e.g. 2 entries with "Profile" tries
            // "Profile3".
            String strNewFile = String.Format("{0}{1}", defaultName, idx + 1);
            if (!IsContains(strNewFile))
            {
                fileList.Insert(idx, strNewFile);
                String strFullPathNm = FilePath + strNewFile + fileExtension;
                if (OnCreateFile != null)
                    OnCreateFile.Invoke(idx, strFullPathNm);
            }
            else
            {
                // If "Profile3" is taken this gives "Profile3(1)"; it is still appended at idx,
                // because the count has not changed.
                strNewFile = GetNewFileName(strNewFile);
                fileList.Insert(fileList.Count, strNewFile);
                String strFullPathNm = FilePath + strNewFile + fileExtension;
                if (OnCreateFile != null)
                    OnCreateFile.Invoke(idx, strFullPathNm);
            }
            return strNewFile;
        }

        public String Copy(String name)
        {
            String strFullPathNm = FilePath + name + fileExtension;
            int idx = fileList.Count;
            // Copying "A" gives "A(1)" or the next free suffix; the name enters the list before
            // File.Copy runs, so if the copy throws the list still holds it.
            String strNewName = GetNewFileName(name);
            fileList.Insert(idx, strNewName);

            String strnewFullPath = FilePath + strNewName + fileExtension;
            File.Copy(strFullPathNm, strnewFullPath);

            return strNewName;
        }

        public String ImportFile()
        {
            String strNewName = "";

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            String strInitailDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            openFileDialog1.InitialDirectory = strInitailDir;
            // The extension is {0} and DefaultName is {1}, e.g. ".xml" and "Profile" give "Profile
            // files (*.xml)|*.xml".
            String strPathFilter = String.Format("{1} files (*{0})|*{0}", FileExtension, DefaultName);
            openFileDialog1.Filter = strPathFilter;
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                strNewName = Path.GetFileNameWithoutExtension(openFileDialog1.FileName);
                // The imported file is copied in under a de-duplicated name, e.g. importing
                // "A.xml" while "A" exists stores "A(1).xml".
                strNewName = GetNewFileName(strNewName);
                String strFullPathNm = FilePath + strNewName + fileExtension;
                File.Copy(openFileDialog1.FileName, strFullPathNm);
                fileList.Insert(fileList.Count, strNewName);
            }
            openFileDialog1.Dispose();
            // Returns "" when the dialog is cancelled.
            return strNewName;
        }           

        public String ExportFile(String exportName)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            String strInitailDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            saveFileDialog1.InitialDirectory = strInitailDir;
            saveFileDialog1.FileName = exportName;
            String filter = String.Format("{1} files (*{0})|*{0}", FileExtension, DefaultName);
            saveFileDialog1.Filter = filter;
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;
            String strNewName;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                String strFullPathNm = FilePath + exportName + fileExtension;
                // Overwrite is on, so a file already at the chosen destination is replaced; the
                // method returns the full chosen path, not a bare name.
                File.Copy(strFullPathNm, saveFileDialog1.FileName, true);
                strNewName = saveFileDialog1.FileName;
                saveFileDialog1.Dispose();
                return strNewName;
            }

            saveFileDialog1.Dispose();
            return "";
        }

        //// <summary>
        /// 중복 문서명을 추가하여 노빠진 새로운 이름을 붙히기
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public String GetNewFileName(string name)
        {
            string strNewName = name;
            if (IsContains(strNewName))
            {
                int iIndex = 1;
                do
                {
                    // Suffixes start at 1 and are always built from the original name, so they
                    // never nest: with "A" and "A(1)" listed, "A" becomes "A(2)".
                    strNewName = String.Format("{0}({1})", name, iIndex++);
                } while (IsContains(strNewName));
            }
            return strNewName;
        }

        //// <summary>
        /// 해당 문서명이 포함 여부 
        /// </summary>
        /// <param name="newName"></param>
        /// <returns></returns>
        public bool IsContains(string newName)
        {
            foreach (Object obj in fileList)
            {
                var listedName = (String)obj;
                // Case-insensitive, so "profile1" counts as a duplicate of "Profile1".
                if (String.Compare(listedName, newName, true) == 0)
                    return true;
            }
            return false;
        }

        //// <summary>
        /// 경로명 가져오기
        /// </summary>
        /// <returns></returns> String
        public string GetNamePath(String name)
        {
            String strFullPath = "";
            if (IsContains(name))
                strFullPath = FilePath + name + fileExtension;
            return strFullPath;
        }

        public virtual int DelFile(string name)
        {
            int iFileIdx = -1;
            // Contains and IndexOf compare case-sensitively, unlike IsContains. The returned index
            // is the entry that slid into the deleted slot, or the new last entry, or -1 when the
            // list is now empty or the name was not found.
            if (fileList.Contains(name))
            {
                iFileIdx = fileList.IndexOf(name);
                fileList.RemoveAt(iFileIdx);
                if (iFileIdx >= fileList.Count)
                    iFileIdx = fileList.Count - 1;
                String strFullPathNm = FilePath + name + fileExtension;
                File.Delete(strFullPathNm);
            }
            else
            {
                MessageBox.Show("File is not found.");
            }
            return iFileIdx;
        }

        public virtual String RenameFile(string oldName, string newName)
        {
            int iFileIdx = -1;
            if (fileList.Contains(oldName))
            {
                iFileIdx = fileList.IndexOf(oldName);
                // A case-only change keeps the name as given; any other new name is given a free
                // "(n)" suffix if it is taken.
                if (String.Compare(oldName, newName, true) != 0)	// 문서명이 변했을때만 새롭게 이름을 추가한다
                    newName = GetNewFileName(newName);
                fileList[iFileIdx] = newName;
                String oldFullFileName = FilePath + oldName + fileExtension;
                String newFullFileName = FilePath + newName + fileExtension;
                File.Move(oldFullFileName, newFullFileName);
                // After sorting, indexes taken before this call may point at different names.
                fileList.Sort();
            }
            else
            {
                MessageBox.Show("File is not found.");
            }

            // Returns the name actually used, or newName unchanged when oldName is not listed.
            return newName;
        }

        public String GetNameByIndex(int iIndex)
        {
            String strName = "";
            if (fileList.Count > 0)
            {
                // An index past the end falls back to the last entry, and an empty list gives "".
                if (fileList.Count > iIndex)
                    strName = (String)fileList[iIndex];
                else
                    strName = (String)fileList[fileList.Count - 1];
            }
            return strName;
        }

        public virtual void GetFiles()
        {
            if (filePath == null || filePath.Length <= 0)
                return;

            ////를 포함한 경로를 가져온다
            String path = FilePath;

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            String searchpattern = String.Format("*{0}", fileExtension);
            // Because of how Windows matches wildcards, a three-letter pattern such as "*.xml"
            // also matches longer extensions such as ".xmlx".
            String[] files = Directory.GetFiles(path, searchpattern, SearchOption.TopDirectoryOnly);

            fileList.Clear();
            int i = 0;
            foreach (String name in files)
            {
                String fileName = Path.GetFileNameWithoutExtension(name);
                // Names keep the order Directory.GetFiles returned; no sorting is done here.
                fileList.Insert(i, fileName);
                i++;
            }
        }
    }
}
