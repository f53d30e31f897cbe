/*
 * Wraps a DropDownMenu with Copy, Import and Export items whose labels come from root/EXTENSION in
 * the string XML. Position, visibility, selection and Click are forwarded to the inner menu.
 * ddmMenuSelect stays null until InitMenu runs, so InitMenu must come before the members that use
 * it. Changing IsDisabled rebuilds the list so only Import remains, and any
 * Main_Control.ClickAutoEvent hides an open menu.
 */
using System;


using System.Drawing;


using System.Windows.Forms;

using System.Xml;

using App;

using GARREVEX;




namespace App.Popup

{
    public class ExtensionMenu
    {
        private DropDownMenu ddmMenuSelect;
        private bool isDisabled = false;
        public Control Parent;
        /// <summary>
        /// Each ListItem carries its MenuIndex value, which stays the same when disabling removes
        /// Copy and Export and moves Import to position 0.
        /// </summary>
        public enum MenuIndex
        {
            CopyMenu = 0,
            ImportMenu = 1,
            ExportMenu = 2
        }
        public event EventHandler Click 
        { 
            add 
            { 
                ddmMenuSelect.Click += value; 
            } 
            remove 
            { 
                ddmMenuSelect.Click -= value; 
            } 
        }
        public int Left 
        {
            get
            {
                return ddmMenuSelect.Left;
            }
            set
            {
                ddmMenuSelect.Left = value;
            }
        }
        public int Top
        {
            get
            {
                return ddmMenuSelect.Top;
            }
            set
            {
                ddmMenuSelect.Top = value;
            }
        }
        public bool Visible
        {
            get
            {
                return ddmMenuSelect.Visible;
            }
            set
            {
                ddmMenuSelect.Visible = value;
            }
        }
        public bool IsDisabled
        {
            get
            {
                return isDisabled;
            }
            set
            {
                // Rebuilds only when the value changes, and InitMenu must already have created the
                // menu by then.
                if (isDisabled != value)
                {
                    isDisabled = value;
                    InitItem();
                }
            }
        }
        public int SelectedItemIndex
        {
            get
            {
                return ddmMenuSelect.SelectedItemIndex;
            }
            set
            {
                ddmMenuSelect.SelectedItemIndex = value;
            }
        }
        public object SelectedItemObj 
        { 
            get
            {
                return ddmMenuSelect.SelectedItemObj;
            }
        }
        public void InitMenu(Control pParent, Rectangle rectPos)
        {
            Font menuFont = new Font(Control.DefaultFont.Name, 9, FontStyle.Regular);
            // With a null parent, the DropDownMenu constructor without a parent is used; colours,
            // font and the two sizing numbers are the same either way.
            if (pParent == null)
            {
                ddmMenuSelect = new DropDownMenu(rectPos, Color.FromArgb(42, 42, 42), Color.FromArgb(125, 0, 0), menuFont, 19, 10);
            }
            else
            {
                ddmMenuSelect = new DropDownMenu(pParent, rectPos, Color.FromArgb(42, 42, 42), Color.FromArgb(125, 0, 0), menuFont, 19, 10);
            }
            // Registers on a static event, so the shared click hides this menu from then on.
            Main_Control.ClickAutoEvent += new EventHandler(ClickAutoEvent);
            InitItem();
        }
        private void InitItem()
        {
            // Clears first so a rebuild after IsDisabled changes does not add duplicate items.
            ddmMenuSelect.Items.Clear();
            XmlDocument xmlString = Main_Control.g_Setting.xmlString;
            XmlNode xmlMenu = xmlString.SelectSingleNode("root/EXTENSION");
            XmlNode xmlMenuItem;

            // Copy and Export are added only when enabled; Import is always present.
            if (!IsDisabled)
            {
                xmlMenuItem = xmlMenu.SelectSingleNode("COPY");
                ddmMenuSelect.Items.Add(new ListItem(xmlMenuItem.InnerText, (int)MenuIndex.CopyMenu));
            }
            xmlMenuItem = xmlMenu.SelectSingleNode("IMPORT");
            ddmMenuSelect.Items.Add(new ListItem(xmlMenuItem.InnerText, (int)MenuIndex.ImportMenu));

            if (!IsDisabled)
            {
                xmlMenuItem = xmlMenu.SelectSingleNode("EXPORT");
                ddmMenuSelect.Items.Add(new ListItem(xmlMenuItem.InnerText, (int)MenuIndex.ExportMenu));
            }

            int item_count = ddmMenuSelect.Items.Count;
            // At most three items are added here, so the 17-row cap never applies and
            // ShowItemCount equals the item count.
            if (item_count <= 17)
            {
                ddmMenuSelect.ShowItemCount = item_count;
            }
            else
            {
                ddmMenuSelect.ShowItemCount = 17;
            }
            // Every rebuild leaves the menu hidden until the caller shows it.
            ddmMenuSelect.Visible = false;
        }
        private void ClickAutoEvent(object sender, EventArgs e)
        {
            // Hides the menu on any global auto-click if it is open.
            if (ddmMenuSelect.Visible == true)
            {
                ddmMenuSelect.Visible = false;
            }
        }
    }
}
