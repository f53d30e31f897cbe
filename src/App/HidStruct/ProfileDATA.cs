/*
 * Keeps one device profile as a fixed buffer of SIZE (0x284) bytes and gives typed read/write
 * access to the fields packed inside it. These fields are the report rate and lift-off bits in
 * bytes 4–5, lighting flags in byte 6, the DPI level in byte 7, five DPI pairs at 8–17, the
 * lighting tables from 0x12 to about 0x130, button mappings from 0x12f and a UTF-16 name at 0x184.
 * A raw image comes in through SetData and goes out through OutData, and every property and
 * Set/Get method reads or writes FWData in place in between. Many setters read-modify-write a
 * shared byte, so neighbouring bit fields in that byte keep their values.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App;
using System.Text;
using App.Struct;

// ReSharper disable once CheckNamespace
namespace App.HidStruct
{
    #endregion

    /**
    * @brief This is HID Feature
    */

    internal class ProfileDATA
    {
        /** @brief size of dataBuffer */
        public const int SIZE = 0x284;

        // data buffer
        public readonly byte[] FWData = new byte[SIZE];

        /// <summary>
        /// Only a header of 0xb0, 0x05 followed by a byte below 5 counts as non-empty; for example,
        /// {0xb0,0x05,0x03} gives false, while {0xb0,0x05,0x05} or any other first two bytes give
        /// true.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                var ret = true;
                if ((FWData[0] == 0xb0) && (FWData[1] == 0x05))
                {
                    if (FWData[2] < 5) ret = false;
                }
                return ret;
            }
        }

        /** @brief write data to FWDATA */

        public void SetData(byte[] srcData)
        {
            // Copies exactly SIZE bytes. A source shorter than 0x284 makes Array.Copy throw
            // ArgumentException, and bytes past SIZE are ignored.
            Array.Copy(srcData, 0, FWData, 0, FWData.Length);
        }

        public void OutData(byte[] targetData)
        {
            // targetData must hold at least SIZE bytes, or Array.Copy throws.
            Array.Copy(FWData, 0, targetData, 0, FWData.Length);
        }

        /** @brief Enum for ReportRate Frequency */

        public enum REPORT_RATE : int
        {
            /// <summary>
            /// These values are stored in the low nibble of byte 4.
            /// </summary>
            HZ_1000 = 0,
            HZ500,
            HZ250,
            HZ125
        }

        public REPORT_RATE ReportRate
        {
            get
            {
                // The high nibble is masked off, and the nibble is cast without a range check, so
                // a stored 5 gives a REPORT_RATE value with no name.
                return (REPORT_RATE)(FWData[4] & 0x0f);
            }
            set
            {
                // Keeps the high nibble of byte 4 and replaces the low one; for example, 0x31 with
                // HZ250 (2) becomes 0x32.
                var temp = Convert.ToByte(value);
                // offset 4 ORing values of param
                FWData[4] = Convert.ToByte((FWData[4] & 0xF0) + (temp & 0x0f));
            }
        }

        /* @brief LED Control ID

      LED_ID_0 = 0x00        // All Light Off
      LED_ID_1 = 0x01        // WASD All Light On
      LED_ID_2 = 0x02        // Breating
      LED_ID_3 = 0x03        // DPI Cycle

*/

        public enum LED_GRPOUP : int
        {
            LED_LOGO = 0,
            LED_WHEEL,
            LED_TAIL
        }

        public enum LED_CONTROL : int
        {
            ALL_OFF = 0,
            ALL_ON,
            Breathing,
            DPICycle
        }

        // @brief LED is used Lift-Off or Cable Enable

        public bool LiftOffEnable
        {
            get
            {
                // Lift-off enable is bit 5 (0x20) of byte 5, which shares the byte with
                // LiftOffHeight in bits 0–4.
                return Convert.ToBoolean(FWData[5] & 0x20);
            }
            set
            {
                var temp = Convert.ToByte(value);
                // 0xDF clears bit 5 and the shifted bool adds 0 or 0x20; for example, 0x0A with
                // true becomes 0x2A.
                FWData[5] = Convert.ToByte((FWData[5] & 0xDF) + (temp << 5));
            }
        }

        /**
        @brief Define Lift-off height Range:2 - 24 else invalid
        */

        public byte LiftOffHeight
        {
            get
            {
                // Height is the low 5 bits of byte 5, so it reads 0–31 and the 2–24 range is not
                // checked here.
                return (byte)(FWData[5] & 0x1f);
            }
            set
            {
                // Bits 5–7 are kept and the value is cut to 5 bits, so 33 is stored as 1.
                FWData[5] = (byte)((FWData[5] & 0xE0) + (value & 0x1f));
            }
        }

        /** @brief DPI Level ID currently in use
        */

        public byte CurrentDPI
        {
            get
            {
                // Low nibble of byte 7; its high nibble belongs to DPILevelAllow.
                return (byte)(FWData[7] & 0x0f);
            }
            set
            {
                // Keeps the allow mask in the high nibble and stores only the low 4 bits of value.
                FWData[7] = (byte)((FWData[7] & 0xF0) + (value & 0x0f));
            }
        }

        /**
        @brief Indicates what Level can be Text allowed on LOD
        If No Bit On, Only Default
        else active Bit for define Level is allowed in mouse control
        */

        public byte DPILevelAllow
        {
            get
            {
                // High nibble of byte 7, shifted down to a 0–15 mask.
                return (byte)((FWData[7] & 0xf0) >> 4);
            }
            set
            {
                // Moves the mask into the high nibble and keeps CurrentDPI; for example, mask
                // 0b0101 with current level 2 gives 0x52.
                FWData[7] = (byte)((FWData[7] & 0x0f) + (value << 4));
            }
        }

        /// <summary>
        /// Returns a new object filled from bytes 8–17 as five X/Y pairs, so changing it does not
        /// touch FWData; use SetDpi to write.
        /// </summary>
        public DPILevelDATA DPIlevel
        {
            get
            {
                var temp = new DPILevelDATA();
                temp.DPIX_1 = FWData[8];
                temp.DPIY_1 = FWData[9];
                temp.DPIX_2 = FWData[10];
                temp.DPIY_2 = FWData[11];
                temp.DPIX_3 = FWData[12];
                temp.DPIY_3 = FWData[13];
                temp.DPIX_4 = FWData[14];
                temp.DPIY_4 = FWData[15];
                temp.DPIX_5 = FWData[16];
                temp.DPIY_5 = FWData[17];
                return temp;
            }
        }

        /// <summary>
        /// idpi counts from 0 and selects the byte pair at 8 + 2*idpi; values are stored in steps
        /// of 50 with integer division. For example, idpi 2, x 1600, y 800 writes 32 to byte 12 and
        /// 16 to byte 13. When doublexy is false, x is used for both axes. An x or y of 12800 or
        /// more exceeds 255 and makes Convert.ToByte throw OverflowException.
        /// </summary>
        public void SetDpi(int idpi, int x, int y, bool doublexy)
        {
            if (doublexy)
            {
                FWData[8 + 2 * idpi] = Convert.ToByte(x / 50);
                FWData[9 + 2 * idpi] = Convert.ToByte(y / 50);
            }
            else
            {
                FWData[8 + 2 * idpi] = Convert.ToByte(x / 50);
                FWData[9 + 2 * idpi] = Convert.ToByte(x / 50);
            }
        }

        // @brief Func Mapping to Button ID

        public void SetBtnData(int iBtn, ButtonData data)
        {
            // Each button has a block of ButtonData.FW_SIZE bytes: a function byte at 0x137 +
            // basePos, followed by its parameters. Only buttons 0–7 also have a redirection byte,
            // in the table 0x12f–0x136, which ends right before the first function byte.
            var basePos = ButtonData.FW_SIZE * iBtn;
            if (iBtn <= 7) FWData[0x12f + iBtn] = data.FuncRedirection;
            FWData[0x137 + basePos] = (byte)data.Func;
            Array.Copy(data.parameter, 0, FWData, 0x138 + basePos, data.parameter.Length);
        }

        /// <summary>
        /// Reads the same layout that SetBtnData writes; for buttons above 7, FuncRedirection keeps
        /// whatever the new ButtonData holds.
        /// </summary>
        public ButtonData GetBtnData(int iBtn)
        {
            var data = new ButtonData();
            var basePos = ButtonData.FW_SIZE * iBtn;
            // As in the setter, only buttons 0 to 7 have a redirection byte.
            if (iBtn <= 7) data.FuncRedirection = FWData[0x12f + iBtn];
            data.Func = (ButtonData.FUNC_TABLE)(FWData[0x137 + basePos]);
            // The number of parameter bytes read is taken from the length of the array that
            // ButtonData allocates.
            Array.Copy(FWData, 0x138 + basePos, data.parameter, 0, data.parameter.Length);
            return data;
        }

        public void SetLightingSwitch(int Mode)
        {
            // & binds tighter than |, so bit 1 of byte 6 is cleared and then set from Mode; Mode 1
            // sets it, Mode 0 clears it, and bit 0 (the system-sync flag) is kept.
            FWData[6] = Convert.ToByte(Mode << 1 | FWData[6] & 0xfd);
        }

        public bool GetLightingSwitch()
        {
            // The lighting switch is bit 1 of byte 6.
            if ((FWData[6] & 0x02) == 0x00)
                return false;
            return true;
        }
        /// <summary>
        /// Writes a breathing effect into the block for the given key. The period is
        /// effectData.duration × 1000 divided by 1024, so it is counted in 1024 ms units, and a
        /// result of exactly 0 is raised to 1. Each entry is four bytes: brightness, then R, G, B.
        /// With enableDisLight the colours are written as zero but brightness is still stored. A
        /// btn outside 0–6 writes nothing.
        /// </summary>
        public void SetBreathinglight(EffectData effectData, int btn, bool enableDisLight)
        {
            var iduration = effectData.duration * 1000;//by ms
            var duration =iduration/1024;
            if (duration == 0)
                duration = 1;

            // W, A, S and D share one block; its mode byte is 0x28, the same byte SetCyclelight
            // sets to 3 or 4, so whichever method runs last decides that mode.
            if ((btn == 1) || (btn == 2) || (btn == 3) || (btn == 4)) //W, A, S, D
            {
                FWData[0x28] = 0x02; // 2: breathing
                FWData[0x5c] = Convert.ToByte(duration);
                FWData[0x5d] = 0x01; // 1: Normal
                FWData[0x5e] = 0x01; // 1: Normal
                FWData[0x5f] = (byte)effectData.controlList.Count;
                for (var i = 0; i < effectData.controlList.Count; i++)
                {
                    // Brightness 0–100 is scaled to 0–240 and rounded by Convert.ToByte; for
                    // example, 50 becomes 120.
                    FWData[0x60 + 4 * i] = Convert.ToByte(effectData.controlList[i].iBrightness * 2.4); // Brightness

                    if (enableDisLight)
                    {
                        FWData[0x61 + 4 * i] = 0;
                        FWData[0x62 + 4 * i] = 0;
                        FWData[0x63 + 4 * i] = 0;
                    }
                    else
                    {
                        FWData[0x61 + 4 * i] = effectData.controlList[i].r; // R
                        FWData[0x62 + 4 * i] = effectData.controlList[i].g; // G
                        FWData[0x63 + 4 * i] = effectData.controlList[i].b; // B
                    }
                }

            }
            else if (btn == 5) // Q
            {
                // From here on, the Q block keeps its own mode byte at 0x90. Its entries start at
                // 0x95, so the W/A/S/D entries at 0x60 have room for 12 before reaching this
                // header.
                FWData[0x90] = 0x02;
                FWData[0x91] = Convert.ToByte(duration);
                FWData[0x92] = 0x01; // 1: Normal
                FWData[0x93] = 0x01; // 1: Normal
                FWData[0x94] = (byte)effectData.controlList.Count;
                for (var i = 0; i < effectData.controlList.Count; i++)
                {
                    FWData[0x95 + 4 * i] = Convert.ToByte(effectData.controlList[i].iBrightness * 2.4); // Brightness
                    if (enableDisLight)
                    {
                        FWData[0x96 + 4 * i] = 0;
                        FWData[0x97 + 4 * i] = 0;
                        FWData[0x98 + 4 * i] = 0;
                    }
                    else
                    {
                        FWData[0x96 + 4 * i] = effectData.controlList[i].r; // R
                        FWData[0x97 + 4 * i] = effectData.controlList[i].g; // G
                        FWData[0x98 + 4 * i] = effectData.controlList[i].b; // B
                    }
                }
            }
            else if (btn == 0) // Shift
            {
                // The Shift block has its mode byte at 0xc5 and entries from 0xca.
                FWData[0xc5] = 0x02;
                FWData[0xc6] = Convert.ToByte(duration);
                FWData[0xc7] = 0x01; // 1: Normal
                FWData[0xc8] = 0x01; // 1: Normal
                FWData[0xc9] = (byte)effectData.controlList.Count;
                for (var i = 0; i < effectData.controlList.Count; i++)
                {
                    FWData[0xca + 4 * i] = Convert.ToByte(effectData.controlList[i].iBrightness * 2.4); // Brightness
                    if (enableDisLight)
                    {
                        FWData[0xcb + 4 * i] = 0;
                        FWData[0xcc + 4 * i] = 0;
                        FWData[0xcd + 4 * i] = 0;
                    }
                    else
                    {
                        FWData[0xcb + 4 * i] = effectData.controlList[i].r; // R
                        FWData[0xcc + 4 * i] = effectData.controlList[i].g; // G
                        FWData[0xcd + 4 * i] = effectData.controlList[i].b; // B
                    }
                }
            }
            else if (btn == 6) // Space
            {
                // The Space block has its mode byte at 0xfa and entries from 0xff, with the colour
                // bytes crossing 0x100.
                FWData[0xfa] = 0x02;
                FWData[0xfb] = Convert.ToByte(duration);
                FWData[0xfc] = 0x01; // 1: Normal
                FWData[0xfd] = 0x01; // 1: Normal
                FWData[0xfe] = (byte)effectData.controlList.Count;
                for (var i = 0; i < effectData.controlList.Count; i++)
                {
                    FWData[0xff + 4 * i] = Convert.ToByte(effectData.controlList[i].iBrightness * 2.4); // Brightness
                    if (enableDisLight)
                    {
                        FWData[0x100 + 4 * i] = 0;
                        FWData[0x101 + 4 * i] = 0;
                        FWData[0x102 + 4 * i] = 0;
                    }
                    else
                    {
                        FWData[0x100 + 4 * i] = effectData.controlList[i].r; // R
                        FWData[0x101 + 4 * i] = effectData.controlList[i].g; // G
                        FWData[0x102 + 4 * i] = effectData.controlList[i].b; // B
                    }
                }
            }
        }

        /// <summary>
        /// Writes the shared cycle effect at 0x28–0x5b. The direction is matched by its enum name,
        /// and any name other than EffectLeft (4) or EffectRight (3) leaves the mode byte
        /// unchanged. Entries use the same four-byte brightness and RGB layout as the breathing
        /// blocks, with room for 12 before 0x5c.
        /// </summary>
        public void SetCyclelight(EffectData effectData, bool enableDisLight)
        {
            switch (effectData.direction.ToString())
            {
                case "EffectLeft":
                    FWData[0x28] = 0x04;
                    break;

                case "EffectRight":
                    FWData[0x28] = 0x03;
                    break;
            }

            // The period is counted in 512 ms units, with the low byte at 0x29 and the high byte
            // at 0x2A. Convert.ToByte throws if the quotient exceeds 255.
            var iduration = Convert.ToByte( ((effectData.duration) * 1000) / 512);          // ms resultion
            FWData[0x29] = Convert.ToByte(iduration&0xff);
            FWData[0x2A] = Convert.ToByte(iduration >> 8 & 0xff);   
            FWData[0x2B] = (byte)effectData.controlList.Count;
            for (var i = 0; i < effectData.controlList.Count; i++)
            {
                FWData[0x2C + 4 * i] = Convert.ToByte(effectData.controlList[i].iBrightness * 2.4); // Brightness
                if (enableDisLight)
                {
                    FWData[0x2D + 4 * i] = 0;
                    FWData[0x2E + 4 * i] = 0;
                    FWData[0x2F + 4 * i] = 0;
                }
                else
                {
                    FWData[0x2D + 4 * i] = effectData.controlList[i].r; // R 
                    FWData[0x2E + 4 * i] = effectData.controlList[i].g; // G
                    FWData[0x2F + 4 * i] = effectData.controlList[i].b; // B 
                }
            }
        }

        public void SetBackgroundlight(int btn, Color color, int brightness, bool enableDisLight)
        {
            // Byte 0x12 is one brightness shared by every key's background colour.
            FWData[0x12] = Convert.ToByte(brightness * 2.4); // Brightness
            // Turns the key index into a colour slot: 0 goes to slot 5, 1–5 go to slots 0–4, and 6
            // stays 6; other values are used as the slot unchanged. Slots are 3-byte RGB triplets
            // from 0x13, so for example btn 3 maps to slot 2 at 0x19–0x1B, and slot 6 ends at
            // 0x27.
            switch (btn)
            {
                case 0:
                    btn = 5;
                    break;

                case 1:
                    btn = 0;
                    break;

                case 2:
                    btn = 1;
                    break;

                case 3:
                    btn = 2;
                    break;

                case 4:
                    btn = 3;
                    break;

                case 5:
                    btn = 4;
                    break;

                case 6:
                    btn = 6;
                    break;
            }
            if (enableDisLight)
            {
                FWData[0x13 + btn * 3] = 0;
                FWData[0x14 + btn * 3] = 0;
                FWData[0x15 + btn * 3] = 0;
            }
            else
            {
                FWData[0x13 + btn * 3] = color.R;
                FWData[0x14 + btn * 3] = color.G;
                FWData[0x15 + btn * 3] = color.B;
            }
        }

        /// <summary>
        /// Fills lightData from the background table by going through keys 0–6 and applying the
        /// same key-to-slot mapping as SetBackgroundlight.
        /// </summary>
        public LightingData GetBackgroundlight(LightingData lightData)
        {
            var CheckLightColor = new ModeData();
            // Undoes the 2.4 scaling with rounding; for example, 120 gives back 50.
            lightData.brightness = Convert.ToByte(FWData[0x12] / 2.4);

            var CurLightMode = 0;
            for (var i = 0; i < 7; i++)
            {
                switch (i)
                {
                    case 0:
                        CurLightMode = 5;
                        break;

                    case 1:
                        CurLightMode = 0;
                        break;

                    case 2:
                        CurLightMode = 1;
                        break;

                    case 3:
                        CurLightMode = 2;
                        break;

                    case 4:
                        CurLightMode = 3;
                        break;

                    case 5:
                        CurLightMode = 4;
                        break;
                    case 6:
                        CurLightMode = 6;
                        break;
                }
                var redvalue = FWData[0x13 + CurLightMode * 3];
                var greenvalue = FWData[0x14 + CurLightMode * 3];
                var bluevalue = FWData[0x15 + CurLightMode * 3];

                // ModeData.GetMouseColor turns the stored RGB into a colour number; the key gets
                // that number minus one, and the number 25 sets enableDisLight.
                var selectColor = CheckLightColor.GetMouseColor(Color.FromArgb(redvalue, greenvalue, bluevalue));

                lightData.mouselightingkeys[i].lightBtnColor = Convert.ToByte(selectColor - 1);
                lightData.btnColorCheck[i] = true;
                if (selectColor == 25)
                {
                    lightData.enableDisLight = true;
                }
                else
                {
                    lightData.enableDisLight = false;
                }
            }
            return lightData;
        }

        public void SetlightingSyncWithSystem(bool open)
        {
            // Bit 0 of byte 6 is inverted: sync on clears it and sync off sets it, while bit 1
            // (the lighting switch) is kept.
            FWData[6] = Convert.ToByte(FWData[6] & 0xfe);
            if (!open)
            {
                FWData[6] |= 0x01;
            }
        }

        public bool GetlightingSyncWithSystem()
        {
            // Returns true when clearing bit 0 leaves the byte unchanged, meaning bit 0 was
            // already 0, which matches SetlightingSyncWithSystem(true).
            var temp = (byte)(FWData[6] & 0xfe);
            if (FWData[6] == temp)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raw copies of bytes 8–17, in the steps of 50 that SetDpi writes.
        /// </summary>
        public class DPILevelDATA
        {
            public byte DPIX_1;

            public byte DPIX_2;
            public byte DPIX_3;
            public byte DPIX_4;
            public byte DPIX_5;
            public byte DPIY_1;
            public byte DPIY_2;
            public byte DPIY_3;
            public byte DPIY_4;
            public byte DPIY_5;
        }

        /// <summary>
        /// The name is stored as UTF-16 LE in NAME_SIZE bytes from 0x184, which end exactly at
        /// SIZE, so it holds at most 128 code units.
        /// </summary>
        public string ProfileName
        {
            set
            {
                var byteArray = Encoding.Unicode.GetBytes(value);
                // Clears the whole area first so a shorter name leaves no characters from the old
                // one; an encoded name over 256 bytes makes BlockCopy throw.
                Array.Clear(FWData, 0x184, NAME_SIZE);
                Buffer.BlockCopy(byteArray, 0, FWData, 0x184, byteArray.Length);
            }
            get
            {
                string rValue = "";
                // The buffer is larger than the area, and its zero padding decodes to NUL
                // characters. The cut below therefore finds an end even when the name fills all
                // 256 bytes.
                int name_max_size = NAME_SIZE + 51;
                byte[] str = new byte[name_max_size];
                Buffer.BlockCopy(FWData, 0x184, str, 0, NAME_SIZE);
                rValue = Encoding.Unicode.GetString(str);
                // Cuts the decoded text at the first NUL, which drops the padding left by the
                // setter's clear.
                int end_pos = rValue.IndexOf('\x0');
                if (end_pos >= 0)
                {
                    rValue = rValue.Remove(end_pos);
                }
                return rValue;
            }
        }

        /// <summary>
        /// 0x184 + 0x100 = 0x284, so the name area is the last part of the buffer.
        /// </summary>
        public const int NAME_SIZE = 0x100;

    }
}
