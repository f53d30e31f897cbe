using System;

namespace App
{
    /// <summary>
    /// Tells the panels what changed. Every full refresh is sent as MSG_REFRESH_ALL; the panels
    /// that test for MSG_ALL, MSG_INIT or MSG_NULL mean the same message.
    /// </summary>
    public class SettingEvent : EventArgs
    {
        public enum MSG_LIST
        {
            MSG_REFRESH_ALL,
            MSG_ALL = MSG_REFRESH_ALL,
            MSG_INIT = MSG_REFRESH_ALL,
            MSG_NULL = MSG_REFRESH_ALL,
            MSG_REFRESH_APPLY,
            MSG_REFRESH_CUSTOMIZE,
            MSG_REFRESH_EFFECT,
            MSG_REFRESH_HID,
            MSG_REFRESH_LIGHTING,
            MSG_REFRESH_MACRO,
            MSG_REFRESH_SETTING
        }

        public MSG_LIST Msg { get; private set; }
        public object Sender { get; private set; }

        public SettingEvent(MSG_LIST msg) : this(msg, null)
        {
        }

        public SettingEvent(MSG_LIST msg, object sender)
        {
            Msg = msg;
            Sender = sender;
        }
    }
}
