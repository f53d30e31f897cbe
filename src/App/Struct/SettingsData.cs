/*
 * Holds the settings page values: polling rate, pointer, scroll and lift-off options, and DPI
 * stage data. The constructor creates MouseDPIs, so it isn't null on a new instance.
 */
namespace App.Struct
{
    //*******************************************
    // Setting Page Data
    //*******************************************
    public class SettingsData
    {
        public POLLING_RATE pollingRate;
        public bool enablePointerPrecision;
        public bool enablePerpage;
        public bool enablelifton;
        public byte doubleClick;
        public byte scrollSpeed;
        public byte liftOff;
        public byte pointerPrecision;
        public bool enableXY;
        public MouseDPIStageTypes AllowDPIStage { get; set; }
        public MouseDPIStageTypes CurrentDPIStage { get; set; }
        public MouseDPIs MouseDPIs { get; set; }
        /// <summary>
        /// One flag per DPI stage, sized by CommDefine.DPI_STAGE; all start false.
        /// </summary>
        public bool[] StageCheck = new bool[CommDefine.DPI_STAGE];

        /// <summary>
        /// Members take implicit values 0 to 3 in the order listed, so RATE_1000HZ is 0 and is the
        /// default of pollingRate; reordering the members changes each one's number.
        /// </summary>
        public enum POLLING_RATE
        {
            RATE_1000HZ,
            RATE_500HZ,
            RATE_250HZ,
            RATE_125HZ
        }

        public SettingsData()
        {
            MouseDPIs = new MouseDPIs();
        }
    }
}
