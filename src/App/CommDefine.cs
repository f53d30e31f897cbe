/*
 * Holds the application's shared constants (profile, mode and button counts, delay limits, font)
 * and builds the folder paths for saved settings. Each path property rebuilds its string on every
 * read and passes it through CreatePath, so reading a path also creates any missing folder.
 * IniPath sits under the roaming application-data folder. The profile, macro, text and lighting
 * paths are subfolders of it, so reading any of them creates IniPath's folder too.
 */
using System.Windows.Forms;
using System;

namespace App
{
    class CommDefine
    {
        /// <summary>
        /// Creates the folder when it is missing and returns the argument unchanged in every case,
        /// so a caller can wrap a path expression in it. An existing folder is left alone and
        /// prints nothing. A confirmed creation is written to the console, and a failed check goes
        /// to a message box.
        /// </summary>
        public static string CreatePath(string path)
        {
            if (!System.IO.Directory.Exists(path))
            {
                // Create a folder
                System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(path);
                if (di.Exists)
                    Console.WriteLine("The directory was created successfully at {0}.", System.IO.Directory.GetCreationTime(path));
                else
                    MessageBox.Show("Create Ini Path is Failed");
            }

            return path;
        }
        // KEY Numbers
        public const string PRODUCT_NAME = "NOVAPEAK GM100" ;
        public const string PRODUCT_HID_NAME = "NOVAPEAK GM100 Hid" ;
        public const string PRODUCT_TRAY_NAME = "NovaPeak_Mouse1_Tray" ;

        public const int PROFILE_NUM = 5; // 1-5
        public const int MODE_NUM = 3; // 1-3
        public const int POLLING_MAX = 4;   //1000=1,500=2,250=3,125=4
        public const int REPEAT_MAX = 4; //0=Close,1=Low,2=Medium,3=High,4=Ultra

        public const int COLOR_DEFAULT_NUM = 24;
        /// <summary>
        /// Read-only property over the constant key_normal_num, so callers outside the class read
        /// the same value through a property.
        /// </summary>
        public static int KEY_NORMAL_NUM
        {
            get { return key_normal_num; }
        }
        public const int key_normal_num = 104;
        public const int KEY_NORMAL_MAX_NUM = 109;

        /// <summary>
        /// Button arrays in other classes are sized from this value.
        /// </summary>
        public static int MOUSE_NORMAL_NUM
        {
            get { return mouse_normal_num; }
        }
        /// <summary>
        /// Ten buttons. CustomizePanel sizes its label and check arrays from this and uses indices
        /// 0 to 9, which match the XML label names Button1 to Button10.
        /// </summary>
        public const int mouse_normal_num = 10;
		public const int mouse_lighting_num = 7;
        public const int DPI_STAGE = 5;

        //KEYBOARD******************************************************************************
        public const int MAX_KEYBOARD_EVENTS = 64;

        // DELAY SETTING
        public const int DEFAULT_DELAY_TIME = 2;
        public const int MAX_DELAY_TIME = 65535;
        public const int MIN_DELAY_TIME = 1;
        public const int DELAY_BASE_TIME = 10;
        public const int DELAY_MAX_LEN = 5;
		

        public const int FontSize = 9;

        /// <summary>
        /// Read from the WinForms default font when the class is first used, so it follows the
        /// system UI font instead of a fixed name.
        /// </summary>
        public static readonly string FontName = Control.DefaultFont.Name;

        //End KEYBOARD******************************************************************************

        public static string IniDocumentsPath
        {
            get
            {
                // The user's Personal (Documents) folder. CreatePath is called only to make sure
                // the folder exists; its return value equals the input, so it is ignored.
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                CreatePath(path);
                return path;
            }
        }

        /// <summary>
        /// Begins and ends with a backslash. It can therefore be appended straight to the
        /// GetFolderPath result, which has no trailing separator, and subfolder names can be
        /// appended after it.
        /// </summary>
        private const string INI_PATH = @"\NOVAPEAK\NOVAPEAK GM100\";
        public static string IniPath
        {
            get
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                path += INI_PATH;
                CreatePath(path);
                return path;
            }
        }

        private const string PROFILE_DEF_PATH = "Profiles\\";
        public const string PROFILE_DEF_NAME = "Profile";
        public const string PROFILE_EXT_NAME = ".profile";

        public const string MODE_DEF_NAME = "Mode";
        public const string DEF_EXT_NAME = ".xml";

        public static string ProfilePath
        {
            get
            {
                // Each read creates both the INI_PATH folder and its Profiles subfolder, giving
                // the roaming folder + INI_PATH + "Profiles\".
                return CreatePath(IniPath + PROFILE_DEF_PATH);
            }
        }

        private const string MACRO_DEF_PATH = "Macros\\Macro\\";
        public const string MACRO_DEF_NAME = "Macro";
        public const string MACRO_EXT_NAME = ".Macro";

        public static string MacroPath
        {
            get
            {
                // MacroPath and MacroTextPath share the Macros parent. Whichever runs first
                // creates it, because Directory.CreateDirectory builds every missing level.
                return CreatePath(IniPath + MACRO_DEF_PATH);
            }
        }

        //co-Text String
        private const string MACRO_TEXT_DEF_PATH = "Macros\\Text\\";
        public const string MACRO_TEXT_DEF_NAME = "Text";
        public const string MACRO_TEXT_EXT_NAME = ".text";

        public static string MacroTextPath
        {
            get
            {
                return CreatePath(IniPath + MACRO_TEXT_DEF_PATH);
            }
        }

        /// <summary>
        /// The two lighting-effect folders share a Lighting Profiles parent, and each kind has its
        /// own file name prefix and extension.
        /// </summary>
        private const string EFF_CYCLE_DEF_PATH = "Lighting Profiles\\Cycle\\";
        public const string EFF_CYCLE_DEF_NAME = "Cycle";
        public const string EFF_CYCLE_EXT_NAME = ".cycle";

        public static string EffCyclePath
        {
            get
            {
                return CreatePath(IniPath + EFF_CYCLE_DEF_PATH);
            }
        }

        private const string EFF_BREATHING_DEF_PATH = "Lighting Profiles\\Breathing\\";
        public const string EFF_BREATHING_DEF_NAME = "Breathing";
        public const string EFF_BREATHING_EXT_NAME = ".bre";

        public static string EffBreathingPath
        {
            get
            {
                return CreatePath(IniPath + EFF_BREATHING_DEF_PATH);
            }
        }
    }
}
