namespace App.Popup
{
	// The ProfOne notice under the skin key LEFT_CLICK_WARDLG.
	public class WarningLeftClick : ProfOne
	{
		public WarningLeftClick() : base("LEFT_CLICK_WARDLG")
		{
		}
	}
}
