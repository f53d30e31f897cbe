using System;
using System.Windows.Forms;
using System.Threading;
using GARREVEX;
using GARREVEX.Tools;

namespace App
{
	static class Program
	{
		#region Singleton
		private static Mutex MyMutex;	
		#endregion

		#region Program Entry Point
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
            //CHECK ALREADY RUNNING OR NOT
            #region Singleton
            if (IsAnotherInstanceRunning())
            {
                // A second instance only signals the running window by its title and exits; if no
                // such window is found it still exits.
                CommunicationWnd dlgCom = new CommunicationWnd();
                if (dlgCom.FindWnd(CommDefine.PRODUCT_HID_NAME, null))
                    dlgCom.PostMessage(App.Hid.HidProcess.WM_OPENUI, 0, 0);
                return;
            }
            #endregion

            //COMMON PROCESS	
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new App.Hid.HidProcess());
		}
		#endregion

        #region Function 
        /// <summary>
        /// Checks is there another myMutex running to avoid a second program being executed.
        /// </summary>
        /// <returns>True if there is another program running</returns>
        static bool IsAnotherInstanceRunning()
        {
            bool createdNew;

            // The mutex is created already owned, so the first instance holds it for its whole
            // run; the static field keeps it from being collected while the app runs.
            MyMutex = new Mutex(true, "Example Mouse", out createdNew);
            if (createdNew)
                return false;
            return true;			
		}
        #endregion
    }
}
