/*
 * Manages mode profile files on top of FileManage and keeps UsedModeManage's slot array,
 * UsedModeName, consistent with them. The constructor hands UsedModeManage the same fileList
 * object, so both see one profile list. Adding into a slot, deleting and renaming each rewrite the
 * affected slot names and push the array back through SetUsedModeName. GetFiles pads the list to
 * at least three profiles, and DelFile refuses to go below that minimum.
 */
using System.Linq;

namespace App.Struct
{
    public class ModeManage :FileManage
    {
        UsedModeManage m_usedModeManage = null;

        /// <summary>
        /// FilePath is copied from usedModeManage, so GetFiles later finds the paths equal and
        /// reloads the used modes.
        /// </summary>
        public ModeManage(UsedModeManage usedModeManage,CallBackCreateFile onCreateFile)
        {
            this.OnCreateFile = onCreateFile;
            this.DefaultName = "Mode";
            this.m_usedModeManage = usedModeManage;
            this.m_usedModeManage.FileList = this.fileList;
            this.FilePath = usedModeManage.FilePath;
        }

        public UsedModeManage UsedModeManage
        {
            get { return m_usedModeManage; }
        }
        /// <summary>
        /// iUsed must be a valid index into UsedModeName, or the assignment throws.
        /// </summary>
        public string AddFiles(int iUsed)
        {
            string name = AddFiles();

            string[] uName = m_usedModeManage.UsedModeName;
            uName[iUsed] = name;
            m_usedModeManage.SetUsedModeName(uName);
            return name;
        }

        /// <summary>
        /// With three or fewer profiles nothing is deleted and -1 is returned. Example: if
        /// base.DelFile returns 1, the list is now A,C,D and the slots are A,B,C. C is in use, so
        /// index moves to 2; D is free, so the slot holding B becomes D and 2 is returned.
        /// </summary>
        public override int DelFile(string name)
        {
            int index = -1;
            if (fileList.Count > 3)
            {
                index = base.DelFile(name);
                // Searches for a profile not held by any slot, first upward from the deleted
                // index, then downward from below it once it runs past the end, to take over the
                // deleted profile's slots.
                bool findDown = true;
                int start = index;
                while (index >= 0)
                {
                    string tmpName = GetNameByIndex(index);
                    bool inUse = false;
                    string[] uName = m_usedModeManage.UsedModeName;
                    inUse = uName.Contains(tmpName);
                    if (!inUse)
                    {
                        for (int i = 0; i < uName.Length; i++)
                        {
                            if (uName[i] == name)
                            {
                                uName[i] = tmpName;
                                m_usedModeManage.SetUsedModeName(uName);
                            }
                        }
                        // Slots that held the deleted name are moved to the first free neighbour;
                        // when every profile is held, the deleted one's neighbour is returned.
                        break;
                    }
                    if (findDown) index++;
                    else index--;
                    // Past the end, the search restarts below the deleted position and walks
                    // downward.
                    if (index >= fileList.Count)
                    {
                        findDown = false;
                        index = start - 1;
                    }
                    // When no free profile exists in either direction, start is returned and the
                    // slots keep the deleted name.
                    if (index < 0)
                    {
                        index = start;
                        break;
                    }
                }
            }
            return index;
        }
        public override string RenameFile(string oldName, string newName)
        {
            newName = base.RenameFile(oldName, newName);
            string[] uName = m_usedModeManage.UsedModeName;
            // Every slot holding oldName takes the new name.
            for (int iUsed = 0; iUsed < uName.Length; iUsed++)
            {
                if (uName[iUsed] == oldName)
                {
                    uName[iUsed] = newName;
                    m_usedModeManage.SetUsedModeName(uName);
                }
            }

            return newName;
        }

        public override void GetFiles()
        {
            // A null or empty path loads nothing and adds no defaults.
            if (FilePath == null || FilePath.Length <= 0) return;
            base.GetFiles();

            // Creates default profiles until at least three exist, which matches the floor DelFile
            // keeps.
            for (int i = fileList.Count; i < 3;i++ )
            {
                AddFiles();
            }

            // Reloads the slot assignments only when both managers point at the same directory.
            if(m_usedModeManage.FilePath == FilePath)
            {
                this.m_usedModeManage.GetUseMode();
            }
        }
    }

}
