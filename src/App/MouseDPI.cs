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

		/// <summary>
		/// Default X and Y DPI for each stage; any other stage value leaves both at 0.
		/// </summary>
		public MouseDPI(MouseDPIStageTypes aStage)
		{
			stage = aStage;
			switch (stage)
			{
				case MouseDPIStageTypes.Stage1:
					DPI_X = 800;
					DPI_Y = 800;
					break;
				case MouseDPIStageTypes.Stage2:
					DPI_X = 1600;
					DPI_Y = 1600;
					break;
				case MouseDPIStageTypes.Stage3:
					DPI_X = 2400;
					DPI_Y = 2400;
					break;
				case MouseDPIStageTypes.Stage4:
					DPI_X = 4800;
					DPI_Y = 4800;
					break;
				case MouseDPIStageTypes.Stage5:
					DPI_X = 8200;
					DPI_Y = 8200;
					break;
			}
		}
	}
}
