using System;
using System.Windows.Forms;
using App.Properties;
using System.Drawing;

namespace App.Hid
{
    /// <summary>
    /// 创建系统托盘应用程序
    /// </summary>
    public class SysTrayApp
    {
        /// <summary>
        /// 托盘单击事件的类型
        /// TRAY_OPEN	单击标准托盘项
        /// TRAY_EXIT	单击退出菜单
        /// </summary>
        public enum TRAY_CLICK
        {
            TRAY_OPEN = 0,
            TRAY_EXIT
        }

        /// <summary>
        /// 托盘单击委托事件的格式
        /// iOption	单击的事件标示符
        /// </summary>
        public delegate void OnSysTrayClick(TRAY_CLICK iOption);
        /// <summary>
        /// 托盘单击的委托事件
        /// </summary>
        public OnSysTrayClick CallbackOnSysTrayClick;

        /// <summary>
        /// 托盘上的图标
        /// </summary>
        private NotifyIcon trayIcon;

        /// <summary>
        /// 托盘右键菜单
        /// </summary>
        private ContextMenu trayMenu;

        /// <summary>
        /// 构造函数
        /// 负责初始化对象
        /// </summary>
        /// <param name="icon">程序托盘上显示的图标</param>
        public SysTrayApp(Icon icon)
        {
            // The settings document must already be loaded and hold root/TRAY_ICON with OPEN, EXIT
            // and NAME children; a missing node leaves a null and the next member access throws.
            System.Xml.XmlDocument xDoc = Main_Control.g_Setting.xmlString;
            System.Xml.XmlNode xTreeNode;
            xTreeNode = xDoc.SelectSingleNode("root/TRAY_ICON");  //选择托盘设置节点
            //载入XML文件，取得相关设定值。
            trayMenu = new ContextMenu();
            System.Xml.XmlNode m;
            m = xTreeNode.SelectSingleNode("OPEN");
            // Menu order is fixed here: the open entry first, the exit entry second.
            trayMenu.MenuItems.Add(m.InnerText, OnOpen);
            m = xTreeNode.SelectSingleNode("EXIT");
            trayMenu.MenuItems.Add(m.InnerText, OnExit);
            m = xTreeNode.SelectSingleNode("NAME");
            // Create a tray icon with the given icon.
            trayIcon = new NotifyIcon();
            // NotifyIcon.Text is limited by Windows Forms to 63 characters, so a longer NAME value
            // throws when assigned.
            trayIcon.Text = m.InnerText;
            trayIcon.Icon = icon;

            // Add menu to tray icon.
            trayIcon.DoubleClick += OnOpen;
            trayIcon.ContextMenu = trayMenu;
        }

        /// <summary>
        /// 析构函数
        /// 负责释放内存
        /// </summary>
        ~SysTrayApp()
        {
            // Runs on the finalizer thread, so the icon may linger in the tray until collection
            // unless the host hides it earlier.
            trayIcon.Dispose();
        }

        #region 公共属性
        /// <summary>
        /// SysTrayApp的可见性属性
        /// </summary>
        public bool Visible
        {
            set
            {
                trayIcon.Visible = value;
            }
            get
            {
                return trayIcon.Visible;
            }
        }
        #endregion

        #region 私有函数
        /// <summary>
        /// 标准托盘项的Click事件
        /// </summary>
        /// <param name="sender">触发此事件的对象</param>
        /// <param name="e">不包含事件数据的空值</param>
        private void OnOpen(object sender, EventArgs e)
        {
            // With no callback assigned, clicks are silently ignored.
            if (CallbackOnSysTrayClick != null)
            {
                CallbackOnSysTrayClick(TRAY_CLICK.TRAY_OPEN);
            }
        }

        /// <summary>
        /// 退出菜单的Click事件
        /// </summary>
        /// <param name="sender">触发此事件的对象</param>
        /// <param name="e">不包含事件数据的空值</param>
        private void OnExit(object sender, EventArgs e)
        {
            if (CallbackOnSysTrayClick != null)
            {
                CallbackOnSysTrayClick(TRAY_CLICK.TRAY_EXIT);
            }
        }
        #endregion
    }
}
