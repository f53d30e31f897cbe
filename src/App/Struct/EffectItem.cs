/*
 * Identifies one effect by its EffectData mode kind, an id and a name.
 */
using System;

namespace App.Struct
{
    [Serializable]
    public class EffectItem
    {
        public EffectData.EffectModeKind kind;
        public int iID;
        public string name = "";
    }
}
