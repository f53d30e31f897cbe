/*
 * Builds a settings panel from a language-specific XML layout, shows the current mode's mouse
 * settings on it and writes every change back into those settings. The constructor loads images
 * and XML, has CreateControlsFromXml create the labels, text boxes, drop-down menu and sensitivity
 * slider, then LoadSlider sets up four bitmap sliders and wires their move callbacks. Every
 * handler reads the shared modeData.settingsData, updates controls, often pushes the value to the
 * operating system through Main_Control.hid, and ends with modeData.Save(). PutAllSetting
 * refreshes all controls from the stored settings. Stage text box edits are committed on Enter or
 * on the next ClickAutoEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace App
{
	/// <summary>
	/// Panel holding the sensitivity slider with five DPI stages, the polling-rate choices and the
	/// double-click, scroll, pointer and lift-off sliders. Most fields are filled while the XML is
	/// read, so the constructor order must stay as it is.
	/// </summary>
	public class SettingPanel : Panel
    {
        /// <summary>
        /// Holds the XML loaded from SettingSetting.xml and supplies the images and values that the
        /// created controls read from it.
        /// </summary>
        Feline feline = new Feline();
        /// <summary>
        /// Captions of the stage-count drop-down; an item's position is the AllowDPIStage value it
        /// selects, so "3" at position 2 means AllowDPIStage 2.
        /// </summary>
        String[] FelineStageTypesAry = { "1", "2", "3", "4", "5" };
        /// <summary>
        /// Copy of settings.StageCheck, kept the same in ChangeCurDPIStage and PutAllSetting.
        /// </summary>
        Boolean[] SettingStageCheck = new Boolean[CommDefine.DPI_STAGE];

        ToolTip toolTip1 = new ToolTip();
  
        /// <summary>
        /// Lower and upper limits that a committed stage DPI text box value is clamped to.
        /// </summary>
        Int32 m_iMinNum = 100;
        Int32 m_iMaxNum = 8200;

        /// <summary>
        /// Lift-off slider, range 0 to 10 as set in LoadSlider.
        /// </summary>
        private GARREVEX.PngHSliderBar m_SdLiftOff = new GARREVEX.PngHSliderBar();
        /// <summary>
        /// Pointer speed slider, range 1 to 11.
        /// </summary>
        private GARREVEX.PngHSliderBar m_SdPointerPrecision = new GARREVEX.PngHSliderBar();
        /// <summary>
        /// Scroll speed slider, range 1 to 8.
        /// </summary>
        private GARREVEX.PngHSliderBar m_SdScrollSpeed = new GARREVEX.PngHSliderBar();
        /// <summary>
        /// Double-click slider, range 1 to 11.
        /// </summary>
        private GARREVEX.PngHSliderBar m_SdDoubleClick = new GARREVEX.PngHSliderBar();
        /// <summary>
        /// Button that LoadSlider ties to lblSettingLiftOn_Click; it is enabled only while lift-on
        /// is turned on.
        /// </summary>
        GARREVEX.BitmapBtn m_LiftOnChange = new GARREVEX.BitmapBtn();

        /// <summary>
        /// Frame images for the normal and mouse-over states; LoadSlider later reuses bmpFrmNormal
        /// to hold the slider head image.
        /// </summary>
        Bitmap bmpFrmNormal;
        Bitmap bmpFrmOver;

        /// <summary>
        /// Per-stage arrays, index 0 for the elements named Stage1, StageX1, StageY1 or Stage1Mask
        /// and so on; a slot stays null if the XML has no element with that name.
        /// </summary>
        FelineLabel[] lblSettingStage = new FelineLabel[CommDefine.DPI_STAGE];
        FelineLabel[] lblSettingStageX = new FelineLabel[CommDefine.DPI_STAGE];
        FelineLabel[] lblSettingStageY = new FelineLabel[CommDefine.DPI_STAGE];
        FelineLabel[] lblSettingStageMask = new FelineLabel[CommDefine.DPI_STAGE];
        /// <summary>
        /// Stage DPI text boxes for X and Y; on commit their text is clamped to m_iMinNum to
        /// m_iMaxNum and copied into settings.MouseDPIs.
        /// </summary>
        TextBox[] txtSettingStageX = new TextBox[CommDefine.DPI_STAGE];
        TextBox[] txtSettingStageY = new TextBox[CommDefine.DPI_STAGE];

       /// <summary>
       /// Read once, when the panel is built; every handler goes through settingsData on this
       /// object and persists changes with Save().
       /// </summary>
       App.Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
        IContainer components;

        /// <summary>
        /// Control that created labels and sliders are added to; CreateControlsFromXml sets it to
        /// this panel if it is still null.
        /// </summary>
        public Control TargetParent;

        /// <summary>
        /// Disposes the components container only when called from Dispose(), not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
       
        /// <summary>
        /// Order matters: the frame images must be loaded before CreateControlsFromXml, which crops
        /// bmpFrmOver for the sensitivity slider. LoadSlider must follow it because it overwrites
        /// bmpFrmNormal. The callbacks are attached last because sldSettingSensitivitySlider only
        /// exists once the XML has been read.
        /// </summary>
        public SettingPanel()
        {
            this.InitializeComponent();

            string strLG = Main_Control.g_Setting.CurrentLangFolder;

            // The layout file comes from the current language folder, so each language can have
            // its own positions and images.
            feline.XmlSetting.Load(strLG + "SettingSetting.xml");

            bmpFrmNormal = feline.GetImageFile("MainForm/Picture/Normal/File");
            bmpFrmOver = feline.GetImageFile("MainForm/Picture/MouseOver/File");

            // The panel's shape comes from the normal frame image; this must run before LoadSlider
            // replaces bmpFrmNormal with the slider head.
            GARREVEX.BitmapRegion.CreateControlRegion(this, bmpFrmNormal);
            
            this.CreateControlsFromXml(feline.XmlSetting.DocumentElement);
            LoadSlider();

            // The sensitivity slider's callback gets two values (upper and lower); the other
            // sliders get one.
            sldSettingSensitivitySlider.callbackMove = OnSliderMove;
            m_SdDoubleClick.callbackMove = DoubleClick_OnSliderMove;
            m_SdScrollSpeed.callbackMove = ScrollSpeed_OnSliderMove;
            m_SdLiftOff.callbackMove = LiftOff_OnSliderMove;
            m_SdPointerPrecision.callbackMove = PointerPrecision_OnSliderMove;

            //ToolTip
            toolTip1.AutoPopDelay = 5000;
            // With 100 ms delays, a slider tooltip appears almost at once; it stays up for 5000
            // ms.
            toolTip1.InitialDelay = 100;
            toolTip1.ReshowDelay = 100;
            // Force the ToolTip text to be displayed whether or not the form is active.
            toolTip1.ShowAlways = true;

            // Subscribes to Main_Control.ClickAutoEvent, which closes the stage menu and commits
            // pending stage box edits.
            Main_Control.ClickAutoEvent += ClickAutoEvent;
        }

        /// <summary>
        /// One ButtonInfo is reused for every control. Each block changes only the fields it needs
        /// (btnStr, clickCallback, images, xmlNode, parent) before each init call, so the order of
        /// the assignments decides what each control gets.
        /// </summary>
        void LoadSlider()
        {
            XmlDocument SkinSetting = Main_Control.g_Setting.xmlSkinSet;

            string strLang = Main_Control.g_Setting.CurrentLangFolder;

            GARREVEX.ButtonInfo info = new GARREVEX.ButtonInfo(
                bmpFrmNormal,
                bmpFrmOver,
                bmpFrmOver,
                bmpFrmNormal,
                bmpFrmOver, null);

            // Button positions and images for the four sliders and the lift-on button come from
            // the SETTING node of the shared button XML.
            XmlDocument doc = Main_Control.g_Setting.xmlBtnSet;
            info.xmlNode = doc.SelectSingleNode("root/SETTING");
            info.parent = this;
           
            // btnStr picks which entry under root/SETTING each slider takes.
            info.btnStr = "SLIDER_DOUBLE_CLICK";
            m_SdDoubleClick.init(info, false);

            info.btnStr = "SLIDER_SCROLL_SPEED";
            m_SdScrollSpeed.init(info, false);

            info.btnStr = "SLIDER_POINTER_SPEED";
            m_SdPointerPrecision.init(info, false);
           
            info.btnStr = "SLIDER_LIFTOFF_RANGE";
            m_SdLiftOff.init(info, false);


            // The callback is set only for the lift-on button and cleared straight after, so the
            // slider head buttons below get no click handler. Clicking this button therefore
            // toggles lift-on just like the label.
            info.clickCallback = lblSettingLiftOn_Click;
            m_LiftOnChange.InitBtn(info, "BTN_LIFTOFF_CHANGE");
            info.clickCallback = null;

            // Starts disabled; PutAllSetting and lblSettingLiftOn_Click enable it when lift-on is
            // on.
            m_LiftOnChange.IsDisabled = true;

            //----------- Double Click ------------
            GARREVEX.BitmapBtn btnDouble = m_SdDoubleClick.ControlBar;
            // Each slider head loads the same image from the skin XML into every button state, so
            // the head looks the same at rest, on hover and when pressed.
            bmpFrmNormal = GARREVEX.PublicObj.GetImageFile("root/SLIDER_HEAD/NORMAL", SkinSetting, strLang + "Skins\\");

            info.SetBmp(
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal, null);

            info.xmlNode = doc.SelectSingleNode("root/SLIDER_HEAD");
            // The head button is placed inside its slider, so its position under SLIDER_HEAD is
            // relative to the slider.
            info.parent = m_SdDoubleClick;

            btnDouble.InitBtn(info, "BTN");

            // Steps of 1 from 1 to 11; every value fits the byte that DoubleClick_OnSliderMove
            // converts it to.
            m_SdDoubleClick.MinSliderValue = 1;
            m_SdDoubleClick.MaxSliderValue = 11;
            m_SdDoubleClick.SliderStepValue = 1;

            //----------- Page Scroll Speed ------------

            GARREVEX.BitmapBtn btnScrollSpeed = m_SdScrollSpeed.ControlBar;

            bmpFrmNormal = GARREVEX.PublicObj.GetImageFile("root/SLIDER_HEAD/NORMAL", SkinSetting, strLang + "Skins\\");

            info.SetBmp(
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal, null);

            info.xmlNode = doc.SelectSingleNode("root/SLIDER_HEAD");
            info.parent = m_SdScrollSpeed;
            btnScrollSpeed.InitBtn(info, "BTN");

            // 1 to 8; ScrollSpeed_OnSliderMove stores it as a byte.
            m_SdScrollSpeed.MinSliderValue = 1;
            m_SdScrollSpeed.MaxSliderValue = 8;
            m_SdScrollSpeed.SliderStepValue = 1;

            //----------- Pointer Precision ------------ 

            GARREVEX.BitmapBtn btnPointerPrecision = m_SdPointerPrecision.ControlBar;

            bmpFrmNormal = GARREVEX.PublicObj.GetImageFile("root/SLIDER_HEAD/NORMAL", SkinSetting, strLang + "Skins\\");

            info.SetBmp(
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal, null);

            info.xmlNode = doc.SelectSingleNode("root/SLIDER_HEAD");
            info.parent = m_SdPointerPrecision;

            btnPointerPrecision.InitBtn(info, "BTN");
                       
            // 1 to 11, stored as a byte by PointerPrecision_OnSliderMove.
            m_SdPointerPrecision.MinSliderValue = 1;
            m_SdPointerPrecision.MaxSliderValue = 11;
            m_SdPointerPrecision.SliderStepValue = 1;

            //-----------Lift on Range ------------

            GARREVEX.BitmapBtn btnLiftOn = m_SdLiftOff.ControlBar;

            bmpFrmNormal = GARREVEX.PublicObj.GetImageFile("root/SLIDER_HEAD/NORMAL", SkinSetting, strLang + "Skins\\");

            info.SetBmp(
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal,
                bmpFrmNormal, null);

            info.xmlNode = doc.SelectSingleNode("root/SLIDER_HEAD");
            info.parent = m_SdLiftOff;

            btnLiftOn.InitBtn(info, "BTN");
                                                             
            // 0 to 10; PutAllSetting clamps a stored liftOff above 10 to 10 so it stays within
            // this range.
            m_SdLiftOff.MinSliderValue = 0;
            m_SdLiftOff.MaxSliderValue = 10;
            m_SdLiftOff.SliderStepValue = 1;

        }

        /// <summary>
        /// Move callback of the sensitivity slider: iValue is the upper (X) value and iValueLower
        /// the lower (Y) value. Both go to the current stage only, e.g. with CurrentDPIStage 2 and
        /// values 1600/800, txtSettingStageX[2] shows "1600", txtSettingStageY[2] shows "800", and
        /// MouseDPIs[2] gets the same numbers.
        /// </summary>
        void OnSliderMove(Object sender, Int32 iValue, Int32 iValueLower)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            byte Index = (byte)(settings.CurrentDPIStage);
            txtSettingStageX[Index].Text = iValue.ToString("");
            txtSettingStageY[Index].Text = iValueLower.ToString("");
            settings.MouseDPIs[Index].DPI_X = iValue;
            settings.MouseDPIs[Index].DPI_Y = iValueLower;
            // Saved on every move, so dragging writes the settings many times.
            modeData.Save();
        }

        /// <summary>
        /// Stores the value, shows it as a tooltip on both the slider and its head, applies it to
        /// the OS double-click setting through hid, then saves.
        /// </summary>
        void DoubleClick_OnSliderMove(Object sender, Int32 iValue)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            // Convert.ToByte throws for values outside 0 to 255; the slider range 1 to 11 keeps
            // within that.
            settings.doubleClick = Convert.ToByte(iValue);
            toolTip1.SetToolTip(this.m_SdDoubleClick, iValue.ToString());
            toolTip1.SetToolTip(m_SdDoubleClick.ControlBar, iValue.ToString());
            Main_Control.hid.SetOSDoubleClick(settings.doubleClick);
            modeData.Save();
        }

        /// <summary>
        /// The OS scroll call also takes enablePerpage, so the per-page option stays as it is when
        /// the speed changes.
        /// </summary>
        void ScrollSpeed_OnSliderMove(Object sender, Int32 iValue)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            settings.scrollSpeed = Convert.ToByte(iValue);
            toolTip1.SetToolTip(this.m_SdScrollSpeed, iValue.ToString());
            toolTip1.SetToolTip(m_SdScrollSpeed.ControlBar, iValue.ToString());
            Main_Control.hid.SetOSWheelScrollSpeed(settings.scrollSpeed, settings.enablePerpage);
            modeData.Save();
        }

        /// <summary>
        /// Lift-off is only stored and shown; unlike the other sliders, nothing is sent through hid
        /// here.
        /// </summary>
        void LiftOff_OnSliderMove(Object sender, Int32 iValue)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            settings.liftOff = Convert.ToByte(iValue);
            toolTip1.SetToolTip(this.m_SdLiftOff, iValue.ToString());
            toolTip1.SetToolTip(m_SdLiftOff.ControlBar, iValue.ToString());
            modeData.Save();
        }

        /// <summary>
        /// The current enablePointerPrecision flag is sent along with the speed, so moving the
        /// slider keeps the precision option.
        /// </summary>
        void PointerPrecision_OnSliderMove(Object sender, Int32 iValue)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            settings.pointerPrecision = Convert.ToByte(iValue);
            toolTip1.SetToolTip(this.m_SdPointerPrecision, iValue.ToString());
            toolTip1.SetToolTip(m_SdPointerPrecision.ControlBar, iValue.ToString());
            Main_Control.hid.SetOSPointerSpeed(settings.pointerPrecision, settings.enablePointerPrecision);
            modeData.Save();
        }

        /// <summary>
        /// Event handler that pushes every stored setting onto the controls and re-applies the OS
        /// settings. Calls from other threads are resent with Invoke to the UI thread and the call
        /// returns there.
        /// </summary>
        public void PutAllSetting(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<object, EventArgs>(PutAllSetting), sender, e);
                return;
            }

            App.Struct.SettingsData settings = modeData.settingsData;
           
            // Only a SettingEvent carrying MSG_NULL or MSG_REFRESH_SETTING does anything; any
            // other EventArgs or message is ignored.
            if (e is SettingEvent)
            {
                SettingEvent se = (SettingEvent)e;

                if (se.Msg == SettingEvent.MSG_LIST.MSG_NULL || se.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_SETTING)
                {
                    //set value and disable/Enable 
                    m_SdDoubleClick.Value = settings.doubleClick;
                    toolTip1.SetToolTip(this.m_SdDoubleClick, settings.doubleClick.ToString());
                    toolTip1.SetToolTip(m_SdDoubleClick.ControlBar, settings.doubleClick.ToString());
                    // The stored values are applied to the OS again here, not just shown, so a
                    // refresh also brings the OS in line with the loaded mode.
                    Main_Control.hid.SetOSDoubleClick(settings.doubleClick);

                    m_SdScrollSpeed.Value = settings.scrollSpeed;
                    toolTip1.SetToolTip(this.m_SdScrollSpeed, settings.scrollSpeed.ToString());
                    toolTip1.SetToolTip(m_SdScrollSpeed.ControlBar, settings.scrollSpeed.ToString());
                    lblSettingPerPage.IsSelected = settings.enablePerpage;
                    Main_Control.hid.SetOSWheelScrollSpeed(settings.scrollSpeed, settings.enablePerpage);

                    // Any stored value above the slider maximum is cut down to 10 in the settings
                    // themselves, not only on screen; e.g. 15 becomes 10 and is later saved as 10.
                    if(settings.liftOff>10)
                    {
                        settings.liftOff = 10;
                    }

                    m_SdLiftOff.Value = settings.liftOff;
                    toolTip1.SetToolTip(this.m_SdLiftOff, settings.liftOff.ToString());
                    toolTip1.SetToolTip(m_SdLiftOff.ControlBar, settings.liftOff.ToString());


                    lblSettingLiftOn.IsSelected = settings.enablelifton;

                    // The change button mirrors the flag: when on it is enabled and selected; when
                    // off it is only disabled and keeps whatever selected state it had.
                    if (settings.enablelifton)
                    {
                        m_LiftOnChange.IsDisabled = false;
                        m_LiftOnChange.IsSelected = true;
                    }
                    else
                    {
                        m_LiftOnChange.IsDisabled = true;
                    }

                    m_SdPointerPrecision.Value = settings.pointerPrecision;
                    toolTip1.SetToolTip(this.m_SdPointerPrecision, settings.pointerPrecision.ToString());
                    toolTip1.SetToolTip(m_SdPointerPrecision.ControlBar, settings.pointerPrecision.ToString());
                    lblSettingPointerPrecision.IsSelected = settings.enablePointerPrecision;
                    
                    Main_Control.hid.SetOSPointerSpeed(settings.pointerPrecision, settings.enablePointerPrecision);
                    // Matches on the enum member's name; the four polling labels act as radio
                    // buttons. A value with another name leaves all four labels as they were.
                    switch (settings.pollingRate.ToString())
                    {
                        case "RATE_125HZ":
                            lblSetting125Hz.IsSelected=true;
                            lblSetting250Hz.IsSelected = false;
                            lblSetting500Hz.IsSelected = false;
                            lblSetting1000Hz.IsSelected = false;
                                break;
                        case "RATE_250HZ":
                            lblSetting125Hz.IsSelected = false;
                            lblSetting250Hz.IsSelected = true;
                            lblSetting500Hz.IsSelected = false;
                            lblSetting1000Hz.IsSelected = false;
                                break;
                        case "RATE_500HZ":
                              lblSetting125Hz.IsSelected = false;
                              lblSetting250Hz.IsSelected = false;
                            lblSetting500Hz.IsSelected = true;
                            lblSetting1000Hz.IsSelected = false;
                                break;
                        case "RATE_1000HZ":
                              lblSetting125Hz.IsSelected = false;
                            lblSetting250Hz.IsSelected = false;
                            lblSetting500Hz.IsSelected = false;
                            lblSetting1000Hz.IsSelected = true;
                                break;
                    }

                  

                    lblSettingEnableXYSensitivity.IsSelected = settings.enableXY;
                    // In XY mode the slider shows two values (X upper, Y lower); its background
                    // image is taken from the SensitivitySliderChange label, BmpDisable for XY
                    // mode and BmpNormal otherwise.
                    sldSettingSensitivitySlider.DoubleSlider = settings.enableXY;
                    feline.EnableXYSensitivity = settings.enableXY;

                    if (lblSettingEnableXYSensitivity.IsSelected)
                    {
                        sldSettingSensitivitySlider.BackgroundImage = lblSettingSensitivitySliderChange.BmpDisable;
                    }
                    else
                    {
                        sldSettingSensitivitySlider.BackgroundImage = lblSettingSensitivitySliderChange.BmpNormal;
                    }


                    // All stage boxes are filled before the current stage is handled below,
                    // because TxtSettingStageNumber reads the slider values back from these boxes.
                    for (int i = 0; i < CommDefine.DPI_STAGE; i++)
                    {
                        txtSettingStageX[i].Text = settings.MouseDPIs[i].DPI_X.ToString();
                        txtSettingStageY[i].Text = settings.MouseDPIs[i].DPI_Y.ToString();
                    }

                    // AllowDPIStage is 0-based: value 2 selects drop-down item 2 and shows "3" on
                    // the label.
                    Byte sIndex = (byte)settings.AllowDPIStage;
                    ddmSettingNumberOfStage.SelectedItemIndex = sIndex;
                    lblSettingNumberOfStage.Text = (sIndex + 1).ToString();
                    ChangeImglblSettingStage(sIndex);

                    //DPI
                    Byte sCurIndex = (byte)settings.CurrentDPIStage;
                     // Marks the stored current stage as checked. ChangeCurDPIStage then clears
                     // every other stage.
                     settings.StageCheck[sCurIndex] = true;
                    SettingStageCheck[sCurIndex] = settings.StageCheck[sCurIndex];
                    // The order is needed: ChangeCurDPIStage marks the stage, UpdateDpiComponents
                    // sets the slider (and in single mode copies X into Y and both boxes), then
                    // TxtSettingStageNumber loads the slider from the clamped box values.
                    ChangeCurDPIStage(sCurIndex);
                    UpdateDpiComponents(sCurIndex);
                    TxtSettingStageNumber(sCurIndex);

                    Refresh();
                }

            }


        }

        #region CreateControlsFromXml
        /// <summary>
        /// Walks the XML depth-first, turning each Label, DropDownMenu, TextBox and Slider node
        /// into a control and binding it to a field by its Name attribute. After a node is handled
        /// its children are walked too, so nesting in the XML adds more controls.
        /// </summary>
        public void CreateControlsFromXml(System.Xml.XmlNode node)
        {
            if (TargetParent == null)
            {
                TargetParent = this;
            }

            foreach (System.Xml.XmlNode childNode in node.ChildNodes)
            {
                // A label can match one named field, one stage slot, or none; every Label node
                // becomes a control and is added to TargetParent whether or not it matched.
                if (childNode.Name == "Label")
                {
                    FelineLabel felineLabel = new FelineLabel(childNode, feline);
                    XmlElement el = (XmlElement)childNode;
                    if (el.GetAttribute("Name") == "EnableXYSensitivity")
                    {
                        this.lblSettingEnableXYSensitivity = felineLabel;
                        this.lblSettingEnableXYSensitivity.Click += lblSettingEnableXYSensitivity_Click;
                        // The initial check state follows feline.EnableXYSensitivity;
                        // PutAllSetting later sets it from the stored settings.
                        felineLabel.IsSelected = feline.EnableXYSensitivity;
                    }
                    else if (el.GetAttribute("Name") == "SelectStageItem")
                    {
                        this.lblSettingNumberOfStage = felineLabel;
                        this.lblSettingNumberOfStage.Click += lblSettingNumberOfStage_Click;
                    }
                    else if (el.GetAttribute("Name") == "LiftOn")
                    {
                        this.lblSettingLiftOn = felineLabel;
                        this.lblSettingLiftOn.Click += lblSettingLiftOn_Click;
                    }
                    else if (el.GetAttribute("Name") == "EnablePointerPrecision")
                    {
                        lblSettingPointerPrecision = felineLabel;
                        lblSettingPointerPrecision.Click += lblSettingPointerPrecision_Click;
                    }
                    else if (el.GetAttribute("Name") == "PerPage")
                    {
                        lblSettingPerPage = felineLabel;
                        lblSettingPerPage.Click += lblSettingPerPage_Click;
                    }
                    else if (el.GetAttribute("Name") == "125Hz")
                    {
                        lblSetting125Hz = felineLabel;
                        // The Name set here is what lblSettingPollingRate_Click switches on, so it
                        // must equal the case strings there.
                        lblSetting125Hz.Name = "125Hz";
                        lblSetting125Hz.Click += lblSettingPollingRate_Click;
                    }
                    else if (el.GetAttribute("Name") == "250Hz")
                    {
                        lblSetting250Hz = felineLabel;
                        lblSetting250Hz.Name = "250Hz";
                        lblSetting250Hz.Click += lblSettingPollingRate_Click;
                    }
                    else if (el.GetAttribute("Name") == "500Hz")
                    {
                        lblSetting500Hz = felineLabel;
                        lblSetting500Hz.Name = "500Hz";
                        lblSetting500Hz.Click += lblSettingPollingRate_Click;
                    }
                    else if (el.GetAttribute("Name") == "1000Hz")
                    {
                        lblSetting1000Hz = felineLabel;
                        lblSetting1000Hz.Name = "1000Hz";
                        lblSetting1000Hz.Click += lblSettingPollingRate_Click;
                    }

                     else if (el.GetAttribute("Name") == "SensitivitySliderChange")
                    {
                        lblSettingSensitivitySliderChange = felineLabel;
                        // This label is not for clicking: its BmpNormal and BmpDisable images
                        // serve as the sensitivity slider's background for single and XY mode.
                        felineLabel.IsDisabled = false;                
                    }
               
                    // Mask labels "Stage1Mask" to "Stage5Mask" start hidden;
                    // ChangeImglblSettingStage shows at most one of them.
                    for (int i = 0; i < CommDefine.DPI_STAGE; i++)
                    {
                        string sName = string.Format("{0}{1}{2}", "Stage", (i + 1).ToString(), "Mask");

                        if (el.GetAttribute("Name") == sName)
                        {
                            lblSettingStageMask[i] = felineLabel;
                            lblSettingStageMask[i].Visible = false;

                        
                        }
                    }

                    // "Stage1" to "Stage5" are the clickable stage selectors; their position in
                    // lblSettingStage is the stage index lblSettingStage_Click assigns.
                    for (int i = 0; i < CommDefine.DPI_STAGE; i++)
                    {
                        string sName = string.Format("{0}{1}", "Stage", (i + 1).ToString());

                        if (el.GetAttribute("Name") == sName)
                        {
                            lblSettingStage[i] = felineLabel;
                            felineLabel.Click += lblSettingStage_Click;
                         
                        }
                    }

                    // "StageX1".. and "StageY1".. share hover handlers and get their images
                    // swapped by ChangeCurDPIStage; the name "StageX1" is both a label and a text
                    // box name, matched separately per node type.
                    for (int i = 0; i < CommDefine.DPI_STAGE; i++)
                    {
                        string sName = string.Format("{0}{1}", "StageX", (i + 1).ToString());

                        if (el.GetAttribute("Name") == sName)
                        {
                            lblSettingStageX[i] = felineLabel;
                            lblSettingStageX[i].MouseEnter += lblSettingStage_MouseEnter;
                            lblSettingStageX[i].MouseLeave += lblSettingStage_MouseLeave;
                        }
                    }

                    for (int i = 0; i < CommDefine.DPI_STAGE; i++)
                    {
                        string sName = string.Format("{0}{1}", "StageY", (i + 1).ToString());

                        if (el.GetAttribute("Name") == sName)
                        {
                            lblSettingStageY[i] = felineLabel;
                            lblSettingStageY[i].MouseEnter += lblSettingStage_MouseEnter;
                            lblSettingStageY[i].MouseLeave += lblSettingStage_MouseLeave;
                        }
                    }     

                    TargetParent.Controls.Add(felineLabel);
                }
                else if (childNode.Name == "DropDownMenu")
                {
                    System.Xml.XmlElement el = (System.Xml.XmlElement)childNode;

                    // Placed just below lblSettingNumberOfStage, so that label's XML node must
                    // come before this one or the field is still null here.
                    if (el.GetAttribute("Name") == "StageItem")
                    {
                        ddmSettingNumberOfStage = new GARREVEX.DropDownMenu(
                            this,
                            new Rectangle(
                                lblSettingNumberOfStage.Left,
                                lblSettingNumberOfStage.Top + lblSettingNumberOfStage.Height,
                                feline.GetXmlChildNodeValueInt(childNode, "Width"),
                                feline.GetXmlChildNodeValueInt(childNode, "Height")),
                            Color.FromArgb(
                                feline.GetXmlChildNodeValueInt(childNode, "BackColor/Normal/Red"),
                                feline.GetXmlChildNodeValueInt(childNode, "BackColor/Normal/Green"),
                                feline.GetXmlChildNodeValueInt(childNode, "BackColor/Normal/Blue")),
                            Color.FromArgb(
                                feline.GetXmlChildNodeValueInt(childNode, "ForeColor/Normal/Red"),
                                feline.GetXmlChildNodeValueInt(childNode, "ForeColor/Normal/Green"),
                                feline.GetXmlChildNodeValueInt(childNode, "ForeColor/Normal/Blue")),
                            new Font(this.Font.Name,
                                feline.GetXmlChildNodeValueInt(childNode, "Font/Size"),
                                (FontStyle)feline.GetXmlChildNodeValueInt(childNode, "Font/Style")),
                            feline.GetXmlChildNodeValueInt(childNode, "ItemHeight"),
                            feline.GetXmlChildNodeValueInt(childNode, "ItemCount"));

                        // Five items, "1" to "5"; the selected index becomes AllowDPIStage in
                        // ddmSettingNumberOfStage_Click.
                        for (int j = 0; j < FelineStageTypesAry.Length; j++)
                        {
                            ddmSettingNumberOfStage.Items.Add(FelineStageTypesAry[j]);
                        }

                        ddmSettingNumberOfStage.Click += ddmSettingNumberOfStage_Click;
                        // Hidden until the stage-count label is clicked.
                        ddmSettingNumberOfStage.Visible = false;
                    }
                }
                else if (childNode.Name == "TextBox")
                {
                    TextBox tb = new TextBox();
                    tb.Text = feline.GetXmlChildNodeValueStr(childNode, "Text");
                    int align = feline.GetXmlChildNodeValueInt(childNode, "TextAlign");
                    // The number maps onto HorizontalAlignment: 0 Left, 1 Right, 2 Center.
                    tb.TextAlign = (HorizontalAlignment)align;
                    tb.Font = new Font(this.Font.Name,
                        feline.GetXmlChildNodeValueInt(childNode, "Font/Size"),
                        (FontStyle)feline.GetXmlChildNodeValueInt(childNode, "Font/Style"));
                    tb.Left = feline.GetXmlChildNodeValueInt(childNode, "Left");
                    tb.Top = feline.GetXmlChildNodeValueInt(childNode, "Top");
                    Int32 iWidth = feline.GetXmlChildNodeValueInt(childNode, "Width");
                    // A width of 0 lets the box size itself; any other width also takes the XML
                    // height.
                    if (iWidth == 0)
                    {
                        tb.AutoSize = true;
                    }
                    else
                    {
                        tb.AutoSize = false;
                        tb.Width = iWidth;
                        tb.Height = feline.GetXmlChildNodeValueInt(childNode, "Height");
                    }
                    tb.BorderStyle = BorderStyle.None;
                    tb.Margin = new System.Windows.Forms.Padding(0);
                    tb.Padding = new System.Windows.Forms.Padding(0);
                    tb.ForeColor = Color.FromArgb(
                        feline.GetXmlChildNodeValueInt(childNode, "ForeColor/Normal/Red"),
                        feline.GetXmlChildNodeValueInt(childNode, "ForeColor/Normal/Green"),
                        feline.GetXmlChildNodeValueInt(childNode, "ForeColor/Normal/Blue"));

                    tb.BackColor = Color.FromArgb(
                        feline.GetXmlChildNodeValueInt(childNode, "BackColor/Normal/Red"),
                        feline.GetXmlChildNodeValueInt(childNode, "BackColor/Normal/Green"),
                        feline.GetXmlChildNodeValueInt(childNode, "BackColor/Normal/Blue"));

                    System.Xml.XmlElement el = (System.Xml.XmlElement)childNode;

                    // A stage box gets a fixed RGB(42, 42, 42) background in place of the XML
                    // color and at most 4 characters, so typed values are at most 9999 before
                    // clamping to 8200.
                    for (int j = 0; j < CommDefine.DPI_STAGE; j++)
                    {
                        string sName = string.Format("{0}{1}", "StageX", (j + 1).ToString());

                        if (el.GetAttribute("Name") == sName)
                        {
                            txtSettingStageX[j] = tb;
                            tb.BackColor = Color.FromArgb(42, 42, 42);
                            tb.MaxLength = 4;
                            tb.KeyPress += txtSettingStage_KeyPress;
                            tb.TextChanged += txtSettingStage_TextChanged;

                        }
                    }

                    for (int j = 0; j < CommDefine.DPI_STAGE; j++)
                    {
                        string sName = string.Format("{0}{1}", "StageY", (j + 1).ToString());

                        if (el.GetAttribute("Name") == sName)
                        {
                            txtSettingStageY[j] = tb;
                            tb.BackColor = Color.FromArgb(42, 42, 42);
                            tb.MaxLength = 4;
                            tb.KeyPress += txtSettingStage_KeyPress;
                            tb.TextChanged += txtSettingStage_TextChanged;

                        }
                    }
                    // Text boxes go on this panel itself, not on TargetParent as labels do.
                    this.Controls.Add(tb);
                }
                else if (childNode.Name == "Slider")
                {
                    // The slider is built relative to TargetParent, then moved back by
                    // TargetParent's own position; e.g. with TargetParent at Left 20, a slider at
                    // 120 ends at 100.
                    FelineSlider felineSlider = new FelineSlider(childNode, feline, TargetParent);
                    felineSlider.Left -= TargetParent.Left;
                    felineSlider.Top -= TargetParent.Top;

                    System.Xml.XmlElement el = (System.Xml.XmlElement)childNode;
                    if (el.GetAttribute("Name") == "SensitivitySlider")
                    {
                        this.sldSettingSensitivitySlider = felineSlider;
                        felineSlider.DoubleSlider = feline.EnableXYSensitivity;
                        // The pressed image is a 211-by-3 strip at (54, 304) of the mouse-over
                        // frame, so that image must be at least 265 by 307 pixels or Clone throws.
                        System.Drawing.Rectangle bmpRect = new Rectangle(54, 304, 211, 3);
                        System.Drawing.Bitmap bmp = bmpFrmOver.Clone(
                            bmpRect,
                            bmpFrmOver.PixelFormat);
                        felineSlider.BmpMouseDown = bmp;
                    }
                }

                // Children are walked after the node itself, including those of nodes that matched
                // no type above.
                if (childNode.HasChildNodes)
                {
                    this.CreateControlsFromXml(childNode);
                }
            }
        }
        #endregion

        /// <summary>
        /// Toggles XY mode and switches the slider between one and two thumbs and its background.
        /// The slider is then reloaded from the current stage's boxes, so the values shown come
        /// from the text rather than from MouseDPIs.
        /// </summary>
        void lblSettingEnableXYSensitivity_Click(object sender, EventArgs e)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            settings.enableXY = !settings.enableXY;
            feline.EnableXYSensitivity = settings.enableXY;

            lblSettingEnableXYSensitivity.IsSelected = settings.enableXY;
            sldSettingSensitivitySlider.DoubleSlider = settings.enableXY;

            if (settings.enableXY)
            {
                sldSettingSensitivitySlider.BackgroundImage = lblSettingSensitivitySliderChange.BmpDisable;
            }
            else 
            {
                sldSettingSensitivitySlider.BackgroundImage = lblSettingSensitivitySliderChange.BmpNormal;
            }

            TxtSettingStageNumber((byte)(settings.CurrentDPIStage));
            modeData.Save();
        }

               /// <summary>
               /// Only opens the menu; ClickAutoEvent leaves it open when that label is the sender.
               /// </summary>
               void lblSettingNumberOfStage_Click(object sender, EventArgs e)
        {
            ddmSettingNumberOfStage.Visible = true;

        }

        /// <summary>
        /// Closes the stage menu for any sender other than the stage-count label. If a key was
        /// pressed in a stage box since the last commit, it commits all stage boxes the same way
        /// Enter does, then clears the flag.
        /// </summary>
        void ClickAutoEvent(object sender, EventArgs e)
        {
            if (ddmSettingNumberOfStage.Visible == true && sender != lblSettingNumberOfStage)
            {
                ddmSettingNumberOfStage.Visible = false;
            }

            if (btxtkeypress == true)
            {
                App.Struct.SettingsData settings = modeData.settingsData;
                Byte CurDPIStage = (byte)(settings.CurrentDPIStage);
                for (Int32 i = 0; i < CommDefine.DPI_STAGE; i++)
                {
                    // Empty or non-numeric (pasted) boxes are filled with the minimum before
                    // Convert.ToInt32 runs, because converting such a string throws.
                    if (!Int32.TryParse(txtSettingStageX[i].Text, out _))
                    {
                        txtSettingStageX[i].Text = m_iMinNum.ToString();
                    }

                    if (!Int32.TryParse(txtSettingStageY[i].Text, out _))
                    {
                        txtSettingStageY[i].Text = m_iMinNum.ToString();
                    }

                    // Clamp example: "50" becomes "100", "9000" becomes "8200", and "1600" stays,
                    // each written back into the box before being stored.
                    if (Convert.ToInt32(txtSettingStageX[i].Text) < m_iMinNum)
                    {
                        txtSettingStageX[i].Text = m_iMinNum.ToString();
                    }

                    if (Convert.ToInt32(txtSettingStageY[i].Text) < m_iMinNum)
                    {
                        txtSettingStageY[i].Text = m_iMinNum.ToString();
                    }

                    if (Convert.ToInt32(txtSettingStageX[i].Text) > m_iMaxNum)
                    {
                        txtSettingStageX[i].Text = m_iMaxNum.ToString();
                    }

                    if (Convert.ToInt32(txtSettingStageY[i].Text) > m_iMaxNum)
                    {
                        txtSettingStageY[i].Text = m_iMaxNum.ToString();
                    }

                    settings.MouseDPIs[i].DPI_X = Convert.ToInt32(txtSettingStageX[i].Text);
                    settings.MouseDPIs[i].DPI_Y = Convert.ToInt32(txtSettingStageY[i].Text);

                    // Only the current stage changes the slider; in single mode this also copies X
                    // into Y for that stage.
                    if (CurDPIStage == i )
                    {
                        UpdateDpiComponents((byte)(settings.CurrentDPIStage));
                    }
                }
                Refresh();
                modeData.Save();
                btxtkeypress = false;
            }
        }

        /// <summary>
        /// Applies a new stage count. If the current stage lies past it, e.g. current 4 and new
        /// count index 2, the current stage drops to 2 and its labels and slider are updated;
        /// otherwise the current stage stays.
        /// </summary>
        void ddmSettingNumberOfStage_Click(object sender, EventArgs e)
        {
            ddmSettingNumberOfStage.Visible = false;
            lblSettingNumberOfStage.Text = ddmSettingNumberOfStage.SelectedItemCaption;

            App.Struct.SettingsData settings = modeData.settingsData; 
            settings.AllowDPIStage = (MouseDPIStageTypes)ddmSettingNumberOfStage.SelectedItemIndex;

            if (settings.CurrentDPIStage > settings.AllowDPIStage)
            {
                settings.CurrentDPIStage = settings.AllowDPIStage;

                Byte CurDPIStage = (byte)(settings.CurrentDPIStage);
                ChangeCurDPIStage(CurDPIStage);
                UpdateDpiComponents(CurDPIStage);
                TxtSettingStageNumber(CurDPIStage);
            }


            // Updates the mask labels for the new count after any current-stage change, then
            // saves.
            ChangeImglblSettingStage((byte)settings.AllowDPIStage);
            modeData.Save();
            this.Refresh();

        }

        /// <summary>
        /// Toggles lift-on; also the click callback of m_LiftOnChange, so either control flips the
        /// same flag. Nothing is sent through hid.
        /// </summary>
        void lblSettingLiftOn_Click(object sender, EventArgs e)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            settings.enablelifton = !settings.enablelifton;
            lblSettingLiftOn.IsSelected = settings.enablelifton;
            if (settings.enablelifton)
            {
                m_LiftOnChange.IsDisabled = false;
                m_LiftOnChange.IsSelected = true;
            }
            else
            {
                m_LiftOnChange.IsDisabled = true;
            }


            modeData.Save();
        }

        /// <summary>
        /// Toggles pointer precision and sends it with the current speed to the OS.
        /// </summary>
        void lblSettingPointerPrecision_Click(object sender, EventArgs e)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            settings.enablePointerPrecision = !settings.enablePointerPrecision;
            lblSettingPointerPrecision.IsSelected = settings.enablePointerPrecision;

            Main_Control.hid.SetOSPointerSpeed(settings.pointerPrecision, settings.enablePointerPrecision);

            modeData.Save();
        }

        /// <summary>
        /// Toggles per-page scrolling and sends it with the current scroll speed to the OS.
        /// </summary>
        void lblSettingPerPage_Click(object sender, EventArgs e)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            settings.enablePerpage = !settings.enablePerpage;
            lblSettingPerPage.IsSelected = settings.enablePerpage;

            Main_Control.hid.SetOSWheelScrollSpeed(settings.scrollSpeed, settings.enablePerpage);

            modeData.Save();
        }

        /// <summary>
        /// Shared by the four polling labels; the label Name set in CreateControlsFromXml picks the
        /// rate, and the other three are cleared. The rate is stored and saved but not sent through
        /// hid here. A name matching no case saves unchanged settings.
        /// </summary>
        void lblSettingPollingRate_Click(object sender, EventArgs e)
        {
            FelineLabel lbl = (FelineLabel)sender;
            App.Struct.SettingsData settings = modeData.settingsData;

            switch (lbl.Name)
            {
                case "125Hz":
                    settings.pollingRate = App.Struct.SettingsData.POLLING_RATE.RATE_125HZ;

                    lblSetting125Hz.IsSelected = true;

                    lblSetting250Hz.IsSelected = false;
                    lblSetting500Hz.IsSelected = false;
                    lblSetting1000Hz.IsSelected = false;
                    break;
                case "250Hz":
                    settings.pollingRate = App.Struct.SettingsData.POLLING_RATE.RATE_250HZ;

                    lblSetting250Hz.IsSelected = true;

                    lblSetting125Hz.IsSelected = false;
                    lblSetting500Hz.IsSelected = false;
                    lblSetting1000Hz.IsSelected = false;
                    break;
                case "500Hz":
                    settings.pollingRate = App.Struct.SettingsData.POLLING_RATE.RATE_500HZ;

                    lblSetting500Hz.IsSelected = true;

                    lblSetting125Hz.IsSelected = false;
                    lblSetting250Hz.IsSelected = false;
                    lblSetting1000Hz.IsSelected = false;
                    break;
                case "1000Hz":
                    settings.pollingRate = App.Struct.SettingsData.POLLING_RATE.RATE_1000HZ;

                    lblSetting1000Hz.IsSelected = true;

                    lblSetting125Hz.IsSelected = false;
                    lblSetting250Hz.IsSelected = false;
                    lblSetting500Hz.IsSelected = false;
                    break;
            }
            modeData.Save();
        }


        /// <summary>
        /// Finds the clicked label's position in lblSettingStage and makes it the current stage,
        /// e.g. the third label gives index 2. Null slots never equal the sender; a sender not in
        /// the array changes nothing and nothing is saved.
        /// </summary>
        void lblSettingStage_Click(object sender, EventArgs e)
        {
            FelineLabel fl = (FelineLabel)sender;
            int iIndex = 0;
            foreach (FelineLabel flb in lblSettingStage)
            {
                if (fl == flb)
                {
                    App.Struct.SettingsData settings = modeData.settingsData;
                    settings.CurrentDPIStage = (MouseDPIStageTypes)(iIndex);
                    ChangeCurDPIStage(iIndex);
                    UpdateDpiComponents(iIndex);
                    TxtSettingStageNumber(iIndex);
                    sldSettingSensitivitySlider.Refresh();
                    modeData.Save();

                    return;
                }
                iIndex++;
            }
    
        }

        /// <summary>
        /// In XY mode the slider gets X and Y. In single mode it gets X, and Y is overwritten with
        /// X in the settings and in both boxes, e.g. X 1600 and Y 800 become 1600 and 1600.
        /// </summary>
        void UpdateDpiComponents(int dpiIndex)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            if (settings.enableXY)
            {
                sldSettingSensitivitySlider.ValueUpper = settings.MouseDPIs[dpiIndex].DPI_X;
                sldSettingSensitivitySlider.ValueLower = settings.MouseDPIs[dpiIndex].DPI_Y;
            }
            else
            {
                sldSettingSensitivitySlider.Value = settings.MouseDPIs[dpiIndex].DPI_X;
                settings.MouseDPIs[dpiIndex].DPI_Y = settings.MouseDPIs[dpiIndex].DPI_X;
                txtSettingStageX[dpiIndex].Text = settings.MouseDPIs[dpiIndex].DPI_X.ToString();
                    txtSettingStageY[dpiIndex].Text = settings.MouseDPIs[dpiIndex].DPI_Y.ToString();
            }
            
        }

        /// <summary>
        /// Set by any key pressed in a stage box; only ClickAutoEvent clears it, so an Enter commit
        /// leaves it set and the next ClickAutoEvent commits again.
        /// </summary>
        Boolean btxtkeypress = false;
        void txtSettingStage_KeyPress(object sender, KeyPressEventArgs e)
        {
             btxtkeypress = true;

            // Only digits and control characters are let through, so typing "a" is dropped while
            // Backspace and Enter still work.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }


            // Enter commits all stage boxes at once, not just the one typed in: each is clamped to
            // 100 to 8200, stored in MouseDPIs, and the current stage's slider is updated.
            if (e.KeyChar == (char)Keys.Enter)
            {
                App.Struct.SettingsData settings = modeData.settingsData;
                Byte CurDPIStage = (byte)(settings.CurrentDPIStage);
                for (Int32 i = 0; i < CommDefine.DPI_STAGE; i++)
                {
                    // A box that doesn't parse, such as an empty one, is set to the minimum first,
                    // so the Convert.ToInt32 calls below only see numbers.
                    if (!Int32.TryParse(txtSettingStageX[i].Text, out _))
                    {
                        txtSettingStageX[i].Text = m_iMinNum.ToString();
                    }

                    if (!Int32.TryParse(txtSettingStageY[i].Text, out _))
                    {
                        txtSettingStageY[i].Text = m_iMinNum.ToString();
                    }

                    if (Convert.ToInt32(txtSettingStageX[i].Text) < m_iMinNum)
                    {
                        txtSettingStageX[i].Text = m_iMinNum.ToString();
                    }

                    if (Convert.ToInt32(txtSettingStageY[i].Text) < m_iMinNum)
                    {
                        txtSettingStageY[i].Text = m_iMinNum.ToString();
                    }

                    if (Convert.ToInt32(txtSettingStageX[i].Text) > m_iMaxNum)
                    {
                        txtSettingStageX[i].Text = m_iMaxNum.ToString();
                    }

                    if (Convert.ToInt32(txtSettingStageY[i].Text) > m_iMaxNum)
                    {
                        txtSettingStageY[i].Text = m_iMaxNum.ToString();
                    }

                    settings.MouseDPIs[i].DPI_X = Convert.ToInt32(txtSettingStageX[i].Text);
                    settings.MouseDPIs[i].DPI_Y = Convert.ToInt32(txtSettingStageY[i].Text);

                    if (CurDPIStage == i )
                    {
                        UpdateDpiComponents((byte)(settings.CurrentDPIStage));
                    }
                }

                Refresh();
                modeData.Save();
            }
        }

        void txtSettingStage_TextChanged(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Both hover handlers do the same thing: every stage with StageCheck set gets BmpDisable
        /// on its X and Y labels, and unchecked stages are left alone.
        /// </summary>
        void lblSettingStage_MouseEnter(object sender, EventArgs e)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            for (int i = 0; i < CommDefine.DPI_STAGE; i++)
            {
                if(settings.StageCheck [i])
                {
                    lblSettingStageX[i].Image = lblSettingStageX[i].BmpDisable;
                    lblSettingStageY[i].Image = lblSettingStageY[i].BmpDisable;
                }
            }
        }

        void lblSettingStage_MouseLeave(object sender, EventArgs e)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            for (int i = 0; i < CommDefine.DPI_STAGE; i++)
            {
                if (settings.StageCheck[i])
                {
                    lblSettingStageX[i].Image = lblSettingStageX[i].BmpDisable;
                    lblSettingStageY[i].Image = lblSettingStageY[i].BmpDisable;
                }
            }
        }

        /// <summary>
        /// Makes exactly one stage checked: index iIndex gets BmpDisable images and true, all
        /// others BmpNormal and false, in both settings.StageCheck and SettingStageCheck. Every X
        /// and Y label slot must be filled, or this throws.
        /// </summary>
        void ChangeCurDPIStage(Int32 iIndex)
        {
            App.Struct.SettingsData settings = modeData.settingsData;
            for (int i = 0; i < lblSettingStageX.Length; i++)
            {
                if (i == iIndex)
                {
                    lblSettingStageX[i].Image = lblSettingStageX[i].BmpDisable;
                    lblSettingStageY[i].Image = lblSettingStageY[i].BmpDisable;
                    settings.StageCheck[i] = true;
                    SettingStageCheck[i] = settings.StageCheck[i];
                }
                else
                {
                    lblSettingStageX[i].Image = lblSettingStageX[i].BmpNormal;
                    lblSettingStageY[i].Image = lblSettingStageY[i].BmpNormal;
                    settings.StageCheck[i] = false;
                    SettingStageCheck[i] = settings.StageCheck[i];
                }

            }
        }

        /// <summary>
        /// index is AllowDPIStage: it shows the mask of the first stage past the allowed count,
        /// e.g. 1 (two stages) shows mask[2], "Stage3Mask". Index 4 hides them all, mask[0] is
        /// never changed, and other values leave the masks as they are.
        /// </summary>
        void ChangeImglblSettingStage(Int32 index)
        {
            switch (index)      //Gray (Selector) Index Setting
            {
                case 0:
                    lblSettingStageMask[1].Visible = true;
                    lblSettingStageMask[2].Visible = false;
                    lblSettingStageMask[3].Visible = false;
                    lblSettingStageMask[4].Visible = false;
                    break;
                case 1:
                    lblSettingStageMask[1].Visible = false;
                    lblSettingStageMask[2].Visible = true;
                    lblSettingStageMask[3].Visible = false;
                    lblSettingStageMask[4].Visible = false;
                    break;
                case 2:
                    lblSettingStageMask[1].Visible = false;
                    lblSettingStageMask[2].Visible = false;
                    lblSettingStageMask[3].Visible = true;
                    lblSettingStageMask[4].Visible = false;
                    break; 
                case 3:
                    lblSettingStageMask[1].Visible = false;
                    lblSettingStageMask[2].Visible = false;
                    lblSettingStageMask[3].Visible = false;
                    lblSettingStageMask[4].Visible = true;
                    break;
                case 4:
                    lblSettingStageMask[1].Visible = false;
                    lblSettingStageMask[2].Visible = false;
                    lblSettingStageMask[3].Visible = false;
                    lblSettingStageMask[4].Visible = false;
                    break;
            }
        }

        /// <summary>
        /// A stage box's value as a commit takes it: empty or non-numeric text is the minimum, and
        /// the value is held within the range of 100 to 8200, which fits in Int16.
        /// </summary>
        Int16 StageBoxValue(TextBox tb)
        {
            Int32 iValue;
            if (!Int32.TryParse(tb.Text, out iValue))
                iValue = m_iMinNum;
            // Example: "abc" gives 100, "50" gives 100, "9000" gives 8200, "1600" gives 1600; the
            // result is at most 8200, so the Int16 cast keeps the value.
            return (Int16)Math.Min(Math.Max(iValue, m_iMinNum), m_iMaxNum);
        }

        /// <summary>
        /// Loads the slider's upper and lower values from the stage's text boxes, text not yet
        /// committed included. Indexes outside 0 to 4 do nothing.
        /// </summary>
        void TxtSettingStageNumber(Int32 index)
        {
                 // Each case takes the box pair of that stage and sets both slider values whether
                 // or not XY mode is on; e.g. index 2 with "1600" and "9000" sets 1600 and 8200.
                 switch (index)
               {
                       case 0:
               
                 sldSettingSensitivitySlider.ValueUpper = StageBoxValue(txtSettingStageX[0]);
                 sldSettingSensitivitySlider.ValueLower = StageBoxValue(txtSettingStageY[0]);
                   break;
                case 1:
                   sldSettingSensitivitySlider.ValueUpper = StageBoxValue(txtSettingStageX[1]);
                  sldSettingSensitivitySlider.ValueLower = StageBoxValue(txtSettingStageY[1]);
                       break;
                  case 2:
                  sldSettingSensitivitySlider.ValueUpper = StageBoxValue(txtSettingStageX[2]);
                  sldSettingSensitivitySlider.ValueLower = StageBoxValue(txtSettingStageY[2]);
                       break;
                   case 3:
                  sldSettingSensitivitySlider.ValueUpper = StageBoxValue(txtSettingStageX[3]);
                  sldSettingSensitivitySlider.ValueLower = StageBoxValue(txtSettingStageY[3]);
                       break;
                  case 4:
                  sldSettingSensitivitySlider.ValueUpper = StageBoxValue(txtSettingStageX[4]);
                  sldSettingSensitivitySlider.ValueLower = StageBoxValue(txtSettingStageY[4]);
                       break;
                     }

                  
            }


        #region CreateControlsFromXml
        /// <summary>
        /// Filled by CreateControlsFromXml when a matching Name appears and null until then; the
        /// handlers use them without null checks, so the layout XML must provide each one.
        /// </summary>
        FelineLabel lblSetting125Hz;
        FelineLabel lblSetting250Hz;
        FelineLabel lblSetting500Hz;
        FelineLabel lblSetting1000Hz;
        FelineLabel lblSettingEnableXYSensitivity;
        /// <summary>
        /// The slider bound to the current stage's DPI; created from the "SensitivitySlider" node
        /// and used by OnSliderMove, UpdateDpiComponents and TxtSettingStageNumber.
        /// </summary>
        FelineSlider sldSettingSensitivitySlider;
        FelineLabel lblSettingSensitivitySliderChange;

        FelineLabel lblSettingLiftOn;
        FelineLabel lblSettingPointerPrecision;
        FelineLabel lblSettingPerPage;
       
        FelineLabel lblSettingNumberOfStage;
        /// <summary>
        /// Stage-count menu placed below lblSettingNumberOfStage; its selected index is
        /// AllowDPIStage.
        /// </summary>
        GARREVEX.DropDownMenu ddmSettingNumberOfStage;

        #endregion

       
    }
}
