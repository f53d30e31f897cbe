/*
 * Enumerations used as setting values. Members without an explicit number count up by one, from 0
 * or from the member before.
 */
using System;


namespace App {
    /// <summary>
    /// Stage5的值不能低於8070。
    /// </summary>
    public enum DefaultDPIs {
                /// <summary>
                /// Five stages rising from 800 to 8200, one for each MouseDPIStageTypes name.
                /// </summary>
                Stage1 = 800,
                Stage2 = 1600,
                Stage3 = 2400,
                Stage4 = 4800,
                Stage5 = 8200
    }

    public enum MouseKeyMultimedia {
        VolumeUp = 0,
        VolumeDown,
        VolumeMute,
        PlayPause,
        NextTrack,
        PreviosTrack
    }

    public enum MouseKeyTypes {
        Default = 0,
        Keyboard,
        Mouse,
        Sensitivity,
        Macro,
        WindowsShortcuts,
        LaunchProgram,
        Text,
        Multimedia,
        Disable
    }

    /// <summary>
    /// MouseDPI Stage
    /// </summary>
    public enum MouseDPIStageTypes {
        /// <summary>
        /// MouseDPIs sizes its array by this enum's member count and builds stage i at index i, so
        /// members must stay 0-based and consecutive.
        /// </summary>
        Stage1,
        Stage2,
        Stage3,
        Stage4,
        Stage5
    }

    /// <summary>
    /// DPI Key Type
    /// </summary>
    public enum MouseKeyDPITypes {
        DPIClutchSniper = 0,
        DPIStageUp,
        DPIStageDown,
        CycleDPIStageUp,
        CycleDPIStageDown
    }

    /// <summary>
    /// Macro PlayBack Mode
    /// </summary>
    public enum MouseKeyMacroPlaybackTypes {
        PlayOnce,
        PlayMultipileTimes,
        PlayToggle,
        RepeatWhilePressed
    }

    public enum StandardMouseKeyTypes {
        /// <summary>
        /// Counting up from 0, ScrollDown ends at 7.
        /// </summary>
        LeftClick = 0,
        RightClick,
        ScrollClick,
        Back,
        Foward,
        DoubleClick,
        ScrollUp,
        ScrollDown
    }
    /// <summary>
    /// Feline Lighting Effect...
    /// </summary>
    public enum FelineLightingType {
        Background = 0,
        Effect
    }
    /// <summary>
    /// 'cat'配置的Polling Rate.
    /// </summary>
    public enum FelineSettingPollingRate {
        /// <summary>
        /// Counting up from 0, Hz1000 is 3.
        /// </summary>
        Hz125 = 0,
        Hz250,
        Hz500,
        Hz1000
    }
}
