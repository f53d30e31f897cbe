namespace App.Struct
{
    /// <summary>
    /// Default functions of the mouse buttons (ModeData.Verify). Each value is a code of the BtnKey
    /// subclass it is stored on, since a saved profile is rebuilt with BtnKey.GetDeriveObj(func).
    /// </summary>
    public enum FuncKind : byte
    {
        FN_DISABLE = (byte)DefaultKey.FuncTypes.NoValue,
        FN_LEFT_BUTTON = (byte)MouseKey.FuncTypes.LeftClick,
        FN_RIGHT_BUTTON = (byte)MouseKey.FuncTypes.RightClick,
        FN_MIDDLE_BUTTON = (byte)MouseKey.FuncTypes.ScrollClick,
        FN_NEXTPAGE = (byte)MouseKey.FuncTypes.Foward,
        FN_DOUBLE_CLICK = (byte)MouseKey.FuncTypes.DoubleClick,
        FN_BUTTON_UP = (byte)MouseKey.FuncTypes.ScrollUp,
        FN_BUTTON_DOWN = (byte)MouseKey.FuncTypes.ScrollDown,
        FN_DPI = (byte)DpiKey.FuncTypes.CycleDpiUp,
    }
}
