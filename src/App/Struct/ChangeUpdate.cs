/*
 * Holds add, edit and delete flags with a button tab index, marked Serializable for
 * BinaryFormatter.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
namespace App.Struct
{
    [Serializable]
    public class ChangeUpdate
    {
        public bool Add;
        public bool Edit;
        public bool Delete;
        public int m_BtnTabIndex;
    }

}
