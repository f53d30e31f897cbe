/*
 * Adds a constructor that stores the creation callback in OnCreateFile and keeps the caller's
 * Usedlb1 flag.
 */
using System.Windows.Forms;

namespace App.Struct {
    public partial class MouseProfileManage : FileManage {

        public bool Usedlb1;

        public MouseProfileManage(bool Usedlb1, CallBackCreateFile callBackCreateFile) {
            OnCreateFile = callBackCreateFile;
            this.Usedlb1 = Usedlb1;
        }
    }
}
