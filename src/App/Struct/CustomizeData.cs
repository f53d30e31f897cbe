/*
 * Holds the left-hand mode flag, one check flag per normal mouse button, and change flags.
 */
namespace App.Struct
{
    public class CustomizeData
    {
        public bool enableLeftHandMode;
        public bool[] btncheck = new bool[CommDefine.MOUSE_NORMAL_NUM];

        public ChangeUpdate changeUpdate = new ChangeUpdate();
    }
}
