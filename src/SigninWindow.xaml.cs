/*
 * Runs a two-step OAuth PIN sign-in with the TweetSharp fluent API, doing network calls on a
 * BackgroundWorker so the window stays responsive. A button click records the step in CurrentTask
 * and starts the worker. bw_DoWork dispatches on that string, and bw_RunWorkerCompleted reads it
 * again on the UI thread to choose which controls to reveal or re-enable. The request token from
 * the first step is kept in _requestToken for the PIN step. A successful PIN check stores the
 * access token in application settings and closes the window with DialogResult true. A token
 * already saved lets the user skip the flow.
 */
#region initializing
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TweetSharp;
using TweetSharp.Extensions;
using TweetSharp.Fluent;
using TweetSharp.Model;

namespace MyTwits
{
    /// <summary>
    /// Interaction logic for SigninWindow.xaml
    /// </summary>
    public partial class SigninWindow : Window
    {
        #region member variables
        /// <summary>
        /// Built once in InitializeApp from the consumer key and secret in settings, and every
        /// request in Authorize and CheckToken is created from it.
        /// </summary>
        private TwitterClientInfo client;
        /// <summary>
        /// Set by Authorize and read by CheckToken, so the PIN step only works after the authorize
        /// step has run on this window.
        /// </summary>
        private OAuthToken _requestToken;
        private readonly String _consumerKey;
        private readonly String _consumerSecret;
        /// <summary>
        /// One worker serves both steps, and RunWorkerAsync throws while it is busy. The button
        /// that started a step is therefore disabled until that step finishes.
        /// </summary>
        private BackgroundWorker bw;
        /// <summary>
        /// Names the running step, either "authorize" or "checkpin", and empty means idle. Both the
        /// UI thread and the worker thread read it, and bw_RunWorkerCompleted clears it once a
        /// step's outcome is handled.
        /// </summary>
        private String CurrentTask = String.Empty;
        #endregion

        #region constructor
        public SigninWindow()
        {
            InitializeComponent();
            InitializeApp();
        }
        private void InitializeApp()
        {
            // Cancellation support must be on, or the CancelAsync call in btnCancel_Click would
            // throw.
            bw = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bw.DoWork += bw_DoWork;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            bw.ProgressChanged += bw_ProgressChanged;

            client = new TwitterClientInfo
            {
                ClientName = "MyTwits",
                ClientUrl = "http://author.example",
                ClientVersion = "1.0",
                ConsumerKey = Properties.Settings.Default.ConsumerKey,
                ConsumerSecret = Properties.Settings.Default.ConsumerSecret
            };

            _requestToken = null;
            CurrentTask = String.Empty;

            // With a stored token, the authorize button is swapped for "Sign in as <name>" and
            // "sign in as other" choices; otherwise the initial visibility from the XAML is kept.
            if (this.CheckHasAuthorization())
            {
                btnAuthorize.Visibility = Visibility.Collapsed;
                btnSigninAs.Content = "Sign in as " + Properties.Settings.Default.AccessTokenName;
                btnSigninAs.Visibility = Visibility.Visible;
                btnSigninAsOther.Visibility = Visibility.Visible;
            }
        }
        #region events
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Runs on the worker thread. An empty or unknown task leaves e.Result null, and the
            // completion handler then does nothing.
            if (!String.IsNullOrWhiteSpace(CurrentTask))
            {
                //Authorize
                if (CurrentTask.ToLower() == "authorize")
                {
                    // Exceptions thrown by Authorize or CheckToken are caught by BackgroundWorker
                    // and arrive as e.Error in bw_RunWorkerCompleted.
                    e.Result = Authorize(worker, e);
                }
                //CheckToken
                else if (CurrentTask.ToLower() == "checkpin")
                {
                    e.Result = CheckToken(worker, e);
                }
            }
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error and Cancelled are checked before e.Result is read, because reading Result
            // throws when either is set.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message + "\nPlease try again later.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                HideProgress();

                // Only the controls of the failed step are re-enabled, so the user can retry that
                // same step.
                if (CurrentTask.ToLower() == "authorize")
                {
                    this.btnAuthorize.IsEnabled = true;
                }
                if (CurrentTask.ToLower() == "checkpin")
                {
                    this.txtPin.IsEnabled = true;
                    this.btnSubmit.IsEnabled = true;
                }

                CurrentTask = String.Empty;
            }
            else if (e.Cancelled)
            {
                MessageBox.Show("Operation was canceled.", "Operation canceled", MessageBoxButton.OK, MessageBoxImage.Error);
                HideProgress();

                CurrentTask = String.Empty;
            }
            else
            {
                if (e.Result != null)
                {
                    // Authorize succeeded, so the PIN entry and the submit button are revealed for
                    // the second step.
                    if (e.Result is TwitterResult && CurrentTask.ToLower() == "authorize")
                    {
                        CurrentTask = String.Empty;
                        this.spTokenPin.Visibility = Visibility.Visible;
                        this.btnSubmit.Visibility = Visibility.Visible;
                        HideProgress();
                    }
                    else if (e.Result is OAuthToken && CurrentTask.ToLower() == "checkpin" && !bw.CancellationPending)
                    {
                        CurrentTask = String.Empty;

                        OAuthToken accessToken = e.Result as OAuthToken;
                        if (accessToken != null)
                        {
                            // Screen name, token and secret are saved together, because
                            // CheckHasAuthorization needs all three non-blank on the next start.
                            Properties.Settings.Default.AccessTokenName = accessToken.ScreenName;
                            Properties.Settings.Default.AccessToken = accessToken.Token;
                            Properties.Settings.Default.AccessTokenSecret = accessToken.TokenSecret;
                            Properties.Settings.Default.Save();
                        }

                        HideProgress();
                        // The caller of ShowDialog receives true and can use the token just saved.
                        DialogResult = true;
                        this.Close();
                    }
                }
            }
        }

        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        #endregion
        #endregion

        #region methods
        /// <summary>
        /// True only when the saved token, secret and screen name are all non-blank. For example, a
        /// saved token with an empty name counts as not authorized.
        /// </summary>
        private Boolean CheckHasAuthorization()
        {
            Boolean hasAuthorization = false;

            if (!String.IsNullOrWhiteSpace(Properties.Settings.Default.AccessToken)
                && !String.IsNullOrWhiteSpace(Properties.Settings.Default.AccessTokenSecret)
                && !String.IsNullOrWhiteSpace(Properties.Settings.Default.AccessTokenName))
            {
                hasAuthorization = true;
            }

            return hasAuthorization;
        }
        /// <summary>
        /// Runs on the worker thread. Fetches a request token, then issues the desktop authorize
        /// request for it, and bw_RunWorkerCompleted uses the returned result only as a success
        /// marker.
        /// </summary>
        private TwitterResult Authorize(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                // Setting e.Cancel sends completion to the Cancelled branch, where the null return
                // is never read.
                e.Cancel = true;
                return null;
            }

            // Each request gets its own fluent builder with a 30-second timeout.
            var requestTokenOptions = FluentTwitter
                                        .CreateRequest(this.client)
                                        .Configuration.TimeoutAfter(TimeSpan.FromSeconds(30));

            var requestTokenService = requestTokenOptions.Authentication.GetRequestToken();
            var requestTokenResult = requestTokenService.Request();
            _requestToken = requestTokenResult.AsToken();
            // Any network, service or fail-whale error becomes an exception, which reaches the
            // user through e.Error.
            if (requestTokenResult.IsNetworkError || requestTokenResult.IsTwitterError || requestTokenResult.IsFailWhale)
            {
                throw new Exception(requestTokenResult.Exception.Message);
            }
            
            var authorizeDesktopOptions = FluentTwitter
                                            .CreateRequest(this.client)
                                            .Configuration.TimeoutAfter(TimeSpan.FromSeconds(30));

            var authorizeDesktopService = authorizeDesktopOptions.Authentication.AuthorizeDesktop(_requestToken.Token);
            // using default desktop authorization...
            authorizeDesktopService.Request();

            return requestTokenResult;
        }
        /// <summary>
        /// Exchanges the request token from Authorize and the user's PIN for an access token.
        /// _requestToken must already be set, and the UI ensures this by showing the PIN box only
        /// after Authorize succeeds.
        /// </summary>
        private OAuthToken CheckToken(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // e.Argument is the trimmed PIN that btnSubmit_Click passes to RunWorkerAsync.
            String pinCode = e.Argument.ToString();
            var accessTokenOptions = FluentTwitter
                                        .CreateRequest(this.client)
                                        .Configuration.TimeoutAfter(TimeSpan.FromSeconds(30));
            var accessTokenService = accessTokenOptions.Authentication.GetAccessToken(_requestToken.Token, pinCode);
            var accessTokenResult = accessTokenService.Request();

            if (accessTokenResult.IsNetworkError || accessTokenResult.IsTwitterError || accessTokenResult.IsFailWhale)
            {
                throw new Exception(accessTokenResult.Exception.Message);
            }

            // The OAuthToken returned here carries the screen name that is saved to settings on
            // completion.
            return accessTokenResult.AsToken();
        }
        #endregion

        #region events
        private void btnAuthorize_Click(object sender, RoutedEventArgs e)
        {
            ShowProgress("Authorizing...");
            // Stays disabled after a successful run, since success moves on to the PIN step; only
            // an error re-enables it.
            this.btnAuthorize.IsEnabled = false;

            CurrentTask = "authorize";
            bw.RunWorkerAsync();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // A blank PIN starts no work, and the progress panel is reused to show the prompt.
            if (String.IsNullOrWhiteSpace(txtPin.Text))
            {
                ShowProgress("Please enter the PIN provided by twitter.com");
            }
            else
            {
                ShowProgress("Verifying...");
                this.txtPin.IsEnabled = false;
                this.btnSubmit.IsEnabled = false;

                CurrentTask = "checkpin";
                // Trimmed so that spaces around a pasted PIN do not reach the request.
                bw.RunWorkerAsync(txtPin.Text.Trim());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending. The work methods check it before their
            // requests start, so a request already running is not stopped. The window closes
            // anyway, and a PIN check that still succeeds afterwards saves no token.
            bw.CancelAsync();
            DialogResult = false;
            this.Close();
        }

        private void btnSigninAs_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the token already saved in settings, and no request is made here.
            DialogResult = true;
            Close();
        }

        private void btnSigninAsOther_Click(object sender, RoutedEventArgs e)
        {
            // Reset restores the settings to their default values, which clears the saved token so
            // the new authorization replaces it. client keeps the consumer values it read at
            // start-up.
            Properties.Settings.Default.Reset();
            this.btnSigninAs.Visibility = Visibility.Collapsed;
            this.btnSigninAsOther.Visibility = Visibility.Collapsed;
            // Reuses the authorize handler to start the normal two-step flow.
            btnAuthorize_Click(sender, e);
        }
        #endregion

        /// <summary>
        /// One panel shows both progress text and validation prompts; HideProgress clears the text
        /// as well as hiding the panel.
        /// </summary>
        private void ShowProgress(String message)
        {
            this.tbMsg.Text = message;
            this.spProgressInfo.Visibility = Visibility.Visible;
        }
        private void HideProgress()
        {
            this.tbMsg.Text = String.Empty;
            this.spProgressInfo.Visibility = Visibility.Collapsed;
        }
    }
    #endregion
}
