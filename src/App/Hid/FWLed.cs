/*
 * LED settings: command, brightness, Number and a 144-byte scan-code buffer, defaulting to command
 * 1 and brightness 100.
 */
using System;
using System.Linq;

namespace App.Hid
{
    public class FWLed
    {
        public byte byCmd = 1;
        public byte byBrightness = 100;
        public byte[] scanCode = new byte[144];
        public byte Number;

        public bool Equals(FWLed obj)
        {
            bool iResult = false;

            // SequenceEqual matches buffer contents rather than references.
            if (this.byCmd == obj.byCmd && this.byBrightness == obj.byBrightness && this.Number == obj.Number &&
                this.scanCode.SequenceEqual(obj.scanCode))
            {
                iResult = true;
            }

            return iResult;
        }
    }
}
