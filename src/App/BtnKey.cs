/*
 * Models what a button is set to do. Each subclass of BtnKey is a function group, and the byte
 * func holds a code from that subclass's FuncTypes enum: the group's NoValue code stands for the
 * plain group and higher codes for specific actions. GetDeriveObj turns a code back into an
 * instance of the matching subclass by scanning the FuncTypes enums in a fixed order, and NextFunc
 * uses it to step func forward only while the next code stays in the same subclass. GetName gives
 * the name for the current code, and GetBaseName gives the group name by building a fresh
 * instance. Clone deep-copies a key through binary serialization, which is why every key class is
 * marked Serializable.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Resources;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace App
{
    /// <summary>
    /// Subclasses must keep a public parameterless constructor, because GetBaseName and
    /// IsFuncInClass create them through Activator.CreateInstance, and they must stay Serializable
    /// for Clone.
    /// </summary>
    [Serializable]
    public abstract class BtnKey
    {
        /// <summary>
        /// Function code shared by all subclasses. The ranges don't overlap between subclasses (for
        /// example 32 to 40 for MouseKey and 144 to 150 for DpiKey), so the value alone decides
        /// which subclass GetDeriveObj builds.
        /// </summary>
        public byte func;

        /// <summary>
        /// Subclasses with several codes switch on func here, and on an unknown code they reset
        /// func to their NoValue, so calling GetName can change the object.
        /// </summary>
        public abstract string GetName();

        /// <summary>
        /// A new instance of the runtime subclass starts at its NoValue code, so its GetName gives
        /// the group name. For example, a MouseKey with func 33 returns CLICK from GetName but
        /// MOUSE_FUNCTION here.
        /// </summary>
        public string GetBaseName()
        {
            Type type = this.GetType();
            BtnKey BaseObj = (BtnKey)Activator.CreateInstance(type);
            return BaseObj.GetName();
        }

        public void NextFunc()
        {
            // func + 1 is an int, so Convert.ToByte throws OverflowException if func is 255. The
            // object found is only checked for its type and then dropped.
            BtnKey NextObj = GetDeriveObj(Convert.ToByte(this.func + 1));

            // The step is taken only while the next code belongs to the same subclass. A MouseKey
            // at 33 moves to 34, while one at 40 stays, since 41 matches no enum; a KeyboardKey at
            // 16 never moves. Only func changes, so fields such as DpiKey.Stage are kept.
            if ((NextObj != null) && NextObj.GetType() == this.GetType())
            {
                func++;
            }
        }

        public BtnKey Clone()
        {
            // Round-trips the whole object through an in-memory BinaryFormatter stream, giving a
            // deep copy in which arrays held in fields, such as DpiKey.StageTypesAry, are copied
            // rather than shared.
            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            // Full assembly style writes the complete assembly name of each type into the stream.
            binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Full;
            binaryFormatter.Serialize(memoryStream, this);
            // The stream must be rewound to its start before Deserialize can read what Serialize
            // just wrote.
            memoryStream.Position = 0;
            return (BtnKey)binaryFormatter.Deserialize(memoryStream);
        }

        // BtnKey factory method
        public static BtnKey GetDeriveObj(byte _fun)
        {
            BtnKey obj = null;
            // Each group's FuncTypes enum is searched in turn until one holds _fun, in the order
            // Default, Keyboard, Mouse, Multimedia, ProfileSwitch, Macro, Shortcut, Launch, Text,
            // Disable, Dpi, Sniper. The codes don't overlap now, so the order only decides which
            // class wins if a duplicate code is added. For example, 131 is found in the fifth enum
            // and yields a ProfileSwitchKey with func 131. A new subclass needs its own step here,
            // or its codes return null.
            Array funcValues = Enum.GetValues(typeof(DefaultKey.FuncTypes));

            obj = IsFuncInClass(typeof(DefaultKey).FullName, funcValues, _fun);
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(KeyboardKey.FuncTypes));
                obj = IsFuncInClass(typeof(KeyboardKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(MouseKey.FuncTypes));
                obj = IsFuncInClass(typeof(MouseKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(MultimediaKey.FuncTypes));
                obj = IsFuncInClass(typeof(MultimediaKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(ProfileSwitchKey.FuncTypes));
                obj = IsFuncInClass(typeof(ProfileSwitchKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(MacroKey.FuncTypes));
                obj = IsFuncInClass(typeof(MacroKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(ShortcutKey.FuncTypes));
                obj = IsFuncInClass(typeof(ShortcutKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(LaunchKey.FuncTypes));
                obj = IsFuncInClass(typeof(LaunchKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(TextKey.FuncTypes));
                obj = IsFuncInClass(typeof(TextKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(DisableKey.FuncTypes));
                obj = IsFuncInClass(typeof(DisableKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(DpiKey.FuncTypes));
                obj = IsFuncInClass(typeof(DpiKey).FullName, funcValues, _fun);
            }
            if (obj == null)
            {
                funcValues = Enum.GetValues(typeof(SniperKey.FuncTypes));
                obj = IsFuncInClass(typeof(SniperKey).FullName, funcValues, _fun);
            }

            // Null when no enum holds _fun, for example 99 or 151; NextFunc relies on that null to
            // stop stepping.
            return obj;
        }
        /// <summary>
        /// Scans one enum's values in order; on a match it creates the named class and sets its
        /// code.
        /// </summary>
        private static BtnKey IsFuncInClass(string className, Array values, byte _fun)
        {
            BtnKey obj = null;
            foreach (object value in values)
            {
                // Convert.ToByte converts the boxed enum through its integer value; every code
                // here is at most 150, so none overflows.
                byte tmpByte = Convert.ToByte(value);
                if (_fun == tmpByte)
                {
                    // className is a full name without an assembly, so Type.GetType looks only in
                    // the calling assembly and the core library, which holds for the key classes
                    // declared alongside BtnKey.
                    Type type = Type.GetType(className);
                    obj = (BtnKey)Activator.CreateInstance(type);
                    // Overwrites the NoValue code set by the constructor, so the result carries
                    // the exact code asked for.
                    obj.func = _fun;
                    break;
                }
            }
            return obj;
        }
    }

    [Serializable]
    public class DefaultKey : BtnKey
    {
        public DefaultKey()
        {
            // Code 0 is the only DefaultKey code, so GetDeriveObj(0) yields a DefaultKey.
            func = 0;
        }

        public override string GetName()
        {
            return "DEFAULT";
        }

        public enum FuncTypes
        {
            NoValue = 0,
        }
    }

    [Serializable]
    public class KeyboardKey : BtnKey
    {
        /// <summary>
        /// The parameterless constructor leaves this at Keys.None, the zero value.
        /// </summary>
        public Keys map { get; set; }

        public KeyboardKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public KeyboardKey(Keys key)
        {
            map = key;
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            return "KEYBOARD_FUNCTION";
        }

        public enum FuncTypes
        {
            /// <summary>
            /// KeyboardKey has a single code, so NextFunc never moves it; the specific key is held
            /// in map instead.
            /// </summary>
            NoValue = 16,
        }
    }
    [Serializable]
    public class MouseKey : BtnKey
    {
        public MouseKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            // Casting a byte to the enum never fails, so codes outside 33 to 40 fall to the
            // default branch.
            FuncTypes _func = (FuncTypes)func;
            switch (_func)
            {
                case FuncTypes.LeftClick:
                    return "CLICK";
                case FuncTypes.RightClick:
                    return "MENU";
                case FuncTypes.ScrollClick:
                    return "MIDDLE";
                case FuncTypes.Back:
                    return "BUTTON4";
                case FuncTypes.Foward:
                    return "BUTTON5";

                case FuncTypes.DoubleClick:
                    return "DBCLICK";

                case FuncTypes.ScrollUp:
                    return "SCROLL_UP";

                case FuncTypes.ScrollDown:
                    return "SCROLL_DOWN";

                default:
                    // Side effect: a code outside 33 to 40 is reset, so func 50 becomes 32 and the
                    // name is MOUSE_FUNCTION. NoValue itself also lands here and is rewritten
                    // unchanged.
                    func = (byte)FuncTypes.NoValue;
                    return "MOUSE_FUNCTION";
            }
        }

        public enum FuncTypes
        {
            NoValue = 32,
            LeftClick = 33,
            RightClick = 34,
            ScrollClick = 35,
            Back = 36,
            Foward = 37,
            DoubleClick = 38,
            ScrollUp = 39,
            ScrollDown = 40
        }
    }
    [Serializable]
    public class MultimediaKey : BtnKey
    {
        public MultimediaKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            FuncTypes _func = (FuncTypes)func;
            switch (_func)
            {
                case FuncTypes.VolumeUp:
                    return "VOLUME_UP";
                case FuncTypes.VolumeDown:
                    return "VOLUME_DOWN";
                case FuncTypes.VolumeMute:
                    return "MUTE_VOLUME";

                case FuncTypes.PlayPause:
                    return "PLAYPAUSE";

                case FuncTypes.PreviosTrack:
                    return "PREVIOUS";

                case FuncTypes.NextTrack:
                    return "NEXT";

                case FuncTypes.Stop:
                    return "STOP";

                default:
                    // As in MouseKey, any code outside 49 to 55, NoValue included, resets func to
                    // 48.
                    func = (byte)FuncTypes.NoValue;
                    return "MULTIMEDIA";
            }
        }

        public enum FuncTypes
        {
            NoValue = 48,
            VolumeUp = 49,
            VolumeDown = 50,
            VolumeMute = 51,
            PlayPause = 52,
            PreviosTrack = 53,
            NextTrack = 54,
            Stop = 55
        }
    }

    [Serializable]
    public class MacroKey : BtnKey
    {
        /// <summary>
        /// Macro data: macroName starts empty and iID at zero.
        /// </summary>
        public string macroName = "";
        public int iID;
        public PlaybackType playType;
        public int repeatTimes;

        public MacroKey()
        {
            func = (byte)FuncTypes.NoValue;
            // A new macro key defaults to play once with a repeat count of 1.
            playType = PlaybackType.PlayOnce;
            repeatTimes = 1;
        }

        public override string GetName()
        {
            return "MACRO";
        }

        public enum FuncTypes
        {
            NoValue = 64
        }

        public enum PlaybackType
        {
            PlayOnce = 0,
            PlayMultiTimes = 1,
            PlayToggle = 2,
            PlayPressed = 3
        }

        /// <summary>
        /// Looks up the text for a playback mode in the shared settings XML, one child node per
        /// mode under root/BUTTONPAGE. Returns an empty string when that child is missing or the
        /// value is none of the four modes. The BUTTONPAGE node must exist, because RootXN is
        /// dereferenced directly for the four known modes.
        /// </summary>
        public static string GetPlayBackName(PlaybackType _playType)
        {
            string Result = "";


            XmlDocument XDoc = Main_Control.g_Setting.xmlString;
            XmlNode RootXN = XDoc.SelectSingleNode("root/BUTTONPAGE");
            XmlNode XN = null;

            if (_playType == PlaybackType.PlayOnce)
            {
                XN = RootXN.SelectSingleNode("PLAY_ONCE");
            }
            else if (_playType == PlaybackType.PlayMultiTimes)
            {
                XN = RootXN.SelectSingleNode("PLAY_MULTIPLE_TIMES");
            }
            else if (_playType == PlaybackType.PlayToggle)
            {
                XN = RootXN.SelectSingleNode("PLAY_TOGGLE");
            }
            else if (_playType == PlaybackType.PlayPressed)
            {
                XN = RootXN.SelectSingleNode("PLAY_PRESSED");
            }

            if (XN != null)
            {
                Result = XN.InnerText;
            }

            return Result;
        }
    }

    [Serializable]
    public class ShortcutKey : BtnKey
    {
        public ShortcutKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            FuncTypes _func = (FuncTypes)func;
            switch (_func)
            {
                case FuncTypes.LaunchTaskManager:
                    return "LAUNCH_TASK_MANGER";
                case FuncTypes.OpenSysUtilitySettingsMenu:
                    return "OPEN_SYSTEM_UTILITY_SETTING_MENU";
                case FuncTypes.ShowDesktop:
                    return "SHOW_DESKTOP";

                case FuncTypes.CloseApp:
                    return "CLOSE_APPS";

                case FuncTypes.Cut:
                    return "CUT";

                case FuncTypes.Copy:
                    return "COPY";

                case FuncTypes.Paste:
                    return "PASTE";

                default:
                    // Codes outside 81 to 87 reset func to 80 and give the group name.
                    func = (byte)FuncTypes.NoValue;
                    return "WINDOWS_SHORTCUTS";
            }
        }

        public enum FuncTypes
        {
            NoValue = 80,
            LaunchTaskManager = 81,
            OpenSysUtilitySettingsMenu = 82,
            ShowDesktop = 83,
            CloseApp = 84,
            Cut = 85,
            Copy = 86,
            Paste = 87
        }
    }

    [Serializable]
    public class LaunchKey : BtnKey
    {
        /// <summary>
        /// Program path and web address for the two launch codes; both start empty rather than
        /// null.
        /// </summary>
        public string launchPath;
        public string webPath;

        public LaunchKey()
        {
            func = (byte)FuncTypes.NoValue;
            launchPath = "";
            webPath = "";
        }

        public override string GetName()
        {
            FuncTypes _func = (FuncTypes)func;
            switch (_func)
            {
                case FuncTypes.LaunchProgram:
                    return "LAUNCH_PROGRAM_FUNC";
                case FuncTypes.LaunchWebsite:
                    return "LAUNCH_WEBSITE_FUNC";
                default:
                    // Codes other than 97 and 98 reset func to 96 and give the group name.
                    func = (byte)FuncTypes.NoValue;
                    return "LAUNCH_PROGRAM";
            }
        }

        public enum FuncTypes
        {
            NoValue = 96,
            LaunchProgram = 97,
            LaunchWebsite = 98,
        }
    }

    [Serializable]
    public class TextKey : BtnKey
    {
        public int iID;
        public string textName = "";

        public TextKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            return "TEXT";
        }

        public enum FuncTypes
        {
            NoValue = 112
        }
    }

    [Serializable]
    public class DisableKey : BtnKey
    {
        public DisableKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            return "OFFBUTTON";
        }

        public enum FuncTypes
        {
            NoValue = 128,
        }
    }

    [Serializable]
    public class DpiKey : BtnKey
    {
        public int Stage;
        public string[] StageTypesAry = { "1", "2", "3", "4", "5" };

        public DpiKey()
        {
            func = (byte)FuncTypes.NoValue;
            // Stage starts at 5, which equals the number of labels in StageTypesAry.
            Stage = 5;
        }

        public override string GetName()
        {
            FuncTypes _func = (FuncTypes)func;
            switch (_func)
            {
                case FuncTypes.DpiUp:
                    return "DPI_UP";
                case FuncTypes.DpiDown:
                    return "DPI_DOWN";
                case FuncTypes.CycleDpiUp:
                    return "CYCLE_DPI_UP";

                case FuncTypes.CycleDpiDown:
                    return "CYCLE_DPI_DOWN";

                case FuncTypes.TemporalCpiAdjustment:
                    return "TEMPORAL_CPI_ADJUSTMENT";

                case FuncTypes.DirectDpiChange:
                    return "DIRECT_DPI_CHANGE";

                default:
                    // Codes outside 145 to 150 reset func to 144 and give DPI.
                    func = (byte)FuncTypes.NoValue;
                    return "DPI";
            }
        }

        public enum FuncTypes
        {
            NoValue = 144,
            DpiUp = 145,
            DpiDown = 146,
            CycleDpiUp = 147,
            CycleDpiDown = 148,
            TemporalCpiAdjustment = 149,
            DirectDpiChange = 150,
        }
    }

    [Serializable]
    public class SniperKey : BtnKey
    {
        public int SliderValue;

        public SniperKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            return "SNIPER";
        }

        public enum FuncTypes
        {
            /// <summary>
            /// Code 100 lies between the LaunchKey codes (96 to 98) and TextKey's 112. No other
            /// enum uses it, so searching SniperKey last in GetDeriveObj still finds it.
            /// </summary>
            NoValue = 100
        }
    }

    [Serializable]
    public class ProfileSwitchKey : BtnKey
    {
        public ProfileSwitchKey()
        {
            func = (byte)FuncTypes.NoValue;
        }

        public override string GetName()
        {
            FuncTypes _func = (FuncTypes)func;
            switch (_func)
            {
                case FuncTypes.CycleSwitchUp:
                    return "CYCLE_SWITCH_UP";
                // Only 131 is a specific action; any other code, 130 included, resets func to 130.
                default:
                    func = (byte)FuncTypes.NoValue;
                    return "PROFILE_SWITCH";
            }
        }

        public enum FuncTypes
        {
            NoValue = 130,
            CycleSwitchUp = 131
        }
    }

    /// <summary>
    /// The function groups of the key assignment menu: the NoValue code of each subclass, so
    /// GetDeriveObj gives that subclass and GetName the group name. Not part of
    /// DefaultKey.FuncTypes, which GetDeriveObj searches first.
    /// </summary>
    public enum FuncGroup : byte
    {
        /// <summary>
        /// The values are the NoValue codes, so they are not in declaration order. Enum.GetValues
        /// sorts them by value, which puts Sniper (100) before TextFunc (112) and DpidownFunc (144)
        /// last.
        /// </summary>
        UnDefine = (byte)DefaultKey.FuncTypes.NoValue,
        KeyboardFunc = (byte)KeyboardKey.FuncTypes.NoValue,
        MouseFunc = (byte)MouseKey.FuncTypes.NoValue,
        MultimediaFunc = (byte)MultimediaKey.FuncTypes.NoValue,
        MacroFunc = (byte)MacroKey.FuncTypes.NoValue,
        ShortcutFunc = (byte)ShortcutKey.FuncTypes.NoValue,
        LaunchFunc = (byte)LaunchKey.FuncTypes.NoValue,
        ProfileSwitch = (byte)ProfileSwitchKey.FuncTypes.NoValue,
        TextFunc = (byte)TextKey.FuncTypes.NoValue,
        DpidownFunc = (byte)DpiKey.FuncTypes.NoValue,
        Sniper = (byte)SniperKey.FuncTypes.NoValue,
        Disable = (byte)DisableKey.FuncTypes.NoValue,
    }
}
