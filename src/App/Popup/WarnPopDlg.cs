namespace App.Popup
{
	// The Save/Cancel dialog of ProfEnable under the skin key it is given, e.g. "DELETE_WARN_DLG".
	// Save gives DialogResult.OK; Close and Cancel give Cancel.
	public class WarnPopDlg : ProfEnable
	{
		public WarnPopDlg(string skinKey) : base(skinKey)
		{
		}
	}
}
