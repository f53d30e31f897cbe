/*
 * Builds a button-customization panel from a language-specific layout XML and lets the user assign
 * a function to each mouse button of the current mode. Each button has a clickable label plus A, B
 * and C overlay labels, all matched to array slots by their XML names. Hover handlers swap overlay
 * images, and the C overlay shows the icon of the assigned function. A click opens KeyAssign on a
 * copy of the button's key. An accepted result is written into the mode data, saved, and broadcast
 * as MSG_REFRESH_CUSTOMIZE, which PutAllSetting turns back into redrawn buttons. After every
 * dialog, LockMouseLeftKey warns when no button is left as a left click.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using GARREVEX;
using App.Struct;
using App.Popup;

namespace App
{
    public class CustomizePanel : Panel
    {
        /// <summary>
        /// Container that receives the generated labels. CreateControlsFromXml sets it to the panel
        /// itself if nothing was assigned before its first call.
        /// </summary>
        public Control TargetParent;
        /// <summary>
        /// The four label arrays are indexed 0 to MOUSE_NORMAL_NUM-1 and filled by name from the
        /// layout XML. Button{n} is the clickable button and Button{n}A/B/C are disabled overlays
        /// drawn with it. A name missing from the XML leaves a null entry.
        /// </summary>
        FelineLabel[] lblCustomizeButton = new FelineLabel[CommDefine.MOUSE_NORMAL_NUM];
        FelineLabel[] lblCustomizeButtonA = new FelineLabel[CommDefine.MOUSE_NORMAL_NUM];
        FelineLabel[] lblCustomizeButtonB = new FelineLabel[CommDefine.MOUSE_NORMAL_NUM];
        FelineLabel[] lblCustomizeButtonC = new FelineLabel[CommDefine.MOUSE_NORMAL_NUM];
        /// <summary>
        /// True when the button holds a non-default function. ShowAssignDialogBox and PutAllSetting
        /// copy it into custData.btncheck, which decides whether the pressed image is shown.
        /// </summary>
        public bool[] SettingMouseButtonCheck = new bool[CommDefine.MOUSE_NORMAL_NUM];
        /// <summary>
        /// Read once at construction. The panel keeps this reference, so all edits and saves go to
        /// that object.
        /// </summary>
        private ModeData modeData = Main_Control.g_Setting.currentModeData;
        // The factory layout: a button at its default has the function it has there.
        private ModeData defaultMode = new ModeData();
        private MouseKey key = new MouseKey();
        public Feline feline = new Feline();
        FelineLabel SwapMouseOSButton;

        /// <summary>
        /// Index of the button being edited. lblCustomizeButton_Click sets it before
        /// ShowAssignDialogBox reads it.
        /// </summary>
        int m_iSelectBtn;
        /// <summary>
        /// The key taken from the mode data for the button being edited, later replaced by the
        /// dialog's result.
        /// </summary>
        BtnKey btnKey;

        /// <summary>
        /// Loads CustomizeSetting.xml from the current language folder into feline.XmlSetting. It
        /// then passes the panel's normal-state bitmap to BitmapRegion.CreateControlRegion and
        /// builds all labels from the document root. The label arrays stay empty until this has
        /// run.
        /// </summary>
        public CustomizePanel()
        {
            string CurrentLangFolder = Main_Control.g_Setting.CurrentLangFolder;
            feline.XmlSetting.Load(CurrentLangFolder + "CustomizeSetting.xml");
            Bitmap bmpPanel = feline.GetImageFile("MainForm/Picture/Normal/File");
            Bitmap bmpPanelMouseOver = feline.GetImageFile("MainForm/Picture/MouseOver/File");
            BitmapRegion.CreateControlRegion(this, bmpPanel);
            CreateControlsFromXml(feline.XmlSetting.DocumentElement);
        }

        private void LockMouseLeftKey()
        {

            int KeyIndex;
            int iDefaultCount = 0;
            // No button resolves to a mouse key named CLICK.
            if (LeftClickKeyCount(out KeyIndex) < 1)
            {
                for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                {
                    if (modeData.mousenormalkeys[i] is DefaultKey)
                    {
                        iDefaultCount++;
                    }
                }
                // An all-default layout passes without a warning. Any other layout with no click
                // button gets the WarningLeftClick dialog.
                if (iDefaultCount != CommDefine.MOUSE_NORMAL_NUM)
                {
                    WarningLeftClick warnDlg = new WarningLeftClick();
                    // Restores the pressed image of checked buttons before the modal dialog opens,
                    // so the panel behind it shows the current state.
                    for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                        if (modeData.custData.btncheck[i])
                            lblCustomizeButton[i].Image = lblCustomizeButton[i].BmpMouseDown;
                    warnDlg.ShowDialog(this);
                    warnDlg.Dispose();
                    return;
                }
            }
            else
            {
                for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                    if (modeData.custData.btncheck[i])
                        lblCustomizeButton[i].Image = lblCustomizeButton[i].BmpMouseDown;
            }
        }

        /// <summary>
        /// Counts buttons whose MouseKey (the factory layout's, for a button at its default) is
        /// named "CLICK", and returns the first such index in KeyIndex, or -1 if there is none.
        /// </summary>
        public int LeftClickKeyCount(out int KeyIndex)
        {
            int count = 0;
            KeyIndex = -1;

            string defMouseVal = "";

            for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
            {
                BtnKey curKey = modeData.mousenormalkeys[i] is DefaultKey ? defaultMode.mousenormalkeys[i]
                    : modeData.mousenormalkeys[i];
                if (btnKey != null)
                    if (curKey is MouseKey)
                    {
                        defMouseVal = curKey.GetName();
                        if (defMouseVal == "CLICK")
                        {
                            count += 1;

                            // Only the first match is reported. For example, CLICK on the third
                            // and sixth buttons returns 2 with KeyIndex 2.
                            if (KeyIndex == -1)
                                KeyIndex = i;
                        }
                    }
            }
            return count;
        }

        public void CreateControlsFromXml(XmlNode node)
        {
            if (TargetParent == null) TargetParent = this;
            foreach (XmlNode xn1 in node.ChildNodes)
            {
                // Only Label elements become controls; any other element is skipped together with
                // its children.
                if (xn1.Name == "Label")
                {
                    FelineLabel lab = new FelineLabel(xn1, feline);
                    XmlElement xe = (XmlElement)xn1;

                    // Each label's Name is tested against every pattern, and names compare
                    // exactly, so Button1 matches neither Button10 nor Button1A. The A, B and C
                    // labels are disabled so they only display images.
                    for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                    {
                        string ButtonA = string.Format("Button{0}A", (i + 1).ToString());
                        if (xe.GetAttribute("Name") == ButtonA)
                        {
                            lblCustomizeButtonA[i] = lab;
                            lab.IsDisabled = true;
                        }
                    }

                    for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                    {
                        string ButtonB = string.Format("Button{0}B", (i + 1).ToString());
                        if (xe.GetAttribute("Name") == ButtonB)
                        {
                            lblCustomizeButtonB[i] = lab;
                            lab.IsDisabled = true;
                        }
                    }

                    for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                    {
                        string ButtonC = string.Format("Button{0}C", (i + 1).ToString());
                        if (xe.GetAttribute("Name") == ButtonC)
                        {
                            lblCustomizeButtonC[i] = lab;
                            lab.IsDisabled = true;
                        }
                    }

                    // Clickable buttons get hover, click and paint handlers, and each handler
                    // finds the index again by searching lblCustomizeButton.
                    for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                    {
                        string Button = string.Format("Button{0}", (i + 1).ToString());
                        if (xe.GetAttribute("Name") == Button)
                        {
                            lblCustomizeButton[i] = lab;
                            lblCustomizeButton[i].MouseEnter += new EventHandler(lblCustomizeButton_MouseEnter);
                            lblCustomizeButton[i].MouseLeave += new EventHandler(lblCustomizeButton_MouseLeave);
                            lab.Click += new EventHandler(lblCustomizeButton_Click);
                            lab.Paint += new PaintEventHandler(lblCustomizeButton_Paint);
                        }
                    }

                    if (xe.GetAttribute("Name") == "SwapMouse")
                    {
                        SwapMouseOSButton = lab;
                        SwapMouseOSButton.Click += new EventHandler(SwapMouseButton_Click);
                    }

                    // Every Label is added to TargetParent, whether or not its name matched a
                    // pattern.
                    TargetParent.Controls.Add(lab);

                    // Child labels are built with the same rules and added to TargetParent as
                    // well, not nested inside this label.
                    if (xn1.HasChildNodes)
                        CreateControlsFromXml(xn1);
                }
            }
        }

        /// <summary>
        /// Finds the clicked label's position in lblCustomizeButton and stores it in m_iSelectBtn
        /// before opening the dialog that reads it.
        /// </summary>
        void lblCustomizeButton_Click(object sender, EventArgs e)
        {
            int iSelect = 0;
            foreach (FelineLabel label in lblCustomizeButton)
            {
                if (sender == label)
                {
                    m_iSelectBtn = iSelect;
                    ShowAssignDialogBox(label);
                    return;
                }
                iSelect++;
            }
        }

        /// <summary>
        /// Painting any button re-applies the pressed image to every checked button, keeping that
        /// image in place after other handlers swap Image.
        /// </summary>
        void lblCustomizeButton_Paint(object sender, PaintEventArgs e)
        {
            for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
            {
                if (modeData.custData.btncheck[i])
                    lblCustomizeButton[i].Image = lblCustomizeButton[i].BmpMouseDown;
            }
        }

        /// <summary>
        /// On hover, the A and B overlays switch to their hover images and the C overlay shows the
        /// icon for the button's current function, looked up by its base name.
        /// </summary>
        void lblCustomizeButton_MouseEnter(object sender, EventArgs e)
        {
            FelineLabel label = (sender as FelineLabel);
            int i = 0;
            foreach (FelineLabel item in lblCustomizeButton)
            {
                if (label == item)
                {
                    if (modeData.custData.btncheck[i])
                        lblCustomizeButton[i].Image = lblCustomizeButton[i].BmpMouseDown;
                    lblCustomizeButtonA[i].Image = lblCustomizeButtonA[i].BmpMouseOver;
                    lblCustomizeButtonB[i].Image = lblCustomizeButtonB[i].BmpMouseOver;

                    String Func = modeData.mousenormalkeys[i].GetBaseName();
                    LoadKeyFunc(Func, i);

                    break;
                }
                i++;
            }
        }

        /// <summary>
        /// Undoes the hover: A, B and C return to their normal images, while a checked button keeps
        /// its pressed image.
        /// </summary>
        void lblCustomizeButton_MouseLeave(object sender, EventArgs e)
        {
            FelineLabel label = (sender as FelineLabel);
            int i = 0;
            foreach (FelineLabel item in lblCustomizeButton)
            {
                if (label == item)
                {
                    if (modeData.custData.btncheck[i])
                        lblCustomizeButton[i].Image = lblCustomizeButton[i].BmpMouseDown;
                    lblCustomizeButtonA[i].Image = lblCustomizeButtonA[i].BmpNormal;
                    lblCustomizeButtonB[i].Image = lblCustomizeButtonB[i].BmpNormal;
                    lblCustomizeButtonC[i].Image = lblCustomizeButtonC[i].BmpNormal;

                    break;
                }
                i++;
            }
        }

        /// <summary>
        /// Flips left-hand mode in the mode data and mirrors it on the toggle. It then sends the
        /// new state through Main_Control.hid and saves the mode at once.
        /// </summary>
        void SwapMouseButton_Click(object sender, EventArgs e)
        {
            CustomizeData cdata = modeData.custData;

            cdata.enableLeftHandMode = !cdata.enableLeftHandMode;
            SwapMouseOSButton.IsSelected = cdata.enableLeftHandMode;

            Main_Control.hid.SetOSLeftHandMode(cdata.enableLeftHandMode);

            //save
            modeData.Save();
        }

        /// <summary>
        /// Opens KeyAssign just below the clicked label, using the label's bounds converted to
        /// screen coordinates. The dialog edits a clone of the button's key, so closing it without
        /// OK leaves the stored key untouched.
        /// </summary>
        public void ShowAssignDialogBox(Label lab)
        {
            Rectangle rect = new Rectangle(lab.Left, lab.Top, lab.Width, lab.Height);
            rect = this.RectangleToScreen(rect);

            KeyAssign assignDlg = new KeyAssign();
            assignDlg.Left = rect.Left;
            assignDlg.Top = rect.Top + rect.Height;

            ProfileData proData = Main_Control.g_Setting.profileData;
            // Sets the target of modeData.Save to the current profile's .xml file before any save
            // below.
            modeData.FullFilePathName = proData.ProfilePath + proData.CurProfileName + ".xml";

            int iChoice;
            if (m_iSelectBtn < CommDefine.MOUSE_NORMAL_NUM)
            {
                btnKey = modeData.mousenormalkeys[m_iSelectBtn];
            }
            else
            {
                iChoice = m_iSelectBtn - CommDefine.MOUSE_NORMAL_NUM;
                btnKey = modeData.mousenormalkeys[iChoice];
            }

            // The dialog shows the A overlay's hover image as its button picture.
            assignDlg.BmpKeyPic = lblCustomizeButtonA[m_iSelectBtn].BmpMouseOver;
            assignDlg.funcKey = btnKey.Clone();

            CustomizeData cusData = modeData.custData;
            if (assignDlg.ShowDialog(this) == DialogResult.OK)
            {
                //change the mouse function
                btnKey = assignDlg.funcKey;

                if (m_iSelectBtn < CommDefine.MOUSE_NORMAL_NUM)
                {
                    //===chages keyboard key ==============
                    if (btnKey is KeyboardKey)
                    {
                        string scFunction = "root/KEYBOARD/BUTTON_" + (m_iSelectBtn + 1).ToString() + "/KEYCODE";
                        XmlDocument doc = Main_Control.g_Setting.xmlKeyboardBtn;
                        int scanCode = PublicObj.GetXmlValueInt(scFunction, doc);

                    }
                    //=============end==============
                    modeData.mousenormalkeys[m_iSelectBtn] = btnKey;
                }
                else
                {
                    iChoice = m_iSelectBtn - CommDefine.MOUSE_NORMAL_NUM;

                    modeData.mousenormalkeys[iChoice] = btnKey;
                }

                // A DefaultKey puts the button back at its factory function, so the button is
                // unchecked and drawn normal; any other key checks it.
                if (btnKey is DefaultKey)
                {
                    // icon select
                    lblCustomizeButton[m_iSelectBtn].Image = lblCustomizeButton[m_iSelectBtn].BmpNormal;
                    SettingMouseButtonCheck[m_iSelectBtn] = false;
                }
                else
                {
                    // icon select
                    lblCustomizeButton[m_iSelectBtn].Image = lblCustomizeButton[m_iSelectBtn].BmpMouseDown;
                    SettingMouseButtonCheck[m_iSelectBtn] = true;
                }

                // mouse record
                CustomizeData btnCheck = modeData.custData;
                // The check flag goes into custData before Save so it persists with the mode. Then
                // MSG_REFRESH_CUSTOMIZE goes out through g_Setting.RefreshData, a message
                // PutAllSetting handles.
                btnCheck.btncheck[m_iSelectBtn] = SettingMouseButtonCheck[m_iSelectBtn];
                //charge update modedata
                modeData.Save();
                Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_CUSTOMIZE));
            }
            else if (cusData.changeUpdate.Add || cusData.changeUpdate.Edit)
            {
                // Reached when the dialog closed without OK while asking to add or edit a macro or
                // text. The returned key is used only to open that item in the macro panel and is
                // not stored in the mode.
                btnKey = assignDlg.funcKey;

                if (btnKey is MacroKey)
                {
                    MacroKey tmpKey = btnKey as MacroKey;
                    Main_Control.hid.m_MainUI.SwitchTab(Main_Control.hid.m_MainUI.m_MacroBtn);
                    Main_Control.hid.m_MainUI.pnlMacro.SwitchTab(Main_Control.hid.m_MainUI.pnlMacro.m_BtnMacro);
                    Main_Control.hid.m_MainUI.pnlMacro.m_BtnName.Text = tmpKey.macroName;
                    Main_Control.hid.m_MainUI.pnlMacro.RefreshMacro();
                    Main_Control.hid.m_MainUI.pnlMacro.RefreshBtnStatus();
                    Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));
                    // Both flags are cleared here, so a later cancelled dialog jumps to the macro
                    // panel only if they are set again.
                    cusData.changeUpdate.Add = false;
                    cusData.changeUpdate.Edit = false;
                }
                else if (btnKey is TextKey)
                {
                    TextKey tmpKey = btnKey as TextKey;
                    Main_Control.hid.m_MainUI.SwitchTab(Main_Control.hid.m_MainUI.m_MacroBtn);
                    Main_Control.hid.m_MainUI.pnlMacro.SwitchTab(Main_Control.hid.m_MainUI.pnlMacro.m_BtnText);
                    Main_Control.hid.m_MainUI.pnlMacro.m_BtnTxtName.Text = tmpKey.textName;
                    Main_Control.hid.m_MainUI.pnlMacro.RefreshText();
                    Main_Control.hid.m_MainUI.pnlMacro.RefreshTxtBtnStatus();
                    Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));
                    cusData.changeUpdate.Add = false;
                    cusData.changeUpdate.Edit = false;
                }
            }
            // Runs after every outcome, OK or not, so the left-click warning is checked after each
            // edit.
            LockMouseLeftKey();
            assignDlg.Dispose();
        }
        /// <summary>
        /// Reads the icon file name for a function from root/KEY_ICON in the skin XML and shows it
        /// on the button's C overlay; for example, a Func of X reads root/KEY_ICON/X. A missing
        /// node shows an error box and leaves a null image.
        /// </summary>
        private void LoadKeyFunc(String Func, int i)
        {
            Bitmap bmpKeyPic;
            XmlDocument xmlPic = Main_Control.g_Setting.xmlSkinSet;
            String strPath = "root/KEY_ICON/";
            strPath += Func;
            string CurrentLangFolder = Main_Control.g_Setting.CurrentLangFolder;
            bmpKeyPic = PublicObj.GetImageFile(strPath, xmlPic, CurrentLangFolder + "Skins\\mouse icon\\Func\\");
            lblCustomizeButtonC[i].BmpMouseOver = bmpKeyPic;
            lblCustomizeButtonC[i].Image = lblCustomizeButtonC[i].BmpMouseOver;
        }

        /// <summary>
        /// Handles setting refreshes, re-entering itself on the UI thread through Invoke when
        /// raised from another thread. For MSG_ALL and MSG_REFRESH_CUSTOMIZE it redraws every
        /// button from custData.btncheck and pushes left-hand mode to the device. Other messages
        /// are ignored.
        /// </summary>
        public void PutAllSetting(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<object, EventArgs>(PutAllSetting), sender, e);
            }
            else
            {
                CustomizeData cData;

                if (e is SettingEvent)
                {
                    SettingEvent eve = e as SettingEvent;

                    if (eve.Msg == SettingEvent.MSG_LIST.MSG_ALL
                        || eve.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_CUSTOMIZE)
                    {
                        cData = modeData.custData;

                        XmlDocument xmlBtnPage = Main_Control.g_Setting.xmlString;
                        XmlNode root = xmlBtnPage.SelectSingleNode("root/BUTTONPAGE");


                        int iCount = 0;
                        foreach (FelineLabel lab in lblCustomizeButton)
                        {
                            lab.IsSelected = cData.btncheck[iCount];

                            if (lab.IsSelected)
                                lblCustomizeButton[iCount].Image = lblCustomizeButton[iCount].BmpMouseDown;
                            else
                                lblCustomizeButton[iCount].Image = lblCustomizeButton[iCount].BmpNormal;

                            // A button whose key name is DEFAULT is forced to unchecked in both
                            // SettingMouseButtonCheck and custData, whatever btncheck held before.
                            string strKeyName = modeData.mousenormalkeys[iCount].GetName();
                            if (strKeyName == "DEFAULT")
                            {
                                lblCustomizeButton[iCount].Image = lblCustomizeButton[iCount].BmpNormal;
                                SettingMouseButtonCheck[iCount] = false;
                                modeData.custData.btncheck[iCount] = false;
                            }
                            XmlNode xn = root.SelectSingleNode(strKeyName);

                            iCount++;
                        }
                        SwapMouseOSButton.IsSelected = cData.enableLeftHandMode;
                        Main_Control.hid.SetOSLeftHandMode(cData.enableLeftHandMode);
                    }
                }
            }
        }
    }
}
