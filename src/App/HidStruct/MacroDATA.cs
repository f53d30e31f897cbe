using System;

namespace App.HidStruct
{
    /// <summary>
    /// The macro of one firmware button, as carried by the 0x805-byte macro frame.
    /// Frame layout: [0] status/report ID, [1] 0, [2] button, [3] checksum (all set by UsbDriver),
    /// [4] ExecMethod, [5] LoopTimes, [6..7] MacroLength (low byte first), [8..0x803] content;
    /// [0x804] is outside the checksum and unused.
    /// Content: one byte per key event (MacroDocument.FWMacroKeyCode or KBHook.VKToFWCode; key up =
    /// key down | 0x80), and per delay DELAY_MARK followed by the delay in ms (16 bit, low byte
    /// first). MacroLength counts the content bytes in use, delays included.
    /// </summary>
    public class MacroDATA
    {
        public const int SIZE = 0x805;
        public const int CONTENT_POS = 8;
        public const int CONTENT_SIZE = 0x804 - CONTENT_POS;

        /// <summary>
        /// Starts a delay in the content. No key code: FWMacroKeyCode ends at 0x7E/0xFE, and the
        /// VK table (KBHook.VKToFWCode) must not give 0x7F, whose up code this would be.
        /// </summary>
        public const byte DELAY_MARK = 0xFF;

        /// <summary>
        /// How the firmware plays the macro: MacroKey.PlaybackType PlayOnce and PlayMultiTimes are
        /// ONE_SHOT_BTN_PRESSED with LoopTimes 1 or repeatTimes, PlayToggle and PlayPressed the
        /// other two.
        /// </summary>
        public enum ExecuteMethod : byte
        {
            ONE_SHOT_BTN_PRESSED = 0,
            LOOP_UNTIL_BTN_PRESSED_AGAIN = 1,
            LOOP_WHILE_BTN_PRESSED = 2,
        }

        private readonly byte[] macroContent = new byte[CONTENT_SIZE];

        public ExecuteMethod ExecMethod { get; set; }

        public byte LoopTimes { get; set; }

        public int MacroLength { get; set; }

        public MacroDATA()
        {
            ExecMethod = ExecuteMethod.ONE_SHOT_BTN_PRESSED;
            LoopTimes = 1;
        }

        public void SetData(byte[] srcData)
        {
            ExecMethod = (ExecuteMethod)srcData[4];
            LoopTimes = srcData[5];
            MacroLength = srcData[6] | (srcData[7] << 8);
            Array.Copy(srcData, CONTENT_POS, macroContent, 0, macroContent.Length);
        }

        public void OutData(byte[] targetData)
        {
            targetData[4] = (byte)ExecMethod;
            targetData[5] = LoopTimes;
            targetData[6] = (byte)MacroLength;
            targetData[7] = (byte)(MacroLength >> 8);
            Array.Copy(macroContent, 0, targetData, CONTENT_POS, macroContent.Length);
        }

        public byte[] GetMacroContent()
        {
            return macroContent;
        }

        public void SetMacroContent(byte[] content)
        {
            Array.Copy(content, macroContent, content.Length);
        }

        /// <summary>
        /// Writes a delay of ms milliseconds at index and returns the index after it.
        /// </summary>
        public static int AddDelay(byte[] buf, int index, ushort ms)
        {
            buf[index++] = DELAY_MARK;
            buf[index++] = (byte)ms;
            buf[index++] = (byte)(ms >> 8);
            return index;
        }
    }
}
