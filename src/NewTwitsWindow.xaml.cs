using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TweetSharp.Model;
using MyTwits.Properties;

namespace MyTwits
{
	/// <summary>
	/// Interaction logic for NewTwitsWindow.xaml
	/// </summary>
	public partial class NewTwitsWindow : Window
	{
		private DispatcherTimer timer;
		private TwitCollection newtwits;
		Settings AppSettings = Settings.Default;

		public NewTwitsWindow()
		{
			InitializeComponent();
			InitializeWindow(null);
		}

		public NewTwitsWindow(TwitCollection twits)
		{
			InitializeComponent();
			InitializeWindow(twits);
		}

		/// <summary>
		/// Places the pop-up in the bottom-right corner of the work area, one pixel in from the
		/// edges, so it stays clear of the taskbar.
		/// </summary>
		private void InitializeWindow(TwitCollection twits)
		{
			Left = SystemParameters.WorkArea.Right - this.Width - 1;
			Top = SystemParameters.WorkArea.Bottom - this.Height - 1;
			if (twits != null)
			{
				// With no collection the window assumes a single new twit.
				tbCount.Text = "You have " + twits.Count.ToString() + " new twit(s).";
			}
			else
			{
				tbCount.Text = "You have 1 new twit.";
			}
			// This constructor starts the timer, which fires once after ten seconds and begins the
			// fade-out.
			timer = new DispatcherTimer(new TimeSpan(0, 0, 10), DispatcherPriority.Normal, new EventHandler(CloseWindow), this.Dispatcher);
		}

		/// <summary>
		/// The timer is stopped first so the ten-second tick cannot start a second fade after a
		/// click on the cross already has. Once the fade has started the timer is null, and a
		/// further click leaves that fade to run.
		/// </summary>
		private void CloseWindow(object sender, EventArgs e)
		{
			if (timer == null)
			{
				return;
			}
			timer.Stop();
			timer = null;
			Storyboard storyboard = this.FindResource("FadeOut") as Storyboard;
			if (storyboard != null)
			{
				// The window closes only when the one-second fade ends, not when the fade starts.
				storyboard.Completed += new EventHandler(sbFadeOut_Completed);
				this.BeginStoryboard(storyboard);
			}
		}

		private void sbFadeOut_Completed(object sender, EventArgs e)
		{
			Close();
		}

		private void imgCross_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			CloseWindow(sender, null);
		}
	}
}
