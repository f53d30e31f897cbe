using System;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace GARREVEX
{
    /// <summary>
    /// 弹出式菜单组件
    /// </summary>
    public class DropDownMenu
    {
        ///<summary>
        ///背景面板
        ///</summary>
        Control BackPanel;
        ///<summary>
        ///弹出式菜单
        ///</summary>
        ListBox Menu;

        int itemStartX = 0;//菜单项的起始位置

        #region 事件
        /// <summary>
        /// 鼠标进入指定菜单项时事件处理程序
        /// </summary>
        /// <param name="sender">菜单项</param>
        /// <param name="e">MouseEventArgs,鼠标位置</param>
        private void listBox_MouseMove(object sender, MouseEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null && e.X >= 0 && e.X < lb.Width && e.Y >= 0 && e.Y < lb.Height)
            {
                // Row under the cursor: with ItemHeight 20 and e.Y 45 this is row 2, counted from
                // the first visible item.
                int i = e.Y / lb.ItemHeight;
                // Rows below the last item are ignored so hovering over empty space keeps the
                // current selection.
                if (lb.TopIndex + i < lb.Items.Count)
                {
                    // Selecting on hover makes the item under the mouse draw highlighted, and
                    // Click then reports it through SelectedIndex.
                    lb.SelectedIndex = lb.TopIndex + i;
                }
            }
        }
        /// <summary>
        /// 作菜单时使用的事件处理程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            if (listbox != null)
            {
                // The list raises DrawItem with index -1 when it is empty; there is nothing to
                // draw.
                if (e.Index < 0)//如果索引小于零则退出
                    return;
                Brush Brushes_ForeColor = Brushes.Gray;
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    // The Selected flag is cleared and a red back color supplied so DrawBackground
                    // paints red instead of the system highlight; white text then sits on it.
                    e = new DrawItemEventArgs(e.Graphics,
                                                    e.Font,
                                                    e.Bounds,
                                                    e.Index,
                                                    e.State ^ DrawItemState.Selected,
                                                    e.ForeColor,
                                                    Color.FromArgb(255 , 0 , 0));
                    Brushes_ForeColor = Brushes.White;
                }
                e.DrawBackground();
                Rectangle itemrc = e.Bounds;
                if (listbox.Items[e.Index] is ListItem)
                {
                    ListItem listitem = listbox.Items[e.Index] as ListItem;
                    if (listitem.icon != null)
                    {
                        Bitmap image = listitem.icon;
                        // Icon sits 7 pixels from the left edge and is centred vertically; a
                        // 16-high icon in a 24-high row starts 4 pixels down.
                        Rectangle imgrc = new Rectangle(e.Bounds.X + 7, e.Bounds.Y + (e.Bounds.Height - image.Height) / 2, image.Width, image.Height);
                        e.Graphics.DrawImage(listitem.icon, imgrc);
                        // Text starts after the icon plus 7 pixels on each side, e.g. a 16-wide
                        // icon moves it to X + 30.
                        itemrc.Location = new Point(e.Bounds.X + 14 + image.Width, e.Bounds.Y);
                    }
                }
                // ItemStartX shifts text further right for every item, with or without an icon.
                itemrc.Offset(itemStartX, 0);//左边空两个字符再开始输出item
                e.Graphics.DrawString(listbox.Items[e.Index].ToString(),
                                                    e.Font,
                                                    Brushes_ForeColor,
                                                    itemrc,
                                                    StringFormat.GenericDefault);
            }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化下拉菜单
        /// </summary>
        /// <param name="AArea">弹出菜单的范围</param>
        /// <param name="ABackColor">菜单背景色</param>
        /// <param name="AForeColor">菜单前景色</param>
        /// <param name="MenuItemFont">菜单项的字体</param>
        /// <param name="MenuItemHeight">菜单项视图高度</param>
        /// <param name="MenuItemCount">菜单视图里显示菜单项的个数</param>
        public DropDownMenu(Rectangle AArea, Color ABackColor, Color AForeColor, Font MenuItemFont, int MenuItemHeight, int MenuItemCount)
        {
            // The passed background color is overwritten, so every menu uses the same dark grey.
            ABackColor = Color.FromArgb(42, 42 , 42);
            
            Form vForm = new Form();//创建背景面板
            vForm.ShowInTaskbar = false;//不在windows的任务栏里面显示
            vForm.Bounds = AArea;//设置他的宽度加上菜单项的总高度和菜单项有颜色的部分的总高度
            // Two extra pixels leave a 1-pixel strip above and below the list, which shows the
            // form's color as a border.
            vForm.Height = (MenuItemHeight * MenuItemCount) + 2;
            vForm.BackColor = Color.FromArgb(15, 4, 10);//他的背景是黑色的，当边框2单位的时候只露出边框
            vForm.Padding = new Padding(0);
            vForm.FormBorderStyle= FormBorderStyle.None;//不显示标题栏
            vForm.StartPosition = FormStartPosition.Manual;//初始位置由用户指定的坐标设置
            vForm.Margin = new Padding(0);//设置总控件间的间距为0
            // Width and height are applied again on Load, after the form has been shown.
            vForm.Load += new EventHandler(BackPanel_Load);
            BackPanel = vForm;//将创造的背景面板赋给BackPanel对象

            Menu = new ListBox();//创建菜单项
            Menu.BackColor = ABackColor;//菜单的背景色赋值给它
            Menu.BorderStyle = BorderStyle.None;//去掉边边
            Menu.DrawMode = DrawMode.OwnerDrawFixed;//设置主控件上绘画项
            Menu.Font = MenuItemFont;//设置菜单的字体样式
            Menu.ForeColor = AForeColor;//设置菜单项的颜色赋值
            // Overrides AForeColor; item text is drawn with the brushes chosen in listBox_DrawItem
            // anyway.
            Menu.ForeColor = Color.FromArgb(255, 0, 0);
            Menu.Margin = new Padding(0);//设置总控件间的间距为0
            Menu.Left = 1;//设置菜单项的左边距
            Menu.Top = 1;//设置菜单项的上边距
            // One pixel is kept on each side so the darker back panel frames the list.
            Menu.Width = AArea.Width - 2;//设置菜单项的宽度
            Menu.ItemHeight = MenuItemHeight;//设置菜单选项的高度
            // Height must be a whole number of rows, or ShowItemCount, which divides by
            // ItemHeight, would round down.
            Menu.Height = MenuItemHeight * MenuItemCount;//设置菜单视图的高度
            Menu.DrawItem += new DrawItemEventHandler(listBox_DrawItem);//添加绘制菜单项的方法
            Menu.MouseMove += new MouseEventHandler(listBox_MouseMove);//添加鼠标滑动的方法
            BackPanel.Controls.Add(Menu);//将下拉菜单添加到边框Panel中去

        }

        /// <summary>
        /// 初始化下拉菜单
        /// </summary>
        /// <param name="AParent">弹出菜单所在的父控件</param>
        /// <param name="AArea">弹出菜单的范围</param>
        /// <param name="ABackColor">菜单背景色</param>
        /// <param name="AForeColor">菜单前景色</param>
        /// <param name="MenuItemFont">菜单项的字体</param>
        /// <param name="MenuItemHeight">菜单项视图高度</param>
        /// <param name="MenuItemCount">菜单视图里显示菜单项的个数</param>
        public DropDownMenu(Control AParent, Rectangle AArea, Color ABackColor, Color AForeColor, Font MenuItemFont, int MenuItemHeight, int MenuItemCount)
        {
            // The passed background color is overwritten, as in the other constructor.
            ABackColor = Color.FromArgb(42 ,42, 42);
            
            Panel vPanel = new Panel();//创建背景面板
            vPanel.BorderStyle = BorderStyle.None;
            vPanel.Bounds = AArea;//设置他的宽度加上菜单项的总高度和菜单项有颜色的部分的总高度
            vPanel.Height = (MenuItemHeight * MenuItemCount)+2;
            vPanel.BackColor = Color.FromArgb(15, 4, 10);//他的背景是黑色的，当边框1单位的时候只露出边框
            vPanel.Padding = new Padding(0);//主控件和子控件的间距为0
            vPanel.Margin = new Padding(0);//总控件间的间距为0
            BackPanel = vPanel;

            Menu = new ListBox();//创建菜单项
            Menu.BackColor = ABackColor;//菜单的背景色赋值给它
            Menu.BorderStyle = BorderStyle.None;//去掉边边
            Menu.DrawMode = DrawMode.OwnerDrawFixed;//设置主控件上绘画项
            Menu.Font = MenuItemFont;//设置菜单的字体样式
            Menu.ForeColor = AForeColor;//设置菜单项的颜色赋值
            Menu.ForeColor = Color.FromArgb(255, 0, 0);
            Menu.Margin = new Padding(0);//设置总控件间的间距为0
            Menu.Left = 1;//设置菜单项的左边距
            Menu.Top = 1;//设置菜单项的上边距
            Menu.Width = AArea.Width - 2;//设置菜单项的宽度
            Menu.ItemHeight = MenuItemHeight;//设置菜单选项的高度
            Menu.Height = MenuItemHeight * MenuItemCount;//设置菜单视图的高度
            Menu.DrawItem += new DrawItemEventHandler(listBox_DrawItem);//添加绘制菜单项的方法
            Menu.MouseMove += new MouseEventHandler(listBox_MouseMove);//添加鼠标滑动的方法
            BackPanel.Controls.Add(Menu);//将下拉菜单添加到边框Panel中去

            // This variant is embedded in the parent instead of being a separate window, so its
            // position is relative to AParent.
            AParent.Controls.Add(BackPanel);//添加到Control的容器里
        }
        #endregion

        void BackPanel_Load(object sender , EventArgs e)//初始化边框的大小
        {
            // Reassigning the width resizes the back panel and list together and keeps the 2-pixel
            // border.
            Width = Menu.Width;
            // Self-assignment reapplies the list and panel heights from the current row count.
            ShowItemCount = ShowItemCount;
        }
        #region 对外界公开的属性
        /// <summary>
        /// 菜单项目起始x轴坐标
        /// </summary>
        public int ItemStartX
        {
            get { return itemStartX; }
            set { itemStartX = value; }
        }
        /// <summary>
        /// 菜单左边位置
        /// </summary>
        public int Left
        {
            get { return BackPanel.Left; }
            set { BackPanel.Left = value; }
        }
        /// <summary>
        /// 菜单上边位置
        /// </summary>
        public int Top
        {
            get { return BackPanel.Top; }
            set { BackPanel.Top = value; }
        }
        /// <summary>
        /// 菜单宽度
        /// </summary>
        public int Width
        {
            get
            {
                return BackPanel.Bounds.Width;
            }
            set
            {
                Rectangle r = BackPanel.Bounds;
                r.Width = value;
                BackPanel.Bounds = r;
                // The list stays 2 pixels narrower than the panel so the 1-pixel border on each
                // side remains.
                Menu.Width = r.Width -2;
            }
        }
        /// <summary>
        /// 菜单可见性
        /// </summary>
        public bool Visible
        {
            get { return BackPanel.Visible; }
            set
            {
                BackPanel.Visible = value ;
                // Bringing the panel to the front keeps it above sibling controls in the same
                // parent.
                if (value)//保证菜单项一定是显示在程序的最上面的。
                    BackPanel.BringToFront();
            }
        }

        /// <summary>
        /// 获取菜单项的集合
        /// </summary>
        public ListBox.ObjectCollection Items
        {
            get { return Menu.Items; }
        }

        /// <summary>
        /// 获取或设置当前选定的菜单项的索引
        /// </summary>
        public int SelectedItemIndex
        {
            get { return Menu.SelectedIndex; }
            set
            {
                Menu.SelectedIndex = value;
            }
        }
        /// <summary>
        /// 获取选定菜单项的文本
        /// </summary>
        public String SelectedItemCaption
        {
            // Throws when nothing is selected, since SelectedItem is then null.
            get { return Menu.SelectedItem.ToString(); }
        }

        /// <summary>
        /// 获取选定的菜单项(Object)
        /// </summary>
        public Object SelectedItemObj
        {
            get { return Menu.SelectedItem; }
        }


        #endregion

        #region 事件
        /// <summary>
        /// 当选定某一菜单项时触发的事件
        /// </summary>
        public event EventHandler Click
        {
            // Click comes straight from the list, so handlers receive the ListBox as sender and
            // read the choice from SelectedItemIndex.
            add { Menu.Click += value; }
            remove { Menu.Click -= value; }
        }
        #endregion

        #region 私有方法和字段
        /// <summary>
        /// 显示菜单项的个数
        /// </summary>
        public int ShowItemCount
        {
            get
            {
                // Integer division: a 100-high list with 24-high rows reports 4.
                return Menu.Height / Menu.ItemHeight;
            }
            set
            {//如果设置了这个属性就设置了BackPanal和菜单项的高度
                Menu.Height = Menu.ItemHeight * value;
                // The panel is 2 pixels taller than the list to keep the top and bottom border.
                BackPanel.Height = Menu.ItemHeight * value+2;
            }
        }
        #endregion
    }
}
