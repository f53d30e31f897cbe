/*
 * Describes what one mouse button, identified by ID, does: a kind of function plus detail fields
 * for each kind. These cover a mouse action, a DPI action, keys, a macro, a program or website,
 * multimedia, and a profile switch. Assigning Default to Function resolves it to that button's
 * built-in assignment.
 */
namespace App
{
	public class MouseKeyold
	{
		public MouseKeyold(int newID)
		{
			id = newID;
			Function = MouseKeyTypes.Default;
			// Four key slots are allocated up front.
			KeyboardKeys = new char[4];
		}

		private MouseKeyTypes function;
		public MouseKeyTypes Function
		{
			get
			{
				return function;
			}
			set
			{
				function = value;
				// For IDs 1 to 10 the switch re-enters this setter with Mouse or Sensitivity, so
				// Default never remains. Example: ID 7 ends as Sensitivity with DPIStageUp. Any
				// other ID keeps Default.
				if (function == MouseKeyTypes.Default)
				{
					switch (ID)
					{
						case 1:
							Function = MouseKeyTypes.Mouse;
							StandardMouseKey = StandardMouseKeyTypes.LeftClick;
							break;
						case 2:
							Function = MouseKeyTypes.Mouse;
							StandardMouseKey = StandardMouseKeyTypes.RightClick;
							break;
						case 3:
							Function = MouseKeyTypes.Mouse;
							StandardMouseKey = StandardMouseKeyTypes.ScrollClick;
							break;
						case 4:
							Function = MouseKeyTypes.Mouse;
							StandardMouseKey = StandardMouseKeyTypes.Back;
							break;
						case 5:
							Function = MouseKeyTypes.Mouse;
							StandardMouseKey = StandardMouseKeyTypes.Foward;
							break;
						case 6:
							Function = MouseKeyTypes.Sensitivity;
							Sensitivity = MouseKeyDPITypes.DPIClutchSniper;
							break;
						case 7:
							Function = MouseKeyTypes.Sensitivity;
							Sensitivity = MouseKeyDPITypes.DPIStageUp;
							break;
						case 8:
							Function = MouseKeyTypes.Sensitivity;
							Sensitivity = MouseKeyDPITypes.DPIStageDown;
							break;
						case 9:
							Function = MouseKeyTypes.Mouse;
							StandardMouseKey = StandardMouseKeyTypes.ScrollUp;
							break;
						case 10:
							Function = MouseKeyTypes.Mouse;
							StandardMouseKey = StandardMouseKeyTypes.ScrollDown;
							break;
					}
				}
			}
		}

		private int id;
		public int ID
		{
			get
			{
				return id;
			}
		}

		public char[] KeyboardKeys { get; set; }
		public StandardMouseKeyTypes StandardMouseKey { get; set; }
		public MouseKeyDPITypes Sensitivity { get; set; }

        public string MacroName { get; set; }

        public MouseKeyMacroPlaybackTypes MacroPlayback { get; set; }
        public string LaunchProgramPath { get; set; }
		public bool IsLaunchProgram { get; set; }
		/// <summary>
		/// Has no storage of its own; it is the inverse of IsLaunchProgram, so only one of the two
		/// can be true.
		/// </summary>
		public bool IsOpenWebsite
		{
			get
			{
				return !IsLaunchProgram;
			}
			set
			{
				IsLaunchProgram = !value;
			}
		}

        public MouseKeyMultimedia Multimedia { get; set; }
        public string SwitchProfileName { get; set; }

    }
}
