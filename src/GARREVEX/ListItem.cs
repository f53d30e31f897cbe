using System.Drawing;

namespace GARREVEX
{
    /// <summary>
    /// 弹出式菜单项
    /// </summary>
    public class ListItem
    {
        public string name { get; set; }
        public int value { get; set; }

        /// <summary>
        /// When set, the menu draws this bitmap at its natural size before the text.
        /// </summary>
        public Bitmap icon = null;
        public ListItem()
        {
            name = "";
            // -1 is the default value for an item created without arguments.
            value = -1;
        }
        public ListItem(string _name, int _value)
        {
            name = _name;
            value = _value;
        }
        public override string ToString()
        {
            // The menu draws this string as the item's caption.
            return name;
        }
    }
}
