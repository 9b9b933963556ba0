/*
 * Dialog code-behind that shows the running version once the window loads and opens the online
 * help address from settings on a click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Deployment.Application;
using MyTwits.Properties;

namespace MyTwits
{
	/// <summary>
	/// Interaction logic for About.xaml
	/// </summary>
	public partial class About : Window
	{
		public About()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			if (!ApplicationDeployment.IsNetworkDeployed)
			{
				tbVersion.Text = string.Format("Version : {0}.{1} BETA",version.Major, version.Minor);
				return;
			}

			tbVersion.Text = "Version : " + ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString() + " BETA";

		}

		private void btnAboutOk_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void tbMoreOnWeb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Process.Start(Settings.Default.OnlineHelpUrl);
			}
			catch
			{
				throw;
			}
		}
	}
}
