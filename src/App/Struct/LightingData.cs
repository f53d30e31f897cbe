/*
 * Holds a lighting setup: light kind, brightness, the chosen effect, and color and check arrays
 * sized by CommDefine constants, plus change flags.
 */
namespace App.Struct
{
    //燈光資料
    public class LightingData
    {
        public LightKind lightKind;
        public int brightness;
        public bool enableDisLight;
        public bool enableSyncWithSystem;
        public EffectItem effItem = new EffectItem();
        public bool[] btnColorCheck = new bool[10];
        public int[] btnColor = new int[CommDefine.mouse_lighting_num];
        public bool[] LightingColorRectCheck = new bool[CommDefine.COLOR_DEFAULT_NUM];
        public bool[] btnEffectCheck = new bool[CommDefine.mouse_lighting_num];
        /// <summary>
        /// readonly fixes only the array reference; its LightingBtnKey slots start null and can
        /// still be assigned.
        /// </summary>
        public readonly LightingBtnKey[] mouselightingkeys = new LightingBtnKey[CommDefine.mouse_lighting_num];
        public byte m_iSelColor = 2;
        public enum LightKind { BackLighting = 0, EffectLighting = 1 };

        public ChangeUpdate changeUpdate = new ChangeUpdate();
    }
}
