/*
 * Shows a borderless, skinned dialog for choosing an effect kind from a drop-down and a named
 * effect of that kind from a list. From there the user can save, add, edit or delete that effect.
 * PutAllSetting is the shared refresh: the menu handler, the list handler and OnLoad all call it
 * to relabel the assign button, refill the list when the kind changes, and enable or disable Save,
 * Delete and Edit. Add and Edit only raise a flag on the current mode's lightData.changeUpdate and
 * close the dialog. Delete does its work in place, then saves and refreshes. Callers must set
 * SelEffItem, and IsCancelCycle if wanted, before the dialog is shown, because OnLoad reads both.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml;

using GARREVEX;
using App.Struct;

namespace App.Popup
{
    public class LightDlg : Form
    {
        /// <summary>
        /// Drag state: isFirst marks the first left-button move of a drag, when the anchor point is
        /// taken; toBlock makes every second move event be skipped.
        /// </summary>
        private bool isFirst = true;
        private bool toBlock = true;
        /// <summary>
        /// Anchor of the drag in client coordinates, taken on the first move with the left button
        /// down.
        /// </summary>
        private int firstMouseX;
        private int firstMouseY;
        private BitmapBtn m_CloseBtn = new BitmapBtn();
        private BitmapBtn m_BtnAssign = new BitmapBtn();
        private BitmapBtn m_BtnSave = new BitmapBtn();
        private BitmapBtn m_BtnCancel = new BitmapBtn();
        private BitmapBtn m_BtnAdd = new BitmapBtn();
        private BitmapBtn m_BtnDelete = new BitmapBtn();
        private BitmapBtn m_BtnEdit = new BitmapBtn();
        /// <summary>
        /// Built in LoadSkin at a rectangle read from the skin XML; it lists the effects of kind
        /// m_EffKind.
        /// </summary>
        private LightingPanel.EffectListBox m_EffList;
        /// <summary>
        /// Kind whose effects the list shows and whose localized name labels the assign button;
        /// PutAllSetting reads it.
        /// </summary>
        private EffectData.EffectModeKind m_EffKind;
        private EffectItem m_SelEffItem;
        /// <summary>
        /// The setter reads value.kind, so a null value throws; it also points m_EffKind at that
        /// kind so the list opens on the selected item's kind.
        /// </summary>
        public EffectItem SelEffItem { get {return m_SelEffItem;} set {m_SelEffItem = value; m_EffKind = m_SelEffItem.kind;}}

        private DropDownMenu ddmMenuSelect;
        /// <summary>
        /// When true, SetMenu leaves out the cycle kind and the kind whose value is 0, and OnLoad
        /// forces the breathing kind.
        /// </summary>
        public bool IsCancelCycle { get; set;}

        private IContainer components;

        public LightDlg()
        {
            // Skin loading happens here, but the menu is built later in OnLoad, after the caller
            // has had a chance to set IsCancelCycle.
            InitializeComponent();
            // set double buffering
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                         ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
            LoadSkin();
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;

            // Load fires on first show, after the caller's property setters, so OnLoad sees
            // SelEffItem and IsCancelCycle.
            this.Load += new EventHandler(OnLoad);
            // The form has no border, so dragging by MouseMove is the only way to move it; a
            // mouse-down anywhere on the form hides an open menu.
            this.MouseMove += Control_MouseMove;
            this.MouseDown += ClickAutoEvent;
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // The menu is sized from m_BtnAssign.Width, which exists only after LoadSkin has run
            // InitBtn.
            SetMenu();
            // StartPosition is Manual, so the dialog is centered by hand once it has a parent.
            CenterToParent();
            if(IsCancelCycle)
            {
                // This overrides whatever kind the SelEffItem setter stored.
                m_EffKind = EffectData.EffectModeKind.EffectModeBreathing;
            }
            // The first call fills the list, because the assign button's text cannot yet match a
            // localized mode name.
            PutAllSetting();
        }

        private void LoadSkin()
        {
            XmlDocument xmlSkin = Main_Control.g_Setting.xmlSkinSet;
            string sSkins = Main_Control.g_Setting.CurrentLangFolder + @"Skins\";
            Bitmap bmpNormal = PublicObj.GetImageFile("root/LIGHTING_DLG/NORMAL", xmlSkin, sSkins);
            Bitmap bmpOver = PublicObj.GetImageFile("root/LIGHTING_DLG/OVER", xmlSkin, sSkins);
            Bitmap bmpDown = PublicObj.GetImageFile("root/LIGHTING_DLG/DOWN", xmlSkin, sSkins);
            Bitmap bmpDisable = PublicObj.GetImageFile("root/LIGHTING_DLG/DISABLE", xmlSkin, sSkins);
            Bitmap bmpMask = PublicObj.GetImageFile("root/LIGHTING_DLG/MASK", xmlSkin, sSkins);
            // The mask bitmap defines the window region, so the form's outline follows the skin
            // rather than the rectangle.
            BitmapRegion.CreateControlRegion(this, bmpNormal, bmpMask);

            // One ButtonInfo is shared by all seven buttons; only btnStr changes between InitBtn
            // calls, and it names the child node of root/LIGHTING_DLG for each button.
            ButtonInfo info = new ButtonInfo(bmpNormal, bmpOver, bmpDown, bmpDisable, bmpDown, null);
            XmlDocument xmlSet = Main_Control.g_Setting.xmlBtnSet;
            info.xmlNode = xmlSet.SelectSingleNode("root/LIGHTING_DLG");
            info.clickCallback = Btn_MouseClick;
            info.btnStr = "BUTTON_CLOSE";
            m_CloseBtn.InitBtn(info, this);
            info.btnStr = "BUTTON_ASSIGN";
            m_BtnAssign.InitBtn(info, this);
            m_BtnAssign.Font = new Font("Calibri", 10);
            info.btnStr = "BUTTON_SAVE";
            m_BtnSave.InitBtn(info, this);
            info.btnStr = "BUTTON_CANCEL";
            m_BtnCancel.InitBtn(info, this);
            info.btnStr = "BUTTON_ADD";
            m_BtnAdd.InitBtn(info, this);
            info.btnStr = "BUTTON_DELETE";
            m_BtnDelete.InitBtn(info, this);
            info.btnStr = "BUTTON_EDIT";
            m_BtnEdit.InitBtn(info, this);
            //set list
            XmlNode set = info.xmlNode.SelectSingleNode("LIST_EFFECT");
            // The LIST_EFFECT node's text is turned into the list's bounds by StringToPos.
            Rectangle rect = BitmapBtn.StringToPos(set.InnerText);
            m_EffList = new LightingPanel.EffectListBox(this, rect);
            m_EffList.SelectedValueChanged += new EventHandler(OnListSelectedValueChanged);
        }
        private void SetMenu()
        {
            Font ft = new Font(this.Font.Name, 9, FontStyle.Regular);
            // The drop-down is as wide as the assign button and is placed later, in screen
            // coordinates, just below it.
            ddmMenuSelect = new DropDownMenu(new Rectangle(0, 0, m_BtnAssign.Width, 100), Color.FromArgb(42, 42, 42), Color.FromArgb(255, 0, 0), ft, 19, 10);
            ddmMenuSelect.ItemStartX = 4;
            ddmMenuSelect.Click += new EventHandler(OnMenuSelect_Click);
            XmlDocument xml = Main_Control.g_Setting.xmlString;
            XmlNode modeNames = xml.SelectSingleNode("root/LIGHT_MODE");
            ddmMenuSelect.Items.Clear();
            // One entry is added for each EffectModeKind. Its text comes from root/LIGHT_MODE
            // under the name GetEffectModeName returns, so a missing node throws at
            // node.InnerText.
            foreach (EffectData.EffectModeKind val in Enum.GetValues(typeof(EffectData.EffectModeKind)))
            {
                if ((IsCancelCycle) && (val == EffectData.EffectModeKind.EffectModeCycle || (int)val == 0))
                {
                    continue;
                }
                string sName = LightingPanel.GetEffectModeName(val);
                XmlNode node = modeNames.SelectSingleNode(sName);
                ListItem item = new ListItem
                {
                    name = node.InnerText,
                    value = Convert.ToInt32(val),
                };
                ddmMenuSelect.Items.Add(item);
            }
            // The visible item count matches the number of entries added.
            ddmMenuSelect.ShowItemCount = ddmMenuSelect.Items.Count;
        }
        // deal event
        private void ClickAutoEvent(object sender, EventArgs e)
        {
            // A click on the form's own surface closes an open menu without choosing an item.
            if (ddmMenuSelect.Visible)
            {
                ddmMenuSelect.Visible = false;
            }
        }
        private void OnMenuSelect_Click(object sender, EventArgs e)
        {
            object obj = ddmMenuSelect.SelectedItemObj;
            if (obj is ListItem)
            {
                ListItem item = obj as ListItem;
                // PutAllSetting then relabels the button and refills the list for the new kind.
                m_EffKind = (EffectData.EffectModeKind)item.value;
                PutAllSetting();
                ModeData currMode = Main_Control.g_Setting.currentModeData;
                LightingData lightData = currMode.lightData;
                FileManage fileManage = Main_Control.g_Setting.m_CycleManage;
                // fileManage starts as the cycle file set. Only the cycle and breathing kinds
                // change it and set the tab index; other kinds keep the cycle set and leave the
                // tab index alone.
                switch (m_EffKind.ToString())
                {
                    case "EffectModeCycle":
                        fileManage = Main_Control.g_Setting.m_CycleManage;
                        lightData.changeUpdate.m_BtnTabIndex = 1;
                        break;
                    case "EffectModeBreathing":
                        fileManage = Main_Control.g_Setting.m_BreathingManage;
                        lightData.changeUpdate.m_BtnTabIndex = 0;
                        break;

                }
                // If the current selection belongs to another kind or has no name, the first entry
                // of the refilled list becomes the selection and the Save, Delete and Edit state
                // is recomputed from it.
                if (SelEffItem.kind != m_EffKind  || SelEffItem.name == null)
                {
                    m_EffList.SelectedIndex = 0;
                    EffectItem effitem = (EffectItem)m_EffList.SelectedItem;
                    if (effitem != null)
                    {

                        m_SelEffItem = effitem;
                        PutAllSetting();
                        switch (effitem.kind.ToString())
                        {
                            case "EffectModeCycle":
                                fileManage = Main_Control.g_Setting.m_CycleManage;
                                break;
                            case "EffectModeBreathing":
                                fileManage = Main_Control.g_Setting.m_BreathingManage;
                                break;

                        }
                    }
                }
                else
                {
                    m_BtnDelete.IsDisabled = false;
                    m_BtnEdit.IsDisabled = false;
                }
                // Delete stays disabled while the chosen kind's file set holds exactly one file,
                // so the last effect cannot be removed.
                if (fileManage.fileList.Count == 1)
                {
                    m_BtnDelete.IsDisabled = true;
                }
            }
            ddmMenuSelect.Visible = false;
        }
        private void OnListSelectedValueChanged(object sender, EventArgs e)
        {
            // The selection follows the clicked item. PutAllSetting then sets the button state
            // from whether the item has a name, and the checks below adjust it.
            if (sender == m_EffList)
            {
                EffectItem effitem = (EffectItem)m_EffList.SelectedItem;
                if (effitem != null)
                {
                    m_SelEffItem = effitem;
                    PutAllSetting();
                    FileManage fileManage = Main_Control.g_Setting.m_CycleManage;
                    switch (effitem.kind.ToString())
                    {
                        case "EffectModeCycle":
                            fileManage = Main_Control.g_Setting.m_CycleManage;
                            break;
                        case "EffectModeBreathing":
                            fileManage = Main_Control.g_Setting.m_BreathingManage;
                            break;
                    }
                    // Same last-file rule as in the menu handler: with a single file, Delete is
                    // disabled.
                    if (fileManage.fileList.Count == 1)
                    {
                        m_BtnDelete.IsDisabled = true;
                    }
                    else
                    {
                        if (SelEffItem == null)
                        {
                            m_BtnDelete.IsDisabled = true;
                            m_BtnEdit.IsDisabled = true;
                        }
                        else
                        { 
                            m_BtnDelete.IsDisabled = false;
                            m_BtnEdit.IsDisabled = false;
                        }
                        
                    }
                }
            }
        }
        private void Btn_MouseClick(object sender, MouseEventArgs e)
        {
            if (sender == m_CloseBtn)
            {
                this.Close();
            }
            else if (sender == m_BtnSave)
            {
                // Only Save returns OK; Close and Cancel close without setting a result.
                DialogResult = DialogResult.OK;
                ddmMenuSelect.Visible = false;
                this.Close();
            }
            else if (sender == m_BtnCancel)
            {
                ddmMenuSelect.Visible = false;
                this.Close();
            }
            else if (sender == m_BtnAssign)
            {
                // The assign button toggles the menu: a second click hides it.
                if (ddmMenuSelect.Visible)
                {
                    ddmMenuSelect.Visible = false;
                    return;
                }
                Rectangle rec = new Rectangle(m_BtnAssign.Left, m_BtnAssign.Top, m_BtnAssign.Width, m_BtnAssign.Height);
                // The button rectangle is converted to screen coordinates because the menu is
                // placed on screen. For example, a 100×24 button at client (20,30) with the client
                // origin at screen (400,300) puts the menu at (420,354).
                rec = this.RectangleToScreen(rec);
                ddmMenuSelect.Left = rec.Left;
                ddmMenuSelect.Top = rec.Top + rec.Height;
                ddmMenuSelect.Visible = true;
            }
            else if (sender == m_BtnAdd)
            {
                ModeData currMode = Main_Control.g_Setting.currentModeData;
                LightingData lightData = currMode.lightData;
                // The dialog adds nothing itself; it raises the Add flag on the current mode and
                // closes.
                lightData.changeUpdate.Add = true;

                this.Close();
            }
            else if (sender == m_BtnDelete)
            {
                ModeData currMode = Main_Control.g_Setting.currentModeData;
                // Breathing is the fallback file set for kinds the switch below does not name.
                FileManage fileManage = Main_Control.g_Setting.m_BreathingManage;
                LightingData lightData = currMode.lightData;
                string currName = SelEffItem.name;
                // An effect used by any of the mouse_lighting_num lighting keys, matched by name,
                // is not deleted, and no message is shown.
                for (int ii = 0; ii < CommDefine.mouse_lighting_num; ii++)
                {
                    if(currName == lightData.mouselightingkeys[ii].effectname)
                    {
                        return;
                    }
                }
                if(currName != "")
                {
                    WarnPopDlg pop = new WarnPopDlg("DELETE_WARN_DLG");
                    if (pop.ShowDialog(this) == DialogResult.OK)
                    {
                        lightData.changeUpdate.Delete = true;
                        switch (SelEffItem.kind.ToString())
                        {
                            case "EffectModeCycle":
                                fileManage = Main_Control.g_Setting.m_CycleManage;
                                lightData.changeUpdate.m_BtnTabIndex = 1;
                                break;
                            case "EffectModeBreathing":
                                fileManage = Main_Control.g_Setting.m_BreathingManage;
                                lightData.changeUpdate.m_BtnTabIndex = 0;
                                break;
                        }
                        // DelFile returns -1 when nothing is removed. Otherwise the returned index
                        // names the effect the mode falls back to, the list drops the row, and the
                        // selection becomes an empty item of the current kind.
                        int num =fileManage.DelFile(currName);
                        int selIndex = m_EffList.SelectedIndex;
                        if (num != -1)
                        {
                            lightData.effItem.name = fileManage.GetNameByIndex(num);
                            m_EffList.Items.RemoveAt(selIndex);
                            m_EffList.ClearSelected();
                            m_SelEffItem = new EffectItem();
                            m_SelEffItem.kind = this.m_EffKind;
                            
                        }
                        bool effectChanged = false;
                        // VerifyEffectItem reports whether the mode's effect item changed. An
                        // empty name after a change turns the mode to EffectLighting, and the mode
                        // is saved only when something changed.
                        effectChanged = currMode.VerifyEffectItem(ref lightData.effItem);
                        if (effectChanged && lightData.effItem.name == "")
                        {
                            lightData.lightKind = LightingData.LightKind.EffectLighting;
                        }
                        if (effectChanged)
                        {
                            currMode.Save();
                        }
                        // m_BtnTabIndex was set in the switch above, with 0 for breathing and 1
                        // for cycle, so this clears the name shown on that tab. The Effect tab
                        // exists only once it has been opened; it reads the files when built.
                        if (Main_Control.hid.m_MainUI.pnlEffect != null)
                        {
                            Main_Control.hid.m_MainUI.pnlEffect.m_SwitchName[Main_Control.hid.m_MainUI.pnlEffect.m_BtnTab[lightData.changeUpdate.m_BtnTabIndex]] = string.Empty;
                            Main_Control.hid.m_MainUI.pnlEffect.m_BtnName.Text = string.Empty;
                            Main_Control.hid.m_MainUI.pnlEffect.RefreshDoc();
                            Main_Control.hid.m_MainUI.pnlEffect.RefreshBtnStatus();
                        }
                        Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT));
                        Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
                        // Delete is true only while the delete and the refreshes above run.
                        lightData.changeUpdate.Delete = false;
                    }
                }
            }
            else if (sender == m_BtnEdit)
            {
                ModeData currMode = Main_Control.g_Setting.currentModeData;
                LightingData lightData = currMode.lightData;
                lightData.changeUpdate.Edit = true;
                this.Close();
            }
        }
        /// <summary>
        /// The assign button's text is used as a cache key: the list is cleared and refilled only
        /// when the localized mode name differs from the current label.
        /// </summary>
        public void PutAllSetting()
        {
            ModeData modData = Main_Control.g_Setting.currentModeData;
            XmlDocument xml = Main_Control.g_Setting.xmlString;
            XmlNode modeNames = xml.SelectSingleNode("root/LIGHT_MODE");
            string sName = LightingPanel.GetEffectModeName(m_EffKind);
            sName = modeNames.SelectSingleNode(sName).InnerText;
            if (m_BtnAssign.Text != sName)
            {
                m_BtnAssign.Text = sName;
                m_EffList.Items.Clear();
                LightingPanel.FillEffectList(m_EffList, m_EffKind, m_SelEffItem);
            }
            // Save, Delete and Edit are enabled only when the selected item exists and has a
            // non-empty name.
            bool noNamedEffect = false;
            if(m_SelEffItem == null)
            {
                noNamedEffect = true;
            }
            else if (String.IsNullOrEmpty(m_SelEffItem.name))
            {
                noNamedEffect = true;
            }
            else if (m_SelEffItem.name == "")
            {
                noNamedEffect = true;
            }
            m_BtnSave.IsDisabled = noNamedEffect;
            m_BtnDelete.IsDisabled = noNamedEffect;
            m_BtnEdit.IsDisabled = noNamedEffect;
        }
        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            // Once the anchor is set, each applied event moves the form by the pointer's offset
            // from the anchor. For example, anchor X 10 and e.X 15 move it 5 pixels right.
            // Releasing the button re-arms isFirst.
            if (e.Button == MouseButtons.Left)
            {
                if (isFirst)
                {
                    isFirst = false;
                    firstMouseX = e.X;
                    firstMouseY = e.Y;
                }
                else
                {
                    if (!toBlock)
                    {
                        this.Location = new Point(Location.X + e.X - firstMouseX, Location.Y + e.Y - firstMouseY);
                    }
                    // Flipping toBlock means only every second move event moves the form.
                    toBlock = !toBlock;
                }
            }
            else
            {
                isFirst = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a borderless 282×255 client area; the skin region set in LoadSkin gives the window
        /// its visible shape.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(282, 255);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "LightDlg";
            this.Text = "LightDlg";
            this.ResumeLayout(false);
        }
    }
}
