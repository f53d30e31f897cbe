/*
 * Runs the lighting settings panel. The constructor loads a per-language layout XML, turns each
 * Label node into a FelineLabel bound to a handler, and sets up a brightness slider. Each handler
 * edits the current mode's lightData, mirrors the choice into the feline flags and label states,
 * sends a preview through Main_Control.hid and saves the mode data. PutAllSetting goes the other
 * way, rebuilding every control and device preview from lightData when a lighting refresh message
 * arrives. In background mode a mouse drag paints every button it covers with the selected colour
 * through ChangeLightingButtonColor.
 */
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System;
using System.Xml;

namespace App
{
  /// <summary>
  /// The saved values live in modeData.lightData. The feline object holds the selection flags the
  /// labels read when they are created, and the handlers keep those flags in step with lightData.
  /// </summary>
  public class LightingPanel : Panel
  {
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// CreateControlsFromXml falls back to the panel itself when this is null, which is the case on
    /// the constructor's call.
    /// </summary>
    public Control TargetParent;
    /// <summary>
    /// Loads the layout XML and its images, and carries the per-control flags: colour, button
    /// region, effect button, lighting type, and the sync and off switches.
    /// </summary>
    private Feline feline = new Feline();
    /// <summary>
    /// Per-button copy of ld.btnColorCheck, written in the same places; lightData holds the copy
    /// that gets saved.
    /// </summary>
    private bool[] LightingButtonCheck = new bool[CommDefine.MOUSE_NORMAL_NUM];
    /// <summary>
    /// Colour of the button last painted by ChangeLightingButtonColor; its R, G and B go to the
    /// device preview.
    /// </summary>
    public Color usecolor;
    private ToolTip toolTip1 = new System.Windows.Forms.ToolTip();
    /// <summary>
    /// Read once when the panel is created, so a later reassignment of g_Setting.currentModeData is
    /// not seen through this field.
    /// </summary>
    private App.Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;

 /// <summary>
 /// Starts as the panel background, but LoadSlider hands it to the slider body and then overwrites
 /// it with the slider head image.
 /// </summary>
 private Bitmap bmpFrmNormal;
 private Bitmap bmpFrmOver;

    /// <summary>
    /// Indexed from zero while the XML names count from one, so the label named Color1 lands at
    /// index 0. A slot stays null when its name is missing from the XML, and the handlers index
    /// every slot, so the layout file must define each name.
    /// </summary>
    private FelineLabel[] lblLightingColorRect = new FelineLabel[CommDefine.COLOR_DEFAULT_NUM];
    private FelineLabel lblLightingBackgroundLighting;
    private FelineLabel lblLightingLightingEffect;
    private FelineLabel lblLightingSyncWithSystem;
    private FelineLabel lblDisableLighting;
    private FelineLabel lblDisableLighting1;
    private FelineLabel[] lblLightingButton = new FelineLabel[CommDefine.mouse_lighting_num];
    private FelineLabel[] lblLightingButtonRegion = new FelineLabel[CommDefine.mouse_lighting_num];
    private FelineLabel lblLightingButtonMask;
    private FelineLabel[] lblLightingEffectButton = new FelineLabel[CommDefine.mouse_lighting_num];
    private FelineLabel lblLightingLightingEffectPage;
    /// <summary>
    /// Brightness slider with a range of 0 to 100, set up by LoadSlider; its moves reach
    /// OnSliderMove.
    /// </summary>
    private GARREVEX.PngHSliderBar m_SdBrightness = new GARREVEX.PngHSliderBar();

    #region 背光滑鼠圓形區域滑動選取效果
      /// <summary>
      /// True from a mouse down inside m_drawRect in background mode until the next mouse up. While
      /// it is true, OnPaintBackground draws the rubber band.
      /// </summary>
      private bool m_bRectButton;
      /// <summary>
      /// Drag start point and latest in-area point, both in panel coordinates.
      /// </summary>
      private Point m_ptFirst, m_ptLast;
      /// <summary>
      /// Only presses inside this area start a drag. Contains counts x from 26 to 475 and y from 77
      /// to 401, with the right and bottom edges left out.
      /// </summary>
      private Rectangle m_drawRect = new Rectangle(26, 77, 450, 325);
    #endregion
    
    public LightingPanel()
    {
      InitializeComponent();

      // The layout comes from the current language folder and must be loaded before the image
      // lookups below read their entries from it.
      string langFormPath = Main_Control.g_Setting.CurrentLangFolder;
      feline.XmlSetting.Load(langFormPath + "LightingSetting.xml");
      
      bmpFrmNormal = feline.GetImageFile("MainForm/Picture/Normal/File");
      bmpFrmOver = feline.GetImageFile("MainForm/Picture/MouseOver/File");
      // Shapes the panel's window from the normal bitmap before LoadSlider replaces that field.
      GARREVEX.BitmapRegion.CreateControlRegion(this, bmpFrmNormal);
      // Walks the whole document; later handlers and PutAllSetting assume every named label was
      // found here.
      CreateControlsFromXml(feline.XmlSetting.DocumentElement);
      
      // Must follow the image loads, because LoadSlider builds the slider from bmpFrmNormal and
      // bmpFrmOver.
      this.LoadSlider();
      // Every slider move then stores the brightness, saves and broadcasts a lighting refresh.
      this.m_SdBrightness.callbackMove = new GARREVEX.PngHSliderBar.CallbackMove(this.OnSliderMove);

      #region ToolTip
      // ToolTip delays are in milliseconds: the brightness tip shows 100 ms after hover and stays
      // for 5 s. ShowAlways lets it appear while the form is inactive.
      toolTip1.AutoPopDelay = 5000;
      toolTip1.InitialDelay = 100;
      toolTip1.ReshowDelay = 100;
      toolTip1.ShowAlways = true;
      #endregion
    }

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
      components = new System.ComponentModel.Container();
    }

    /// <summary>
    /// Builds the brightness slider in two passes that share one ButtonInfo: first the body, then
    /// the knob.
    /// </summary>
    private void LoadSlider()
    {
      XmlDocument doc = Main_Control.g_Setting.xmlSkinSet;
      string skinfilePath = Main_Control.g_Setting.CurrentLangFolder; //获取语系皮肤資料夾的路径

      // First pass: the panel bitmaps and the root/LIGHTING node describe the slider body, and
      // btnStr picks its SLIDER_BRIGHTNESS entry.
      GARREVEX.ButtonInfo btnInfo = new GARREVEX.ButtonInfo(bmpFrmNormal, bmpFrmOver, bmpFrmOver, bmpFrmNormal, bmpFrmOver, null);
      XmlDocument docBtn = Main_Control.g_Setting.xmlBtnSet;
      btnInfo.xmlNode = docBtn.SelectSingleNode("root/LIGHTING");
      btnInfo.parent = this;
      btnInfo.btnStr = "SLIDER_BRIGHTNESS";
      this.m_SdBrightness.init(btnInfo, false);
      GARREVEX.BitmapBtn ControlBar = this.m_SdBrightness.ControlBar;

      // The skin folder is the language folder plus "Skins\". This assignment overwrites the panel
      // field that held the background.
      this.bmpFrmNormal = GARREVEX.PublicObj.GetImageFile("root/SLIDER_HEAD/NORMAL", doc, skinfilePath + "Skins" + "\\");
      btnInfo.SetBmp(bmpFrmNormal, bmpFrmNormal, bmpFrmNormal, bmpFrmNormal, bmpFrmNormal, null);
      btnInfo.xmlNode = docBtn.SelectSingleNode("root/SLIDER_HEAD");
      // Second pass: the same ButtonInfo now uses the head image and the SLIDER_HEAD node, and the
      // knob is parented to the slider, not the panel.
      btnInfo.parent = this.m_SdBrightness;
      ControlBar.InitBtn(btnInfo, "BTN");

      this.m_SdBrightness.MinSliderValue = 0;
      this.m_SdBrightness.MaxSliderValue = 100;
      // Steps of 33 from 0 give 0, 33, 66 and 99; the tooltip code shows 99 as 100.
      this.m_SdBrightness.SliderStepValue = 33;
    }

    // Control event handler
    private void OnSliderMove(object sender, int iValue)
    {
      // Stores the slider value as the brightness byte. Convert.ToByte throws above 255, which the
      // 0 to 100 range stays clear of.
      Struct.LightingData ld = modeData.lightData;
      ld.brightness = Convert.ToByte(iValue);
      // Rounding applies to the tooltip only: after three steps of 33 the stored byte is 99 and
      // the tip reads 100.
      int iShownBrightness = modeData.lightData.brightness;
      if (iShownBrightness >= 99)
        iShownBrightness = 100;
      this.toolTip1.SetToolTip(m_SdBrightness, iShownBrightness.ToString());
      this.toolTip1.SetToolTip(m_SdBrightness.ControlBar, iShownBrightness.ToString());
      // Saves first, then broadcasts MSG_REFRESH_LIGHTING, the message PutAllSetting handles by
      // rebuilding the lighting controls and previews.
      modeData.Save();//儲存modeData裡的lightingData
      Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
    }

    /// <summary>
    /// Refresh entry point. Only a SettingEvent does anything; when the call comes from another
    /// thread, Invoke re-runs it on the UI thread and this call returns at once.
    /// </summary>
    public void PutAllSetting(object sender, EventArgs e)
    {
      if (InvokeRequired)
      {
        Invoke(new Action<object, EventArgs>(PutAllSetting), sender, e);
        return;
      }      

      if (e is SettingEvent)
      {
        // Drawing stays suspended for the whole rebuild and is resumed inside the same branch, so
        // the many label changes appear together.
        DrawingControl.SuspendDrawing(this);
       
            App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;
            // Points the mode file at the current profile before any Save in this method or in
            // ChangeLightingButtonColor, so those saves go to "<ProfilePath><CurProfileName>.xml".
            // Other message kinds do only this.
            modeData.FullFilePathName = profileData.ProfilePath + profileData.CurProfileName + ".xml";
            SettingEvent se = (SettingEvent)e;//判斷哪個動作回傳到此並執行
            if (se.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_ALL 
                || se.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING)
            {
                App.Struct.LightingData ld = modeData.lightData;//設定modeData選項後回來讓ld獲取modeData的變更

                //========================單取色==============================
                for (int i = 0; i < CommDefine.COLOR_DEFAULT_NUM; i++)
                {
                    // Clears every swatch, then marks the single saved one; m_iSelColor must be
                    // below COLOR_DEFAULT_NUM or the indexing throws.
                    lblLightingColorRect[i].IsSelected = false;
                    feline.Colorindex[i] = false;
                }

                lblLightingColorRect[ld.m_iSelColor].IsSelected = true;
                feline.Colorindex[ld.m_iSelColor] = true;
                ld.LightingColorRectCheck[ld.m_iSelColor] = true;

                //===========================slider=============================
                this.m_SdBrightness.Value = ld.brightness;
                // Same 99 to 100 display rounding as in OnSliderMove. The stored brightness is not
                // changed.
                int iShownBrightness = modeData.lightData.brightness;
                if (iShownBrightness >= 99)
                    iShownBrightness = 100;
                this.toolTip1.SetToolTip(m_SdBrightness, iShownBrightness.ToString());
                this.toolTip1.SetToolTip(m_SdBrightness.ControlBar, iShownBrightness.ToString());

                //==========================關閉燈光===========================
                feline.EnableSyncWithSystem = ld.enableSyncWithSystem;
                // Both off labels show the same flag, and the sync label mirrors the saved
                // setting.
                lblLightingSyncWithSystem.IsSelected = ld.enableSyncWithSystem;

                feline.EnableDisableLighting = ld.enableDisLight;
                lblDisableLighting.IsSelected = ld.enableDisLight;
                lblDisableLighting1.IsSelected = ld.enableDisLight;

                // The body does not use cl, so it gives the same result however many times it
                // runs. It runs only if the panel holds some control other than the two off
                // labels.
                foreach (Control cl in this.Controls)
                {
                    if (this.lblDisableLighting != cl && this.lblDisableLighting1 != cl)
                    {
                        lblLightingBackgroundLighting.IsDisabled = feline.EnableDisableLighting;
                        lblLightingLightingEffect.IsDisabled = feline.EnableDisableLighting;
                        lblLightingSyncWithSystem.IsDisabled = feline.EnableDisableLighting;
                        m_SdBrightness.ControlBar.Enabled = !feline.EnableDisableLighting;//滑桿
                        for (int i = 0; i < CommDefine.COLOR_DEFAULT_NUM; i++)
                        {
                            lblLightingColorRect[i].IsDisabled = feline.EnableDisableLighting;
                        }
                        for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
                        {
                            lblLightingButton[i].IsDisabled = feline.EnableDisableLighting;
                            lblLightingButtonRegion[i].IsDisabled = feline.EnableDisableLighting;
                        }
                    }
                }
                // With lighting off the slider shows 0, while ld.brightness keeps its stored
                // value. Turning lighting back on then restores the slider through the assignment
                // above.
                if (ld.enableDisLight == true)
                {
                    this.m_SdBrightness.Value = 0;
                }


                // Switches on the enum name. Only BackLighting and EffectLighting are handled; any
                // other kind leaves the previews and the effect page as they were.
                switch (ld.lightKind.ToString())
                {
                    case "BackLighting":
                        // The device is switched to background mode before the per-button previews
                        // are sent.
                        Main_Control.hid.PreviewLightingSwitch((int)FelineLightingType.Background);
                        feline.LightingType = FelineLightingType.Background;
                        lblLightingLightingEffectPage.Visible = false;
                        lblLightingBackgroundLighting.IsSelected = true;
                        lblLightingLightingEffect.IsSelected = false;
                        lblLightingButtonMask.Visible = false;
                        lblLightingLightingEffectPage.Visible = false;

                        for (int j = 0; j < CommDefine.mouse_lighting_num; j++)
                        {
                            lblLightingEffectButton[j].Visible = false;  
                            lblLightingButtonRegion[j].Visible = false;


                            // A coloured button swaps its plain label for its region image and
                            // resends its colour; each such call also saves. An uncoloured button
                            // is sent zero R, G and B, with 0x64 in the slot where
                            // ChangeLightingButtonColor passes brightness.
                            if (ld.btnColorCheck[j] == true)
                            {
                                lblLightingButton[j].Visible = false;   
                                lblLightingButtonRegion[j].Visible = true;


                                ChangeLightingButtonColor(ld.btnColor[j], j, true, true);
                            }
                            else
                            {
                                lblLightingButton[j].Visible = true;
                                Main_Control.hid.PreviewBackgroundlighting(j, 0x64, 0, 0, 0, false);
                            }
                        }
                        break;
                    case "EffectLighting":
                        Main_Control.hid.PreviewLightingSwitch((int)FelineLightingType.Effect);
                        // effect_data starts as a fresh default and then carries whatever the last
                        // loaded file put in it forward to later buttons.
                        App.Struct.EffectData effect_data = new App.Struct.EffectData();
                        Struct.EffDocument effect_Doc = new Struct.EffDocument();//產生effect檔案
                        feline.LightingType = FelineLightingType.Effect;
                        lblLightingBackgroundLighting.IsSelected = false;
                        lblLightingLightingEffect.IsSelected = true;
                        lblLightingButtonMask.Visible = true;
                        lblLightingLightingEffectPage.Visible = true;
                        // Counts buttons with no effect checked. If every button is unchecked, a
                        // built-in preview is sent after the loop.
                        int count = 0;
                        for (int j = 0; j < CommDefine.mouse_lighting_num; j++)
                        {
                                lblLightingEffectButton[j].Visible = true;   
                                lblLightingButtonRegion[j].Visible = false;  

                                // ld.effItem is a scratch slot that is overwritten for each button
                                // from that button's key. A kind string matching none of the three
                                // cases leaves the previous button's kind in place.
                                ld.effItem.name = ld.mouselightingkeys[j].effectname;
                                switch (ld.mouselightingkeys[j].effectKind)
                                {
                                    case "EffectModeAll":  
                                        ld.effItem.kind = Struct.EffectData.EffectModeKind.EffectModeAll;
                                        break;
                                    case "EffectModeBreathing":  
                                        ld.effItem.kind = Struct.EffectData.EffectModeKind.EffectModeBreathing;
                                        break;
                                    case "EffectModeCycle":
                                        ld.effItem.kind = Struct.EffectData.EffectModeKind.EffectModeCycle;
                                        break;
                                    default:
                                        break;
                                }
                                ld.effItem.iID = ld.mouselightingkeys[j].effectID;
                                if (ld.btnEffectCheck[j] == true)
                                {
                                    // Indices 1 to 4 act as one group: an effect checked on any of
                                    // them marks all four as selected.
                                    if ((j == 1 || j == 2 || j == 3 || j == 4))
                                    {
                                        for (int k = 1; k < 5; k++)
                                        {
                                            lblLightingEffectButton[k].IsSelected = true;
                                            feline.BtnEffect[k] = lblLightingEffectButton[k].IsSelected;
                                            ld.btnEffectCheck[k] = lblLightingEffectButton[k].IsSelected;
                                        }
                                    }
                                    else
                                    {
                                        lblLightingEffectButton[j].IsSelected = true;
                                        feline.BtnEffect[j] = lblLightingEffectButton[j].IsSelected;
                                        ld.btnEffectCheck[j] = lblLightingEffectButton[j].IsSelected;
                                    }
                                    // GetEffFileManage returns null for EffectModeAll, so the
                                    // key's kind must be Cycle or Breathing here. The path is the
                                    // manager folder, then the effect name, then the extension.
                                    Struct.FileManage mouse_fm = GetEffFileManage(ld.effItem.kind);
                                    effect_Doc.FullFilePathName = mouse_fm.FilePath + ld.effItem.name + mouse_fm.FileExtension;
                                    effect_Doc.kind = ld.effItem.kind;
                                    effect_data = effect_Doc.LoadData();
                                    effect_data.effMode = ld.effItem.kind;
                                    // Each checked button gets its own preview, with the off
                                    // switch passed along.
                                    Main_Control.hid.PreviewlightingEffect(j, effect_data, ld.enableDisLight);
                                }
                                else
                                { 
                                    lblLightingEffectButton[j].IsSelected = false;
                                    feline.BtnEffect[j] = lblLightingEffectButton[j].IsSelected;
                                    ld.btnEffectCheck[j] = lblLightingEffectButton[j].IsSelected;
                                    // With lighting off, unchecked buttons still get a preview
                                    // carrying the off flag. Buttons 0, 5 and 6 are forced to
                                    // EffectModeAll first.
                                    if (ld.enableDisLight == true)
                                    {
                                        if (j == 0 || j == 5 || j == 6)
                                        {
                                            ld.effItem.kind = Struct.EffectData.EffectModeKind.EffectModeAll;
                                            effect_data.effMode = ld.effItem.kind;
                                            Main_Control.hid.PreviewlightingEffect(j, effect_data, ld.enableDisLight);
                                        }
                                        else
                                        {
                                            Main_Control.hid.PreviewlightingEffect(j, effect_data, ld.enableDisLight);
                                        }
                                    }
                                    count++;
                                }
                        }
                        // When no button has an effect, buttons 0, 5 and 6 breathe and buttons 1
                        // to 4 cycle leftwards, both over red, green and blue with duration 2.
                        // effect_data is reused, so fields not set here keep their earlier values.
                        if (count == CommDefine.mouse_lighting_num)
                        {
                            for (int j = 0; j < CommDefine.mouse_lighting_num; j++)
                            {
                                if (j == 0 || j == 5 || j == 6)
                                {
                                    effect_data.effMode = Struct.EffectData.EffectModeKind.EffectModeBreathing;
                                    effect_data.duration = 2;
                                    effect_data.controlList[0].r = 0xff;
                                    effect_data.controlList[0].g = 0;
                                    effect_data.controlList[0].b = 0;
                                    effect_data.controlList[1].r = 0;
                                    effect_data.controlList[1].g = 0xff;
                                    effect_data.controlList[1].b = 0;
                                    effect_data.controlList[2].r = 0;
                                    effect_data.controlList[2].g = 0;
                                    effect_data.controlList[2].b = 0xff;
                                    Main_Control.hid.PreviewlightingEffect(j, effect_data, ld.enableDisLight);
                                }
                                if ((j == 1 || j == 2 || j == 3 || j == 4))
                                {
                                    effect_data.effMode = Struct.EffectData.EffectModeKind.EffectModeCycle;
                                    effect_data.duration = 2;
                                    effect_data.direction = Struct.EffectData.EffectDirection.EffectLeft;
                                    effect_data.controlList[0].r = 0xff;
                                    effect_data.controlList[0].g = 0;
                                    effect_data.controlList[0].b = 0;
                                    effect_data.controlList[1].r = 0;
                                    effect_data.controlList[1].g = 0xff;
                                    effect_data.controlList[1].b = 0;
                                    effect_data.controlList[2].r = 0;
                                    effect_data.controlList[2].g = 0;
                                    effect_data.controlList[2].b = 0xff;
                                    Main_Control.hid.PreviewlightingEffect(j, effect_data, ld.enableDisLight);
                                }
                            }
                        }
                        break;
                }
            }
          DrawingControl.ResumeDrawing(this);        
      }
    }

    /// <summary>
    /// Walks the node's children depth first. Each Label becomes a FelineLabel, is matched to a
    /// field by its Name attribute and is added to TargetParent. Labels found in nested nodes go
    /// into that same flat parent, not into their XML parent.
    /// </summary>
    public void CreateControlsFromXml(XmlNode node)
    {
      if (TargetParent == null)
        TargetParent = this;

      foreach (XmlNode subNode in node.ChildNodes)
      {
        if (subNode.Name == "Label")
        {
          FelineLabel lbl = new FelineLabel(subNode, feline);
          XmlElement element = (XmlElement)subNode;

          // The initial states come from the feline flags. PutAllSetting later overwrites them
          // from lightData.
          if (element.GetAttribute("Name") == "BackgroundLighting")
          {
            lblLightingBackgroundLighting = lbl;
            lblLightingBackgroundLighting.Click += new EventHandler(lblLightingBackgroundLighting_Click);//update modeData.lightData裡的btnColor與UI點的位置
            lbl.IsSelected = (feline.LightingType == FelineLightingType.Background);
          }
          else if (element.GetAttribute("Name") == "EffectLighting")
          {
            lblLightingLightingEffect = lbl;
            lblLightingLightingEffect.Click += new EventHandler(lblLightingLightingEffect_Click);
            lbl.IsSelected = (feline.LightingType == FelineLightingType.Effect);
          }
          else if (element.GetAttribute("Name") == "EffectLightingPage")
          {
            lblLightingLightingEffectPage = lbl;
            lblLightingLightingEffectPage.Visible = false;
          }
          else if (element.GetAttribute("Name") == "lightingSyncWithSystem")
          {
            lblLightingSyncWithSystem = lbl;
            lblLightingSyncWithSystem.Click += new EventHandler(lblLightingSyncWithSystem_Click);
            lbl.IsSelected = (feline.EnableSyncWithSystem);
          }
          else if (element.GetAttribute("Name") == "DisableLighting")
          {
            lblDisableLighting = lbl;
            lblDisableLighting.Click += new EventHandler(lblDisableLighting_Click);
            lbl.IsSelected = feline.EnableDisableLighting;
          }
            //光源的off
          else if (element.GetAttribute("Name") == "DisableLighting1")
          {
            lblDisableLighting1 = lbl;
            // Both off labels share one handler and one feline flag.
            lblDisableLighting1.Click += new EventHandler(lblDisableLighting_Click);
            lbl.IsSelected = feline.EnableDisableLighting;
          }
          else if (element.GetAttribute("Name") == "ButtonMask")
          {
            lblLightingButtonMask = lbl;
            lblLightingButtonMask.Visible = false;
          }

            //singe 24color
          for (int i = 0; i < CommDefine.COLOR_DEFAULT_NUM; i++)
          {
            // Names count from one, so "Color1" fills index 0. These loops run for every label,
            // including those matched above; exact string comparison keeps "Button1" and
            // "ButtonRegion1" apart.
            string temp = string.Format("Color{0}", (i + 1).ToString());
            if (element.GetAttribute("Name") == temp)
            {
              lblLightingColorRect[i] = lbl;
              lblLightingColorRect[i].Click += new EventHandler(lblLightingColorRect_Click);
              lbl.IsSelected = feline.Colorindex[i];
            }
          }

            //color button
          for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
          {
            string temp = string.Format("Button{0}", (i + 1).ToString());
            if (element.GetAttribute("Name") == temp)
            {
              lblLightingButton[i] = lbl;
              lblLightingButton[i].Click += new EventHandler(lblLightingButton_Click);
            }
          }

          for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
          {
            string temp = string.Format("ButtonRegion{0}", (i + 1).ToString());
            if (element.GetAttribute("Name") == temp)
            {
              lblLightingButtonRegion[i] = lbl;
              lblLightingButtonRegion[i].Visible = false;
              lblLightingButtonRegion[i].Click += new EventHandler(this.lblLightingButtonRegion_Click);
              lblLightingButtonRegion[i].MouseEnter += new System.EventHandler(this.lblLightingButtonRegion_MouseEnter);
              lblLightingButtonRegion[i].MouseLeave += new System.EventHandler(this.lblLightingButtonRegion_MouseLeave);
              // IsSelected takes the old BtnReg value before the flag is forced to true, so after
              // construction every found region's flag reads true.
              lbl.IsSelected = feline.BtnReg[i];            //還原所選取的鈕
              feline.BtnReg[i] = true;
            }
          }

            //effect button
          for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
          {
            string temp = string.Format("EffectButton{0}", (i + 1).ToString());
            if (element.GetAttribute("Name") == temp)
            {
              lblLightingEffectButton[i] = lbl;
              lblLightingEffectButton[i].Visible = false;
              lblLightingEffectButton[i].Click += new EventHandler(this.lblLightingEffectButton_Click);
              lbl.IsSelected = feline.BtnEffect[i];
            }
          }
          // Added whether or not its name matched a field, so an unmatched label is still shown.
          TargetParent.Controls.Add(lbl);
        }
        // Recurses after adding, so parents are added before their descendants.
        if (subNode.HasChildNodes)
        {
          this.CreateControlsFromXml(subNode);
        }
      }
    }

    /// <summary>
    /// Switches the device first, then hides the effect controls and resends each button's colour
    /// or its blank preview. It saves directly and sends no refresh message.
    /// </summary>
    private void lblLightingBackgroundLighting_Click(object sender, EventArgs e)
    {
      Main_Control.hid.PreviewLightingSwitch((int)FelineLightingType.Background);
      App.Struct.LightingData ld = modeData.lightData;
      ld.lightKind = Struct.LightingData.LightKind.BackLighting;
      feline.LightingType = FelineLightingType.Background;
      lblLightingBackgroundLighting.IsSelected = true;
      lblLightingLightingEffect.IsSelected = false;
      lblLightingButtonMask.Visible = false;
      lblLightingLightingEffectPage.Visible = false;

      for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
      {
        lblLightingEffectButton[i].Visible = false;
      }

      for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
      {
        if (ld.btnColorCheck[i] == true)
        {
          ChangeLightingButtonColor(ld.btnColor[i], i, true, true);
        }
        else
        {
          Main_Control.hid.PreviewBackgroundlighting(i, 0x64, 0, 0, 0, false);
        }
      }
      modeData.Save();
    }

    /// <summary>
    /// Records only the kind and shows the mask. The effect buttons, the page and the device
    /// previews come from the EffectLighting branch of PutAllSetting when the broadcast below is
    /// handled.
    /// </summary>
    private void lblLightingLightingEffect_Click(object sender, EventArgs e)
    {
      Struct.EffectData effect_data = new App.Struct.EffectData();
      Struct.EffDocument effect_Doc = new Struct.EffDocument();

      App.Struct.LightingData ld = modeData.lightData;
      ld.lightKind = Struct.LightingData.LightKind.EffectLighting;
      feline.LightingType = FelineLightingType.Effect;
      lblLightingBackgroundLighting.IsSelected = false;
      lblLightingLightingEffect.IsSelected = true;
      lblLightingButtonMask.Visible = true;

      Main_Control.hid.PreviewLightingSwitch((int)FelineLightingType.Effect);
      #region 设这ModeData资料
      modeData.Save();
      Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
      #endregion
    }

    /// <summary>
    /// Toggles the sync flag and saves it; no refresh message follows.
    /// </summary>
    private void lblLightingSyncWithSystem_Click(object sender, EventArgs e)
    {
      feline.EnableSyncWithSystem = !feline.EnableSyncWithSystem;
      lblLightingSyncWithSystem.IsSelected = feline.EnableSyncWithSystem;
      App.Struct.LightingData ld = modeData.lightData;
      ld.enableSyncWithSystem = lblLightingSyncWithSystem.IsSelected;
      modeData.Save();
    }

    /// <summary>
    /// Shared by both off labels: toggles one flag that both labels show, and enables or disables
    /// the other controls to match.
    /// </summary>
    private void lblDisableLighting_Click(object sender, EventArgs e)
    {
      feline.EnableDisableLighting = !feline.EnableDisableLighting;
      lblDisableLighting.IsSelected = feline.EnableDisableLighting;
      lblDisableLighting1.IsSelected = feline.EnableDisableLighting;
      App.Struct.LightingData ld = modeData.lightData;
      ld.enableDisLight = lblDisableLighting.IsSelected;

      foreach (Control cl in this.Controls)
      {
        if (this.lblDisableLighting != cl && this.lblDisableLighting1 != cl)
        {
          lblLightingBackgroundLighting.IsDisabled = feline.EnableDisableLighting;
          lblLightingLightingEffect.IsDisabled = feline.EnableDisableLighting;
          lblLightingSyncWithSystem.IsDisabled = feline.EnableDisableLighting;
          // Only the slider knob is disabled; the slider control itself stays enabled.
          m_SdBrightness.ControlBar.Enabled = !feline.EnableDisableLighting;//滑桿
          for (int i = 0; i < CommDefine.COLOR_DEFAULT_NUM; i++)
          {
            lblLightingColorRect[i].IsDisabled = feline.EnableDisableLighting;
          }
          for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
          {
            lblLightingButton[i].IsDisabled = feline.EnableDisableLighting;
            lblLightingButtonRegion[i].IsDisabled = feline.EnableDisableLighting; 
          }
        }
      }
      // The broadcast makes PutAllSetting resend every preview with the new off flag.
      modeData.Save();
      Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
    }

    /// <summary>
    /// Radio-style choice: i tracks the position because foreach gives no index. Clicking the third
    /// swatch sets i to 2 and m_iSelColor to 2, and clears the other swatches' flags.
    /// </summary>
    private void lblLightingColorRect_Click(object sender, EventArgs e)
    {
      App.Struct.LightingData ld = modeData.lightData;
      int i = 0;
      foreach (FelineLabel fl in lblLightingColorRect)
      {
        if (sender == fl)
        {
          // Clicking the highlighted swatch again toggles its highlight off. LightingColorRectCheck
          // and m_iSelColor still record it as the chosen colour.
          feline.Colorindex[i] = !feline.Colorindex[i];
          lblLightingColorRect[i].IsSelected = feline.Colorindex[i];
          ld.LightingColorRectCheck[i] = true;
          ld.m_iSelColor = Convert.ToByte(i);
        }
        else
        {
          feline.Colorindex[i] = false;
          lblLightingColorRect[i].IsSelected = false;
          ld.LightingColorRectCheck[i] = false;
        }
        i++;
      }
      modeData.Save();
    }


    /// <summary>
    /// Opens LightDlg for the clicked effect button, seeded with ld.effItem, and applies the chosen
    /// effect to that button's key and to the device.
    /// </summary>
    private void lblLightingEffectButton_Click(object sender, EventArgs e)
    {
      App.Struct.LightingData ld = modeData.lightData;
      App.Popup.LightDlg lightdlg = new App.Popup.LightDlg();
      lightdlg.SelEffItem = ld.effItem;
      App.Struct.EffDocument effect_Doc = new Struct.EffDocument();
      App.Struct.EffectData effect_data = new Struct.EffectData();
      App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;
      // Points the mode file at the current profile before the Save below.
      modeData.FullFilePathName = profileData.ProfilePath + profileData.CurProfileName + ".xml";

      int count = 0;
      // count is the clicked button's index; the loop stops once that button is found.
      foreach (FelineLabel fl in lblLightingEffectButton)
      {
        if (sender == fl)
        {
          int j = count;
          ld.effItem.name = ld.mouselightingkeys[count].effectname;
          // Only Breathing and Cycle are recognised here; other strings keep ld.effItem.kind as it
          // was.
          switch (ld.mouselightingkeys[count].effectKind)
          {
            case "EffectModeBreathing":  
              ld.effItem.kind = Struct.EffectData.EffectModeKind.EffectModeBreathing;
              break;
            case "EffectModeCycle":      
              ld.effItem.kind = Struct.EffectData.EffectModeKind.EffectModeCycle;
              break;
          }
          ld.effItem.iID = ld.mouselightingkeys[count].effectID;

          // Buttons 0, 5 and 6 open the dialog with IsCancelCycle set, and the code below also
          // refuses a Cycle result for them.
          if (j == 0 || j == 5 || j == 6)
          {
            lightdlg.IsCancelCycle = true;//判斷在此editEffect中如果dialogresult==ok則傳true給它
          }

          if (lightdlg.ShowDialog(this) == DialogResult.OK)
          {
            Main_Control.hid.PreviewLightingSwitch((int)FelineLightingType.Effect);
            ld.lightKind = Struct.LightingData.LightKind.EffectLighting;
            ld.effItem = lightdlg.SelEffItem;

            // With an empty name nothing is applied, but the Save below still runs.
            if (ld.effItem.name != "")
            {
              effect_Doc.kind = ld.effItem.kind;
              Struct.FileManage mouse_fm = GetEffFileManage(effect_Doc.kind);
              effect_Doc.FullFilePathName = mouse_fm.FilePath + ld.effItem.name + mouse_fm.FileExtension;

              // The ID comes from the effect document and replaces the key's previous ID.
              ld.effItem.iID = effect_Doc.GetCreateID();

              
              //---- ld.mouselightingkeys
              ld.mouselightingkeys[j].effectname = ld.effItem.name;
              ld.mouselightingkeys[j].effectKind = ld.effItem.kind.ToString();
              ld.mouselightingkeys[j].effectID = ld.effItem.iID;

              // For buttons 0, 5 and 6 a Cycle choice returns after key j has been updated in
              // memory, but before the preview, the selection and the Save. The dialog is disposed
              // there and the changeUpdate handling is skipped.
              if (j == 0 || j == 5 || j == 6)
              {
                if (effect_Doc.kind == Struct.EffectData.EffectModeKind.EffectModeCycle)
                {
                  lightdlg.Dispose();
                  return;
                }
              }

              // Keeps the group of buttons 1 to 4 on one effect by copying button j's key to all
              // four and selecting them.
              if ((j == 1 || j == 2 || j == 3 || j == 4))
              {
                for (int k = 1; k < 5; k++)
                {
                  ld.mouselightingkeys[k].effectname = ld.mouselightingkeys[j].effectname;
                  ld.mouselightingkeys[k].effectKind = ld.mouselightingkeys[j].effectKind;
                  ld.mouselightingkeys[k].effectID = ld.mouselightingkeys[j].effectID;
                  lblLightingEffectButton[k].IsSelected = true;
                  ld.btnEffectCheck[k] = lblLightingEffectButton[k].IsSelected;
                  feline.BtnEffect[k] = lblLightingEffectButton[k].IsSelected;
                }
              }
              // The loaded file's mode is replaced by the kind chosen in the dialog.
              effect_data = effect_Doc.LoadData();//取得effect_Doc資料
              effect_data.effMode = ld.effItem.kind;
              Main_Control.hid.PreviewlightingEffect(j, effect_data, ld.enableDisLight);
              lblLightingEffectButton[j].IsSelected = true;
              feline.BtnEffect[j] = lblLightingEffectButton[j].IsSelected;
              ld.btnEffectCheck[j] = lblLightingEffectButton[j].IsSelected;
            }
          }
          // Runs once the clicked button is found, whether the dialog returned OK or not.
          modeData.Save();
          break;
        }
        count++;
      }

      // If a changeUpdate flag is set when the dialog closes, the main UI jumps to the effect tab
      // at m_BtnTabIndex. Edit is checked before Add, only one is handled per click, and each is
      // cleared after use.
      if (ld.changeUpdate.Edit == true)
      { 

        ld.lightKind = Struct.LightingData.LightKind.EffectLighting;
        // The dialog's selection is taken even when the dialog was not confirmed, and its name
        // fills the effect tab's name box.
        ld.effItem = lightdlg.SelEffItem;

        ld.effItem.name = lightdlg.SelEffItem.name;


        Main_Control.hid.m_MainUI.SwitchTab(Main_Control.hid.m_MainUI.m_EffectBtn);//MainForm.cs
        Main_Control.hid.m_MainUI.pnlEffect.SwitchTab(Main_Control.hid.m_MainUI.pnlEffect.m_BtnTab[ld.changeUpdate.m_BtnTabIndex]);//PnlEffectCtrl.cs this class buutton 1~10
        Main_Control.hid.m_MainUI.pnlEffect.m_BtnName.Text = ld.effItem.name;
        Main_Control.hid.m_MainUI.pnlEffect.RefreshDoc();
        Main_Control.hid.m_MainUI.pnlEffect.RefreshBtnStatus();
        Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT));
        ld.changeUpdate.Edit = false;
      }

      else if (ld.changeUpdate.Add == true)
      {
        ld.lightKind = Struct.LightingData.LightKind.EffectLighting;
        Main_Control.hid.m_MainUI.SwitchTab(Main_Control.hid.m_MainUI.m_EffectBtn);
        Main_Control.hid.m_MainUI.pnlEffect.SwitchTab(Main_Control.hid.m_MainUI.pnlEffect.m_BtnTab[ld.changeUpdate.m_BtnTabIndex]);
        // Add shows the name returned by AddFiles as the new effect's name.
        Main_Control.hid.m_MainUI.pnlEffect.m_BtnName.Text = Main_Control.hid.m_MainUI.pnlEffect.m_fileManage.AddFiles();
        Main_Control.hid.m_MainUI.pnlEffect.RefreshDoc();
        Main_Control.hid.m_MainUI.pnlEffect.RefreshBtnStatus();
        Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT));
        ld.changeUpdate.Add = false;
      }
      lightdlg.Dispose();
    }

    /// <summary>
    /// Paints the clicked plain button once for every colour flagged in LightingColorRectCheck.
    /// With none flagged the click does nothing. With several flagged, the last one wins, since
    /// each call overwrites btnColor. No refresh message is sent.
    /// </summary>
    private void lblLightingButton_Click(object sender, EventArgs e)
    {
      App.Struct.LightingData ld = modeData.lightData;
      for (int i = 0; i < CommDefine.COLOR_DEFAULT_NUM; i++)
      {
        if (ld.LightingColorRectCheck[i] == true)
        {
          int j = 0;
          foreach (FelineLabel fl in lblLightingButton)
          {
            if (sender == fl)
            {
              lblLightingButton[j].Visible = false;    
              feline.BtnReg[j] = true;
              lblLightingButtonRegion[j].IsSelected = feline.BtnReg[j];
              LightingButtonCheck[j] = true;
              ld.btnColorCheck[j] = LightingButtonCheck[j];
              ChangeLightingButtonColor(i, j, true, true);
              modeData.Save();
              break;
            }            
            j++;
          }           
        }
      }
    }

    /// <summary>
    /// Toggles a painted button. A different selected colour repaints it: a button in colour 5
    /// clicked with colour 7 selected turns to 7. The same colour clears it back to the plain
    /// label: colour 5 clicked with 5 selected.
    /// </summary>
    private void lblLightingButtonRegion_Click(object sender, EventArgs e)
    {
      App.Struct.LightingData ld = modeData.lightData;
      for (int i = 0; i < CommDefine.COLOR_DEFAULT_NUM; i++)
      {
        if (ld.LightingColorRectCheck[i] == true)
        {
          int j = 0;
          foreach (FelineLabel fl in lblLightingButtonRegion)
          {
            if (sender == fl)
            {
              if (ld.btnColor[j] != i)  
              {
                lblLightingButton[j].Visible = false;  
                feline.BtnReg[j] = true;
                lblLightingButtonRegion[j].IsSelected = feline.BtnReg[j];
                LightingButtonCheck[j] = true;
                ld.btnColorCheck[j] = LightingButtonCheck[j];
                ChangeLightingButtonColor(i, j, true, true);
                modeData.Save();
                break;
              }
              else
              {                
                lblLightingButtonRegion[j].Visible = false;  
                feline.BtnReg[j] = false;
                lblLightingButtonRegion[j].IsSelected = feline.BtnReg[j];
                ld.btnColorCheck[j] = false;
                LightingButtonCheck[j] = false;
                lblLightingButton[j].Visible = true;  
                modeData.Save();
                break;
              }
            }
            j++;
          }
        }
      }
      // Broadcast even when no colour was flagged and nothing changed.
      Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
    }

    /// <summary>
    /// Redraws every coloured button locally. cmd and save are false, so nothing is sent to the
    /// device or saved; MouseLeave below does the same.
    /// </summary>
    private void lblLightingButtonRegion_MouseEnter(object sender, EventArgs e)
    {
      App.Struct.LightingData ld = modeData.lightData;
      for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
      {
        if (ld.btnColorCheck[i] == true)
        {
          ChangeLightingButtonColor(ld.btnColor[i], i, false, false);
        }
      }
    }

    private void lblLightingButtonRegion_MouseLeave(object sender, EventArgs e)
    {
      App.Struct.LightingData ld = modeData.lightData;
      for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
      {
        if (ld.btnColorCheck[i] == true)
        {
          ChangeLightingButtonColor(ld.btnColor[i], i, false, false);
        }
      }
    }

    /// <summary>
    /// Cuts button LightingButton's image from the full mouse picture for colour index ColorRect,
    /// shows it on that button's region label, and records the colour. cmd sends a device preview
    /// and save writes the mode file.
    /// </summary>
    private void ChangeLightingButtonColor(int ColorRect, int LightingButton, bool cmd, bool save)
    {
      Rectangle[] rect = new Rectangle[CommDefine.mouse_lighting_num];
      // Pixel areas within the Mouse_color images, indexed by button. Each area must lie inside
      // those images for Clone to succeed.
      rect[0] = new Rectangle(151, 135, 80, 77);
      rect[1] = new Rectangle(140, 240, 24, 56);
      rect[2] = new Rectangle(163, 246, 27, 49);
      rect[3] = new Rectangle(216, 243, 24, 53);
      rect[4] = new Rectangle(240, 239, 24, 52);
      rect[5] = new Rectangle(173, 336, 61, 59);
      rect[6] = new Rectangle(336, 141, 94, 73);

      string LangPath = Main_Control.g_Setting.CurrentLangFolder;
      string colorStr = "";
      App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;

      // File numbers count from one: ColorRect 0 gives Mouse_color_1.jpg and SetMouseColor(1).
      // Index 25 is used as is, so 24 and 25 both give Mouse_color_25.jpg.
      if (ColorRect == 25)
      {
        colorStr = string.Format("Skins\\MouseLighting\\Mouse_color_{0}.jpg", ColorRect);
        usecolor = modeData.SetMouseColor(ColorRect);
      }
      else
      {
        colorStr = string.Format("Skins\\MouseLighting\\Mouse_color_{0}.jpg", ColorRect + 1);
        usecolor = modeData.SetMouseColor(ColorRect + 1);
      }

      Bitmap bmpMouse = GARREVEX.PublicObj.GetImageFileByFileName(LangPath + colorStr);
      // Under Mono a Clone cut from a JPEG draws nothing; a new Bitmap made from it draws.
      Bitmap bmpButton = new Bitmap(bmpMouse.Clone(rect[LightingButton], bmpMouse.PixelFormat));

      // Shows the region label and replaces its normal and current image with the cut piece.
      lblLightingButtonRegion[LightingButton].Visible = true;
      lblLightingButtonRegion[LightingButton].BmpNormal = bmpButton;
      lblLightingButtonRegion[LightingButton].Image = lblLightingButtonRegion[LightingButton].BmpNormal;

      // Points the mode file at the current profile before any Save below.
      modeData.FullFilePathName = profileData.ProfilePath + profileData.CurProfileName + ".xml";
      App.Struct.LightingData ld = modeData.lightData;
      // Both stores hold the unshifted index ColorRect, not the one-based file number.
      ld.mouselightingkeys[LightingButton].lightBtnColor = Convert.ToByte(ColorRect);
      ld.btnColor[LightingButton] = Convert.ToByte(ColorRect);

      if (cmd == true)
      {
        // The preview uses the stored brightness and the off flag, not the slider's current
        // position.
        Main_Control.hid.PreviewBackgroundlighting(LightingButton, modeData.lightData.brightness, usecolor.R, usecolor.G, usecolor.B, ld.enableDisLight);
      }

      if (save == true)
      {
        modeData.Save();
      }
    }

    /// <summary>
    /// Returns the XPath step that listBox_DrawItem looks up under root/LIGHT_MODE. XPath allows
    /// leading whitespace, so " ALL" selects the child ALL. Unknown kinds give "".
    /// </summary>
    public static string GetEffectModeName(Struct.EffectData.EffectModeKind kind)
    {
      if (kind == Struct.EffectData.EffectModeKind.EffectModeAll)
      {
        return " ALL";
      }
      if (kind == Struct.EffectData.EffectModeKind.EffectModeCycle)
      {
        return " CYCLE";
      }
      if (kind == Struct.EffectData.EffectModeKind.EffectModeBreathing)
      {
        return " BREATHING";
      }
      return "";
    }

    /// <summary>
    /// Appends to the list box without clearing it. EffectModeAll adds cycle files and then
    /// breathing files; any other kind without a manager adds nothing.
    /// </summary>
    public static void FillEffectList(EffectListBox listbox, Struct.EffectData.EffectModeKind kind, Struct.EffectItem selItem)
    {
      Struct.FileManage tempManage = null;
      if (kind == Struct.EffectData.EffectModeKind.EffectModeCycle)
      {
        tempManage = Main_Control.g_Setting.m_CycleManage;
      }
      else if (kind == Struct.EffectData.EffectModeKind.EffectModeBreathing)
      {
        tempManage = Main_Control.g_Setting.m_BreathingManage;
      }
      else
      {
        if (kind == Struct.EffectData.EffectModeKind.EffectModeAll)
        {
          FillEffectList(listbox, Struct.EffectData.EffectModeKind.EffectModeCycle, selItem);
          FillEffectList(listbox, Struct.EffectData.EffectModeKind.EffectModeBreathing, selItem);
        }
        return;
      }

      // Refreshes the manager before its fileList is read.
      tempManage.GetFiles();
      for (int j = 0; j < tempManage.fileList.Count; j++)
      {
        Struct.EffectItem effItem = new Struct.EffectItem();
        effItem.name = (string)tempManage.fileList[j];
        effItem.kind = kind;
        listbox.Items.Add(effItem);
        // The item matching selItem by both kind and name becomes the selection; a null selItem
        // selects nothing.
        if ((selItem != null) && (effItem.kind == selItem.kind) && (effItem.name == selItem.name))
        {
          listbox.SelectedItem = effItem;
        }
      }
    }

    /// <summary>
    /// Returns null for EffectModeAll and for any kind other than Cycle or Breathing; callers here
    /// use the result without checking it.
    /// </summary>
    public static Struct.FileManage GetEffFileManage(Struct.EffectData.EffectModeKind kind)
    {
      Struct.FileManage fm = null;
      if (kind == Struct.EffectData.EffectModeKind.EffectModeCycle)
      {
        fm = Main_Control.g_Setting.m_CycleManage;
      }
      else if (kind == Struct.EffectData.EffectModeKind.EffectModeBreathing)
      {
        fm = Main_Control.g_Setting.m_BreathingManage;
      }
      return fm;
    }

    #region 背光滑鼠圓形區域滑動選取
      /// <summary>
      /// Starts a drag only in background mode and only inside m_drawRect; the start and latest
      /// points begin equal.
      /// </summary>
      protected override void OnMouseDown(MouseEventArgs e)
      {
        App.Struct.LightingData ld = modeData.lightData;
        if(ld.lightKind == Struct.LightingData.LightKind.BackLighting)
        {
          Point pt = new Point(e.X, e.Y);
          if(m_drawRect.Contains(pt))
          {
            m_bRectButton = true;
            m_ptFirst = m_ptLast = pt;
          }
        }
        
        base.OnMouseDown(e);
      }
      /// <summary>
      /// m_ptLast is updated only while the pointer is inside the area, so the band stops at the
      /// last point inside it. While a drag is held outside, the cursor is left unchanged and base
      /// handling is skipped.
      /// </summary>
      protected override void OnMouseMove(MouseEventArgs e)
      {
        App.Struct.LightingData ld = modeData.lightData;

        if (ld.lightKind == Struct.LightingData.LightKind.BackLighting)
        {
          Point ptNew = new Point(e.X, e.Y);
          if(m_drawRect.Contains(ptNew))
          {
            this.Cursor = Cursors.Cross;//游標方式
            if (e.Button == MouseButtons.Left)
            {
              // Each rectangle is widened by 1 because a one-pixel outline drawn at X+Width and
              // Y+Height falls just outside a Width by Height area.
              Rectangle rectOld = GetDrawRectangle(m_ptFirst, m_ptLast);//抓出最後畫楚呃矩形大小
              rectOld.Width += 1;
              rectOld.Height += 1;            

              m_ptLast = ptNew;
              Rectangle rectNew = GetDrawRectangle(m_ptFirst, m_ptLast);
              rectNew.Width += 1;
              rectNew.Height += 1;            
              
              // The union covers both erasing the old band and drawing the new one in a single
              // repaint.
              this.Invalidate(Rectangle.Union(rectOld, rectNew));//设定重拉区域,使用最大区域          
            }
          }
          else if(!m_bRectButton)
          {
            this.Cursor = Cursors.Default;
            base.OnMouseMove(e);
          }
        }
        else
        {
          base.OnMouseMove(e);
        }
      }
      /// <summary>
      /// Clears the flag before invalidating, so the repaint finds it false and erases the band
      /// instead of drawing it.
      /// </summary>
      protected override void OnMouseUp(MouseEventArgs e)
      {
        App.Struct.LightingData ld = modeData.lightData;
        
        if(m_bRectButton)
        {
          m_bRectButton = false;          
          Rectangle rectOld = GetDrawRectangle(m_ptFirst, m_ptLast);//抓出最后画圆区域
          rectOld.Width += 1;
          rectOld.Height += 1;
          this.Invalidate(rectOld);
          
          Rectangle rectNew = GetDrawRectangle(m_ptFirst, m_ptLast);

          // A zero width or height means a click without a drag, and nothing changes.
          if(rectNew.Width != 0 && rectNew.Height != 0)
          {
            for (int i = 0; i < CommDefine.COLOR_DEFAULT_NUM; i++)//专属颜色
            {
              if (ld.LightingColorRectCheck[i] == true)
              {
                for(int j = 0; j < CommDefine.mouse_lighting_num; j++)//滑鼠颜色按钮
                {
                  // A button counts as covered only when both its effect label and its region
                  // label overlap the band; Bounds stays valid while those labels are hidden.
                  Rectangle rcEffect = lblLightingEffectButton[j].Bounds;
                  Rectangle rcRegion = lblLightingButtonRegion[j].Bounds;

                  Rectangle rcEffectInter = Rectangle.Intersect(rcEffect, rectNew);
                  Rectangle rcRegionInter = Rectangle.Intersect(rcRegion, rectNew);

                  if (!rcEffectInter.IsEmpty && !rcRegionInter.IsEmpty)
                  {
                    lblLightingButton[j].Visible = false;    
                    feline.BtnReg[j] = true;
                    lblLightingButtonRegion[j].IsSelected = feline.BtnReg[j];
                    LightingButtonCheck[j] = true;
                    ld.btnColorCheck[j] = LightingButtonCheck[j];
                    ChangeLightingButtonColor(i, j, true, true);                  
                  }
                }
              }
            }
            // Saves and broadcasts once for the whole drag, after all the per-button saves.
            modeData.Save();
            Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
          }
        }
        base.OnMouseUp(e);
      }
      protected override void OnPaintBackground(PaintEventArgs e)
      {
        //先重新绘制区域(形成清除作帮)
          base.OnPaintBackground(e);
        if(m_bRectButton)
        {
          //再绘制本次区域
          Graphics g = e.Graphics;
          // Red outline drawn one pixel wide over the freshly painted background, using the same
          // rectangle the mouse handlers invalidate.
          Pen pen = new Pen(Color.FromArgb(0xff, 0, 0), 1);
          Rectangle rect = GetDrawRectangle(m_ptFirst, m_ptLast);
          g.DrawRectangle(pen, rect);

        }
      }
      /// <summary>
      /// Normalises two corners into a rectangle of non-negative size. Points (300,200) and
      /// (250,260) give X 250, Y 200, width 50 and height 60.
      /// </summary>
      private Rectangle GetDrawRectangle(Point srcPt, Point tarPt)
      {
          Rectangle rc = new Rectangle(){
                 X = (srcPt.X < tarPt.X) ? srcPt.X : tarPt.X,
                 Y = (srcPt.Y < tarPt.Y) ? srcPt.Y : tarPt.Y,
                 Width = Math.Abs(tarPt.X - srcPt.X),
                 Height = Math.Abs(tarPt.Y - srcPt.Y)};
        return rc;
      }
    #endregion
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
    }


    #region EffectListBox
    /// <summary>
    /// Owner-drawn list of effect files that shows each item's name with a localised mode label
    /// beside it.
    /// </summary>
    public class EffectListBox : ListBox
    {
      // The item brushes are made once and shared, as every item draw uses them.
      private static readonly Brush itemBrush = new SolidBrush(Color.FromArgb(142, 142, 142));
      private static readonly Brush selBrush = new SolidBrush(Color.FromArgb(0xff, 0, 0));

      /// <summary>
      /// Fixed 22-pixel rows drawn by listBox_DrawItem; the box adds itself to AParent at the given
      /// area.
      /// </summary>
      public EffectListBox(Control AParent, Rectangle AArea)
      {
        BackColor = Color.FromArgb(42, 42, 42);
        BorderStyle = BorderStyle.None;
        DrawMode = DrawMode.OwnerDrawFixed;
        Font = new Font(Font.Name, 9);
        ForeColor = Color.White;
        Margin = new Padding(0);
        Left = AArea.Left;
        Top = AArea.Top;
        Width = AArea.Width;
        Height = AArea.Height;
        ItemHeight = 22;
        this.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox_DrawItem);
        AParent.Controls.Add(this);
      }

      private void listBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
      {
        ListBox box = sender as ListBox;
        if (box != null)
        {
          // The index is -1 when the box draws with no items, so nothing is painted.
          if (e.Index < 0)
          { return; }
          Brush sbrush = itemBrush;
          if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
          {
            // The selected bit is known to be set, so XOR clears it and the rebuilt args count as
            // unselected. The row is filled red by hand and its text is drawn in white.
            e = new DrawItemEventArgs(e.Graphics, e.Font, e.Bounds, e.Index, e.State ^ DrawItemState.Selected, e.ForeColor, Color.Black);
            e.Graphics.FillRectangle(selBrush, new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height));
            sbrush = Brushes.White;
          }
          else
          {
            e.DrawBackground();
          }

          // Every item must be an EffectItem, because the cast throws for any other type.
          App.Struct.EffectItem item = ((App.Struct.EffectItem)Items[e.Index]);
          if (item != null)
          {
            e.Graphics.DrawString(item.name, Font, sbrush, e.Bounds.X + 5, e.Bounds.Y, StringFormat.GenericDefault);
            // The mode label is looked up in the string table on every draw and drawn in a second
            // column 192 pixels from the left edge.
            XmlDocument xmlString = Main_Control.g_Setting.xmlString;
            XmlNode rootNode = xmlString.SelectSingleNode("root/LIGHT_MODE");
            string effmod = GetEffectModeName(item.kind);
            XmlNode node = rootNode.SelectSingleNode(effmod);
            e.Graphics.DrawString(node.InnerText, Font, sbrush, e.Bounds.X + 192, e.Bounds.Y, StringFormat.GenericDefault);
          }
        }
      }
    }
    #endregion
  }
}
