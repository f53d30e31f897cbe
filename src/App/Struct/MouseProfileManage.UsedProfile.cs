/*
 * Specialises FileManage for mouse profiles and ties it to a UsedMouseProfileManage, which
 * receives this object's name list and supplies the folder. Deletion always leaves at least one
 * profile. When the used profile is deleted, its data is pointed at a neighbouring profile's file.
 * Loading creates a first profile when the list is empty.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace App.Struct
{
    public partial class MouseProfileManage : FileManage
    {
        public UsedMouseProfileManage m_usedMouseManage;
        public ProfileManage profileManage;

        public MouseProfileManage(UsedMouseProfileManage usedMouseManage, CallBackCreateFile onCreateFile)
        {
            OnCreateFile = onCreateFile;
            DefaultName = "Profile";
            m_usedMouseManage = usedMouseManage;

            // The list must be shared before FilePath is set, because that setter runs GetFiles,
            // which reads m_usedMouseManage.FileList to decide whether to add a default profile.
            m_usedMouseManage.FileList = this.fileList;
            this.FilePath = usedMouseManage.FilePath;
        }

        public UsedMouseProfileManage UsedMouseManage
        {
            get { return m_usedMouseManage; }
        }

        public new String AddFiles()
        {
            return base.AddFiles();
        }

        public override int DelFile(string name)
        {
            int iFileIdx = -1;
            // With one profile or none, nothing is deleted and -1 is returned.
            if (fileList.Count > 1)
            {
                iFileIdx = base.DelFile(name);
                bool bIncreaseIndex = true;
                // Walks forward, then backward, from the neighbour index until it finds a name
                // other than the used profile's, or the used profile is the only one left. A name
                // not found gives -1 and no walk.
                while (iFileIdx >= 0)
                {
                    String strName = GetNameByIndex(iFileIdx);
                    bool bIsUsed = false;
                    string usedName = m_usedMouseManage.MouseProfileName;
                    bIsUsed = strName == usedName;
                    if (!bIsUsed || fileList.Count == 1)
                    {
                        for (int i = 0; i < usedName.Length; i++)
                        {
                            if (usedName == name)
                            {
                                // Only when the deleted name was the used profile is the used data
                                // moved, to the file of the neighbour found by the walk.
                                m_usedMouseManage.MouseProfileData.FullFilePathName = FilePath + strName + FileExtension;
                            }
                        }
                        break;
                    }

                    if (bIncreaseIndex)
                        iFileIdx++;
                    else
                        iFileIdx--;
                    if (iFileIdx >= fileList.Count)
                        bIncreaseIndex = false;
                    if (iFileIdx < 0)
                        bIncreaseIndex = true;
                }
            }

            return iFileIdx;
        }

        public override String RenameFile(String oldName, String newName)
        {
            newName = base.RenameFile(oldName, newName);
            return newName;
        }

        public override void GetFiles()
        {
            if (FilePath == null || FilePath.Length <= 0)
                return;

            base.GetFiles();

            int count = m_usedMouseManage.FileList.Count;
            // This count comes from the shared list, so an empty folder gets "Profile1" from
            // AddFiles, and OnCreateFile is asked to create its file.
            if (count <= 0)
                AddFiles();
        }
    }
}
