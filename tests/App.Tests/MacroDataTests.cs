using System;
using System.Collections;
using System.IO;
using App;
using App.HidStruct;
using App.Struct;
using GARREVEX.DLL;
using Xunit;

namespace App.Tests
{
    public class MacroDataTests
    {
        private static MacroStep Step(byte map, bool up, int delay)
        {
            MacroStep ms = new MacroStep();
            ms.InitValue(up, map, delay);
            return ms;
        }

        [Fact]
        public void RecordedMacroIsWrittenAsKeyBytesAndDelayMarksAfterTheHeader()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                MacroDocument doc = new MacroDocument();
                doc.FullFilePathName = Path.Combine(dir, "m.xml");
                doc.CopyFormArrayList(new ArrayList {
                    Step((byte)KBHook.VKCode.VK_LCONTROL, false, 0),
                    Step(0, false, 100),
                    Step((byte)KBHook.VKCode.VK_MENUDOWN, false, 0),
                    Step(0, false, 300),
                    Step((byte)KBHook.VKCode.VK_MENUDOWN, true, 0),
                    Step((byte)KBHook.VKCode.VK_MENUDOUBLECLICK, true, 0),
                    Step((byte)KBHook.VKCode.VK_LCONTROL, true, 0),
                });

                MacroDATA macro = new MacroDATA();
                macro.ExecMethod = MacroDATA.ExecuteMethod.LOOP_UNTIL_BTN_PRESSED_AGAIN;
                macro.LoopTimes = 3;
                macro.MacroLength = doc.OutputToArray(macro.GetMacroContent());
                byte[] frame = new byte[MacroDATA.SIZE];
                macro.OutData(frame);

                byte[] expected = {
                    0x01, 0x03, 11, 0,
                    0x70, 0xFF, 100, 0, 0x78, 0xFF, 0x2C, 0x01, 0xF8, 0xFE, 0xF0, 0,
                };
                byte[] payload = new byte[expected.Length];
                Array.Copy(frame, 4, payload, 0, payload.Length);
                Assert.Equal(expected, payload);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FrameReadBackGivesTheWrittenMacro()
        {
            MacroDATA written = new MacroDATA();
            written.ExecMethod = MacroDATA.ExecuteMethod.LOOP_WHILE_BTN_PRESSED;
            written.LoopTimes = 200;
            byte[] content = written.GetMacroContent();
            int idx = 0;
            while (idx < 300)
            {
                content[idx++] = 0x04;
                idx = MacroDATA.AddDelay(content, idx, 65535);
            }
            written.MacroLength = idx;
            byte[] frame = new byte[MacroDATA.SIZE];
            written.OutData(frame);

            MacroDATA read = new MacroDATA();
            read.SetData(frame);

            Assert.Equal(written.ExecMethod, read.ExecMethod);
            Assert.Equal(written.LoopTimes, read.LoopTimes);
            Assert.Equal(idx, read.MacroLength);
            Assert.Equal(content, read.GetMacroContent());
        }

        [Theory]
        [InlineData(ButtonData.DEF_Func.BACKWARD, ButtonData.FUNC_TABLE.MouseBtnRemap, 8)]
        [InlineData(ButtonData.DEF_Func.Scroll_Down, ButtonData.FUNC_TABLE.WheelFunc, 1)]
        [InlineData(ButtonData.DEF_Func.Play_Pause, ButtonData.FUNC_TABLE.ConsumerEmulation, 205)]
        [InlineData(ButtonData.DEF_Func.DPI_UP, ButtonData.FUNC_TABLE.DPIAdd, 0)]
        [InlineData(ButtonData.DEF_Func.DPI_DOWN, ButtonData.FUNC_TABLE.DPISub, 0)]
        [InlineData(ButtonData.DEF_Func.DPI_CYCLE_UP, ButtonData.FUNC_TABLE.CycleDPIAdd, 0)]
        [InlineData(ButtonData.DEF_Func.DPI_CYCLE_DOWN, ButtonData.FUNC_TABLE.CycleDPISub, 0)]
        [InlineData(ButtonData.DEF_Func.LaunchWebSite, ButtonData.FUNC_TABLE.LaunchAP, 0)]
        [InlineData(ButtonData.DEF_Func.Disable, ButtonData.FUNC_TABLE.DisableFunc, 0)]
        public void ButtonFunctionIsStoredInTheProfileBlockAndReadBack(ButtonData.DEF_Func def, ButtonData.FUNC_TABLE func, byte param)
        {
            ButtonData data = new ButtonData();
            data.SetDefaultFunc(def);
            ProfileDATA profile = new ProfileDATA();
            profile.SetBtnData(3, data);

            ButtonData read = profile.GetBtnData(3);

            Assert.Equal(func, (ButtonData.FUNC_TABLE)profile.FWData[0x137 + 15]);
            Assert.Equal(func, read.Func);
            Assert.Equal(new byte[] { param, 0, 0, 0 }, read.parameter);
        }

        [Fact]
        public void CopyKeyRewritesTheButtonMacroAsCtrlCWithOneMsDelays()
        {
            ButtonData data = new ButtonData();
            data.macro = new MacroDATA();
            data.macro.LoopTimes = 9;
            byte[] content = data.macro.GetMacroContent();
            for (int i = 0; i < content.Length; i++) content[i] = 0xAA;

            data.SetDefaultFunc(ButtonData.DEF_Func.Copy);

            Assert.Equal(ButtonData.FUNC_TABLE.MacroFunc, data.Func);
            Assert.Equal(MacroDATA.ExecuteMethod.ONE_SHOT_BTN_PRESSED, data.macro.ExecMethod);
            Assert.Equal(1, data.macro.LoopTimes);
            Assert.Equal(13, data.macro.MacroLength);
            byte[] expected = new byte[content.Length];
            new byte[] { 0x70, 0xFF, 1, 0, 0x06, 0xFF, 1, 0, 0x86, 0xFF, 1, 0, 0xF0 }.CopyTo(expected, 0);
            Assert.Equal(expected, data.macro.GetMacroContent());
        }
    }
}
