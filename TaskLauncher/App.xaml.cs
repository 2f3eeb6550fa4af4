using System;
using System.Diagnostics;
using System.Windows;

namespace TaskLauncher
{
	/// <summary>
	/// Starts TaskLauncher: standalone with no arguments, or for a host as
	/// "TaskLauncher.exe &lt;owner window handle&gt; &lt;visible 1 or 0&gt;"; with 0 the window stays hidden.
	/// </summary>
	public partial class App : Application
	{
		/// <summary>Process start, MainWindow's constructor end and the ready message to the host.</summary>
		public DateTime startedTime = Process.GetCurrentProcess().StartTime, ctorExitTime, readySentTime;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			var mw = new MainWindow();
			MainWindow = mw;
			mw.LoadSettings();
			if (e.Args.Length >= 2 && e.Args[1] == "0")
				mw.Loaded += (s, a) => mw.HideApp();
			mw.Show();
		}
	}
}
