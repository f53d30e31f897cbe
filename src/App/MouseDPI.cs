/*
 * Holds the X and Y DPI for one stage, starting both axes at the DefaultDPIs value with the same
 * stage name. Stage is fixed after construction, while DPI_X and DPI_Y can be changed.
 */
namespace App
{
	public class MouseDPI
	{
		private MouseDPIStageTypes stage;
		public MouseDPIStageTypes Stage
		{
			get
			{
				return stage;
			}
		}

		public int DPI_X { get; set; }
		public int DPI_Y { get; set; }

		public MouseDPI(MouseDPIStageTypes aStage)
		{
			stage = aStage;
			// A stage outside Stage1 to Stage5 leaves both DPI values at 0.
			switch (stage)
			{
				case MouseDPIStageTypes.Stage1:
					DPI_X = (int)DefaultDPIs.Stage1;
					DPI_Y = (int)DefaultDPIs.Stage1;
					break;
				case MouseDPIStageTypes.Stage2:
					DPI_X = (int)DefaultDPIs.Stage2;
					DPI_Y = (int)DefaultDPIs.Stage2;
					break;
				case MouseDPIStageTypes.Stage3:
					DPI_X = (int)DefaultDPIs.Stage3;
					DPI_Y = (int)DefaultDPIs.Stage3;
					break;
				case MouseDPIStageTypes.Stage4:
					DPI_X = (int)DefaultDPIs.Stage4;
					DPI_Y = (int)DefaultDPIs.Stage4;
					break;
				case MouseDPIStageTypes.Stage5:
					DPI_X = (int)DefaultDPIs.Stage5;
					DPI_Y = (int)DefaultDPIs.Stage5;
					break;
			}
		}
	}
}
