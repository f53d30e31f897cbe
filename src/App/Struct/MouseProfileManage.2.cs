using System.Windows.Forms;

namespace App.Struct {
    /// <summary>
    /// Mouse profile file handling; the flag and the create callback are passed to the base class
    /// fields.
    /// </summary>
    public class MouseProfileManage : FileManage {

        public MouseProfileManage(bool Usedlb1, CallBackCreateFile callBackCreateFile) {
            this.callBackCreateFile = callBackCreateFile;
            this.Usedlb1 = Usedlb1;
        }
    }
}
