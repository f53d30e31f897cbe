/*
 * Splits a flat byte array of four-byte key records into parallel arrays of location, function and
 * two data bytes for indexed lookups; SetData must run first, as the arrays start null.
 */
using System;

namespace App.Hid
{
    public class FWAllKeyData
    {
        private byte[] byKeyLocation;
        private byte[] byFunc;
        private byte[] byData1;
        private byte[] byData2;
        private int m_iKeyNum;

        public int KeyNum
        {
            get
            {
                return this.m_iKeyNum;
            }
        }


        /// <summary>
        /// Returns -1 if no record has this location; on duplicates the first wins.
        /// </summary>
        public int FindKeyLocation(byte byFWCode)
        {
            return Array.IndexOf(this.byKeyLocation, byFWCode);
        }

        public byte GetFunc(int iIndex)
        {
            return this.byFunc[iIndex];
        }

        public byte[] GetData(int iIndex)
        {
            return new byte[2] { this.byData1[iIndex], this.byData2[iIndex] };
        }

        public void SetData(byte[] byteArray, int iKeyNum)
        {
            this.m_iKeyNum = iKeyNum;
            this.byKeyLocation = new byte[iKeyNum];
            this.byFunc = new byte[iKeyNum];
            this.byData1 = new byte[iKeyNum];
            this.byData2 = new byte[iKeyNum];

            for (int i = 0; i < iKeyNum; i++)
            {
                // Record i starts at i*4, e.g. key 2 reads bytes 8 to 11.
                this.byKeyLocation[i] = byteArray[i * 4];
                this.byFunc[i] = byteArray[i * 4 + 1];
                this.byData1[i] = byteArray[i * 4 + 2];
                this.byData2[i] = byteArray[i * 4 + 3];
            }
        }
    }
}
