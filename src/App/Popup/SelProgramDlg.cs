/*
 * Shows a borderless, skinned dialog where the user picks a program file, and exposes the chosen
 * path through LinkProgram, which is stored as the select button's text. The constructor builds
 * the form, loads skin bitmaps and buttons from the shared XML in Main_Control.g_Setting, and
 * hooks load and mouse-move events. All four buttons share one click handler that tells them apart
 * by reference. Dragging with the left button moves the window, since it has no title bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using GARREVEX;

namespace App.Popup
{
    /// <summary>
    /// Summary description for SelProgramDlg.
    /// </summary>
    public class SelProgramDlg : System.Windows.Forms.Form
    {
        #region Member Variables

        /// <summary>
        /// Client coordinates of the pointer at the first left-button move of a drag; later moves
        /// are measured against them.
        /// </summary>
        int firstMouseX;
        int firstMouseY;
        /// <summary>
        /// True until a drag's first move is recorded; reset by any move made without the left
        /// button.
        /// </summary>
        bool isFirst = true;
        /// <summary>
        /// Toggled on every dragging move after the first, so only every second move shifts the
        /// window; it is not reset between drags.
        /// </summary>
        bool toBlock = true;

        #region Buttons
        private BitmapBtn m_CloseBtn = new BitmapBtn();
        private BitmapBtn m_BtnSelProgram = new BitmapBtn();
        private BitmapBtn m_BtnSave = new BitmapBtn();
        private BitmapBtn m_BtnCancel = new BitmapBtn();
        #endregion

        #endregion

        #region Constructor
        public SelProgramDlg()
        {
            InitializeComponent();

            // User painting with double buffering avoids flicker when the skinned background is
            // redrawn.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            UpdateStyles();

            LoadSkin();

            // Manual placement stops the framework from positioning the form, because OnLoad
            // centres it on its parent.
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar =false;
            Load += OnLoad;
            MouseMove += Control_MouseMove;
        }
        #endregion

        #region Properities
        /// <summary>
        /// Reading this before a file is picked returns whatever text the select button currently
        /// holds.
        /// </summary>
        public string LinkProgram
        {
            get
            {
                return m_BtnSelProgram.Text;
            }
            set
            {
                m_BtnSelProgram.Text = value;
            }
        }
        #endregion

        #region System generated code
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // SelProgramDlg
            // 
            ClientSize = new System.Drawing.Size(282, 255);
            FormBorderStyle = FormBorderStyle.None;
            Name = "SelProgramDlg";
            ResumeLayout(false);
        }
        #endregion

        //------------------------------------------
        //             I.   WINDOWS
        #region I.1 [Event Handled] WINDOWS
        private void OnLoad( object sender, EventArgs e )
        {
            CenterToParent();

            PutAllSettingToControl();
        }
        #endregion
        //             I.   WINDOWS
        //------------------------------------------
        //
        //------------------------------------------
        //             II.  SKIN
        private void LoadSkin()
        {
            // Get skin_set.xml from current skim's folder
            XmlDocument xmlSkinSet = Main_Control.g_Setting.xmlSkinSet;
            string filePath = Main_Control.g_Setting.CurrentLangFolder + "Skins\\";

            //Set the background of dialog
            Bitmap bmpClient = GARREVEX.PublicObj.GetImageFile("root/LINK_PROGRAM/NORMAL", xmlSkinSet, filePath);
            Bitmap bmpClientOver = GARREVEX.PublicObj.GetImageFile("root/LINK_PROGRAM/OVER", xmlSkinSet, filePath);
            Bitmap bmpClientDown = GARREVEX.PublicObj.GetImageFile("root/LINK_PROGRAM/DOWN", xmlSkinSet, filePath);

            BitmapRegion.CreateControlRegion(this, bmpClient, null);

            //Create buttons
            ButtonInfo btnInfo = new ButtonInfo(bmpClient, bmpClientOver, bmpClientDown, null, bmpClientDown, null);
            XmlDocument xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;
            
            btnInfo.xmlNode = xmlBtnSet.SelectSingleNode( "root/LINK_PROGRAM" );
            btnInfo.clickCallback = new MouseEventHandler( Btn_MouseClick );
            btnInfo.parent = this;

            m_BtnSelProgram.InitBtn( btnInfo, "BTN_SEL_PROGRAM" );
            m_CloseBtn.InitBtn( btnInfo, "BUTTON_CLOSE" );
            
            // The same ButtonInfo object is reused, so btnStr must be set before each of these two
            // calls; the first two calls pass their names as an argument instead.
            btnInfo.btnStr = "BUTTON_SAVE";
            m_BtnSave.InitBtn( btnInfo , this);
            btnInfo.btnStr = "BUTTON_CANCEL";
            m_BtnCancel.InitBtn( btnInfo , this);
        }

        private void PutAllSettingToControl()
        {
        }

        //------------------------------------------
        //             II.   SKIN
        //------------------------------------------
        #region Event-Handler
        private void Btn_MouseClick(object sender, MouseEventArgs ev)
        {
            //Close Buttons
            if (sender == m_CloseBtn)
            {
                Close();
            }

            //Save Buttons
            if (sender == m_BtnSave)
            {
                // Only Save sets OK; Close and Cancel shut the form without setting a result here,
                // so callers should treat anything but OK as no selection.
                this.DialogResult = DialogResult.OK;
                Close();
            }

            //Cancel Buttons
            if (sender == m_BtnCancel)
            {
                Close();
            }

            if (m_BtnSelProgram == sender)
            {
                SelectFile();
                PutAllSettingToControl();
            }
        }
        #endregion

        private void SelectFile()
        {
            OpenFileDialog opf = new OpenFileDialog();			// Instantiate the OpenFileDialog class
            opf.Filter = "All files (*.exe)|*.exe|All files (*.*)|*.*";	// Set Filter of OpenFileDialog	
            // FilterIndex is one-based, so index 1 makes the *.exe entry the default filter.
            opf.FilterIndex = 1;					// Set File Type as next default				
            opf.RestoreDirectory = true;				// This setting will restore initial direction while storage is inserted

            // If the file dialog is cancelled, the previous path is kept.
            if (opf.ShowDialog() == DialogResult.OK)	// Open File Dialog
            {
                m_BtnSelProgram.Text = opf.FileName;
                PutAllSettingToControl();
            }
            opf.Dispose();
        }

        //------------------------------------------
        //             I. [Mouse Event Handled]
        #region I.1 [Event Handled] Mouse Event
        // 滑鼠移動則離未命名紀錄開的表單亦移動
        private void Control_MouseMove( object sender , MouseEventArgs e )
        {
            if( e.Button == MouseButtons.Left )
            {
                if( isFirst )
                {
                    isFirst = false;
                    firstMouseX = e.X;
                    firstMouseY = e.Y;
                    return;
                }

                if( !toBlock )
                {
                    // With the drag started at (10,10) and the pointer now at (15,12), the form
                    // moves 5 pixels right and 2 down.
                    Location = new Point( Location.X + e.X - firstMouseX , Location.Y + e.Y - firstMouseY );
                }

                toBlock = !toBlock ;
            }
            else
            {
                isFirst = true;
            }
        }
        #endregion
    }
}
