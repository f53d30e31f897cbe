/*
 * Defines serializable records for a lighting button's settings. LightingDefaultKey presets
 * lightBtn to 3 (FuncTypes.NoValue), lightBtnColor to 1 and effectID to 3, with empty name and
 * kind strings.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;


namespace App
{
    [Serializable]
    public class LightingBtnKey
    {
        public byte lightBtn;
        public byte lightBtnColor;
        public int effectID;
        public string effectname = "";
        public string effectKind = "";
        public LightingBtnKey() { }

    }

    [Serializable]
    public class LightingDefaultKey : LightingBtnKey
    {
        public enum FuncTypes
        {
            NoValue = 3,
        }

        public LightingDefaultKey()
            : base()
        {
            lightBtn = (int)FuncTypes.NoValue;
            lightBtnColor = 1;
            effectname = "";
            effectID = 3;
            effectKind = "";

        }
    }


}
