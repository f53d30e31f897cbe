/*
 * Holds one button's assignment as a firmware function code, four parameter bytes and an optional
 * macro. GetDefaultFuncParameter turns a menu choice from DEF_Func into a new ButtonData carrying
 * the code and parameters, and for the Copy and Paste choices also writes a short key sequence
 * into this object's own macro. SetDefaultFunc applies that result to the current object by
 * copying the code and parameter bytes.
 */
namespace App.HidStruct
{
    public class ButtonData
    {
        /// <summary>
        /// Function arguments; GetDefaultFuncParameter sets at most the first byte, and the rest
        /// stay zero.
        /// </summary>
        public byte[] parameter = new byte[4];
        public const int FW_SIZE = 5;

        public byte FuncRedirection;

        /// <summary>
        /// Choices offered in the button menu; GetDefaultFuncParameter maps each to a firmware
        /// function code and parameter bytes.
        /// </summary>
        public enum DEF_Func
        {
            Left_Click,
            Right_Click,
            Scroll_Click,
            FORWARD,
            BACKWARD,
            Scroll_Up,
            Scroll_Down,
            VolumUp,
            VolumeDown,
            MuteVolume,
            Play_Pause,
            Previous_Track,
            Next_Track,
            DPI_UP,
            DPI_DOWN,
            DPI_CYCLE_UP,
            DPI_CYCLE_DOWN,
            Copy,
            Paste,
            LaunchProgram,
            LaunchWebSite,
            Disable,
        }

        /// <summary>
        /// Function codes stored in Func; the values are not contiguous and DisableFunc is 0xFF.
        /// GetDefaultFuncParameter produces only some of them.
        /// </summary>
        public enum FUNC_TABLE
        {
            WheelFunc = 0x0,
            MouseBtnRemap = 0x1,
            KeyboardEmulation = 0x2,
            ConsumerEmulation = 0x3,
            KeepShootMouse = 0x4,
            KeepShootKeyboard = 0x5,
            MacroFunc = 0x6,
            DPIAdd = 0x9,
            DPISub = 0xA,
            CycleDPIAdd = 0xB,
            CycleDPISub = 0xC,
            ProfileSwitch = 0xD,
            LaunchAP = 0xF,
            Aim = 0x10,
            TemporalCPIAdjustment = 0x15,
            DirectDPIChange = 0x16,
            DisableFunc = 0xFF,
            CycleProfileIncrease = 0x18,
            CycleProfileDecrease = 0x19,
        }

        /// <summary>
        /// Defaults to 0, which is WheelFunc.
        /// </summary>
        public ButtonData.FUNC_TABLE Func;

        public MacroDATA macro { get; set; }

        /// <summary>
        /// Copies only Func and the four parameter bytes from the default; FuncRedirection and
        /// macro keep their values, though for Copy and Paste GetDefaultFuncParameter has already
        /// rewritten this macro.
        /// </summary>
        public void SetDefaultFunc(DEF_Func def)
        {    
            ButtonData defaultData = GetDefaultFuncParameter(def);
            this.Func = defaultData.Func;
            System.Array.Copy(defaultData.parameter, parameter, parameter.Length);
        }

        /// <summary>
        /// Builds a fresh ButtonData with zeroed parameters and fills Func, plus parameter[0] for
        /// click, wheel and media choices. Each DEF_Func member has a branch; a value outside the
        /// enum returns Func 0, which is WheelFunc, with zero parameters. The returned object's
        /// macro stays null: Copy and Paste write into this object's macro instead, and only when
        /// it is set.
        /// </summary>
        public ButtonData GetDefaultFuncParameter(DEF_Func def)
        {
            ButtonData defaultData = new ButtonData();

            if (def == DEF_Func.Left_Click)
            {
                defaultData.Func = FUNC_TABLE.MouseBtnRemap;
                defaultData.parameter[0] = 1;
            }
            else if (def == DEF_Func.Right_Click)
            {
                defaultData.Func = FUNC_TABLE.MouseBtnRemap;
                defaultData.parameter[0] = 2;
            }
            else if (def == DEF_Func.Scroll_Click)
            {
                defaultData.Func = FUNC_TABLE.MouseBtnRemap;
                defaultData.parameter[0] = 4;
            }
            else if (def == DEF_Func.FORWARD)
            {
                defaultData.Func = FUNC_TABLE.MouseBtnRemap;
                defaultData.parameter[0] = 16;
            }
            else if (def == DEF_Func.BACKWARD)
            {
                defaultData.Func = FUNC_TABLE.MouseBtnRemap;
                defaultData.parameter[0] = 8;
            }
            else if (def == DEF_Func.Scroll_Up)
            {
                defaultData.Func = FUNC_TABLE.WheelFunc;
                defaultData.parameter[0] = 0x0;
            }
            else if (def == DEF_Func.Scroll_Down)
            {
                defaultData.Func = FUNC_TABLE.WheelFunc;
                defaultData.parameter[0] = 0x1;
            }
            else if (def == DEF_Func.VolumUp)
            {
                defaultData.Func = FUNC_TABLE.ConsumerEmulation;
                defaultData.parameter[0] = 233;
            }
            else if (def == DEF_Func.VolumeDown)
            {
                defaultData.Func = FUNC_TABLE.ConsumerEmulation;
                defaultData.parameter[0] = 234;
            }
            else if (def == DEF_Func.MuteVolume)
            {
                defaultData.Func = FUNC_TABLE.ConsumerEmulation;
                defaultData.parameter[0] = 226;
            }
            else if (def == DEF_Func.Play_Pause)
            {
                defaultData.Func = FUNC_TABLE.ConsumerEmulation;
                defaultData.parameter[0] = 205;
            }
            else if (def == DEF_Func.Previous_Track)
            {
                defaultData.Func = FUNC_TABLE.ConsumerEmulation;
                defaultData.parameter[0] = 182;
            }
            else if (def == DEF_Func.Next_Track)
            {
                defaultData.Func = FUNC_TABLE.ConsumerEmulation;
                defaultData.parameter[0] = 181;
            }
            else if (def == DEF_Func.DPI_UP)
            {
                // DPI choices set only the code; their parameters stay zero, as for the launch and
                // disable choices below.
                defaultData.Func = FUNC_TABLE.DPIAdd;
            }
            else if (def == DEF_Func.DPI_DOWN)
            {
                defaultData.Func = FUNC_TABLE.DPISub;
            }
            else if (def == DEF_Func.DPI_CYCLE_UP)
            {
                defaultData.Func = FUNC_TABLE.CycleDPIAdd;
            }
            else if (def == DEF_Func.DPI_CYCLE_DOWN)
            {
                defaultData.Func = FUNC_TABLE.CycleDPISub;
            }
            else if (def == DEF_Func.Copy)
            {
                defaultData.Func = FUNC_TABLE.MacroFunc;
                // Without a macro the result is MacroFunc with no content written.
                if (this.macro != null)
                {
                    // Runs once per press, with one loop.
                    this.macro.ExecMethod = MacroDATA.ExecuteMethod.ONE_SHOT_BTN_PRESSED;
                    this.macro.LoopTimes = 1;
                    byte[] content = this.macro.GetMacroContent();
                    // The buffer is cleared first so no bytes from an older, longer macro remain
                    // after the new macro.
                    System.Array.Clear(content, 0, content.Length);
                    int idx = 0;

                    // Sequence is press, delay, key press, delay, key release, delay, release; a
                    // one-unit delay goes between events, and MacroLength marks the end, as for
                    // every macro.
                    content[idx++] = 112;
                    // AddDelay writes a delay at idx and returns the index after it, so idx keeps
                    // pointing at the next free byte.
                    idx = MacroDATA.AddDelay(content, idx, 1);

                    content[idx++] = 6;    // C key
                    idx = MacroDATA.AddDelay(content, idx, 1);

                    content[idx++] = 134;
                    idx = MacroDATA.AddDelay(content, idx, 1);

                    content[idx++] = 240;

                    // Length counts every byte written, delays included, and must fit in one
                    // byte.
                    this.macro.MacroLength = (byte)idx;

                    this.macro.SetMacroContent(content);
                }
            }
            else if (def == DEF_Func.Paste)
            {
                // Same layout as Copy, with different event bytes.
                defaultData.Func = FUNC_TABLE.MacroFunc;
                if (this.macro != null)
                {
                    this.macro.ExecMethod = MacroDATA.ExecuteMethod.ONE_SHOT_BTN_PRESSED; 
                    this.macro.LoopTimes = 1;
                    byte[] content = this.macro.GetMacroContent();
                    System.Array.Clear(content, 0, content.Length);
                    int idx = 0;

                    content[idx++] = 112;
                    idx = MacroDATA.AddDelay(content, idx, 1);

                    content[idx++] = 25;    // V key
                    idx = MacroDATA.AddDelay(content, idx, 1);

                    content[idx++] = 153;
                    idx = MacroDATA.AddDelay(content, idx, 1);

                    content[idx++] = 240;

                    this.macro.MacroLength = (byte)idx;

                    this.macro.SetMacroContent(content);
                }
            }
            else if (def == DEF_Func.LaunchProgram || def == DEF_Func.LaunchWebSite)
            {
                // Program and web site share one code; nothing here tells them apart.
                defaultData.Func = FUNC_TABLE.LaunchAP;
            }
            else if (def == DEF_Func.Disable)
            {
                defaultData.Func = FUNC_TABLE.DisableFunc;
            }

            return defaultData;
        }
    }
}
