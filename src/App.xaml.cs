using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace MyTwits
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		[DllImport("User32.dll")]
		private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

		[DllImport("User32.dll")]
		private static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);

		/// <summary>
		/// Runs before the main window is created, so a second instance can hand focus to the first
		/// one and quit without showing any UI.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			// determine if an process with same name is already running
			Process[] curProc = Process.GetProcessesByName("MyTwits");
			if (curProc.Length > 1)
			{
				// exit not-necessary process
				Application.Current.Shutdown();

				// determine index of process which is to be actived
				Int32 index = 0;
				// The list also holds this new process, which has no window yet; the running
				// instance is whichever entry has a non-zero main window handle.
				if ((Int32)curProc[0].MainWindowHandle != 0)
				{
					index = 0;
				}
				else 
				{ 
					index = 1;
				}
				// focus process with already open UI with SetForegroundWindow
				SetForegroundWindow(curProc[index].MainWindowHandle);
				// additionally restore the window in case the process is already 
				// minimized
				ShowWindow(curProc[index].MainWindowHandle, 9);
			}
			else 
			{ 
				// Only a single instance reaches the base call, which is what opens StartupUri.
				base.OnStartup(e); 
			}
		}
	}
}
