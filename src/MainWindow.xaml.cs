/*
 * Drives the main window of a WPF Twitter client: sign-in, home, reply, message and profile
 * timelines, posting, favorites, retwits, following, blocking and settings. Each network call runs
 * on the single BackgroundWorker: a launcher checks bw.IsBusy, sets currentTask and calls
 * RunWorkerAsync, bw_DoWork maps that string to a worker method, and bw_RunWorkerCompleted matches
 * result type and string to update the UI. While a task runs, launchers drop new requests instead
 * of queueing them. Completion handlers chain sign-in: user info, home timeline, refresh timer,
 * friends panel. Last seen ids saved in settings let refreshes ask only for newer items.
 */
namespace MyTwits
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Deployment.Application;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Shell;
    using System.Windows.Threading;
    using System.Windows.Resources;
    using System.Media;

    using TweetSharp;
    using TweetSharp.Fluent;
    using TweetSharp.Model;
    using TweetSharp.Extensions;

    public partial class MainWindow : Window
    {
        // backgorund worker to connect to twitter async
        private BackgroundWorker bw;

        /// <summary>
        /// Shared client identity, registered globally through SetClientInfo and passed to every
        /// FluentTwitter.CreateRequest call; its consumer key and secret come from settings read
        /// once at startup.
        /// </summary>
        private TwitterClientInfo client;
        /// <summary>
        /// Name of the operation the worker should run. A launcher writes it on the UI thread just
        /// before RunWorkerAsync, bw_DoWork reads it on the worker thread, and
        /// bw_RunWorkerCompleted reads it again to pick a branch, so it must not change while
        /// bw.IsBusy. Completion branches reset it to empty.
        /// </summary>
        private string currentTask;
        /// <summary>
        /// Last result that passed VerifyResult. It is written on the worker thread and read by
        /// ShowApiRateLimitData on the UI thread, so the rate-limit message reflects the most
        /// recent successful call, not necessarily the task that just finished.
        /// </summary>
        private TwitterResult resultFromTwitter;
        /// <summary>
        /// Created and started only by the first completed home timeline load; it is null before
        /// that and again after Window_Closing stops it.
        /// </summary>
        private DispatcherTimer refreshTimer;
        /// <summary>
        /// Fixed at construction from the RefreshInterval setting, in minutes, and used when the
        /// timer is first created.
        /// </summary>
        private TimeSpan refreshInterval;

        // enum of views
        private enum View { Recent, Replies, Profile, Messages, Settings };

        // enum for message types
        private enum MessageType { Success, Info, Error, Warning };

        // delegates used to post the status update through the dispatcher
        private delegate void DelegateString(string arg);
        /// <summary>
        /// Carries the posted Twit from AddTwit back to UpdateAddTwitUI through the dispatcher.
        /// </summary>
        private delegate void DelegateTwit(Twit arg);

        // flags
        private bool isTimerStarted;
        /// <summary>
        /// Lazy-load flags for the side panels. Each is set true when its load is started, not when
        /// it completes, and the Expanded handlers load only while it is false; follow and unfollow
        /// reset isFriendsLoaded so the next expansion fetches the list again.
        /// </summary>
        private bool isFriendsLoaded;
        private bool isFollowersLoaded;
        /// <summary>
        /// The profile-panel flags are cleared by InitializeProfile every time a profile is shown,
        /// so its panels reload for the new user.
        /// </summary>
        private bool isProfileFriendsLoaded;
        private bool isProfileFollowersLoaded;
        /// <summary>
        /// Set by SetUserInfo once credentials verify; it gates posting, saving settings, refresh,
        /// the lazy tab loads and whether closing the window signs out.
        /// </summary>
        private bool isSignedIn;
        /// <summary>
        /// Together with twitToReply, tells PostStatus to send the next update as a reply.
        /// CreateReply and CreateReplyAll set it; it is cleared once a post completes.
        /// </summary>
        private bool isReplyMessage;
        /// <summary>
        /// Set when the first replies or messages load is started, so TabsTwits_SelectionChanged
        /// fetches each tab only on its first visit; later updates come through Refresh.
        /// </summary>
        private bool isRepliesRetrieved;
        private bool isMessagesRetrieved;
        /// <summary>
        /// Id of the user whose profile the Profile tab shows, 0 until SetProfile runs. It is
        /// compared with AppSettings.TwitterUserID to decide whether own posts should also go into
        /// userTwits.
        /// </summary>
        private int currentUserID;

        // list of friend/follower ids
        private List<int> listFollowers;
        /// <summary>
        /// listFriends stays null until the first friends load returns, listFollowers until the first
        /// followers load returns at least one user. SetProfile skips the following checks while
        /// listFriends is null.
        /// </summary>
        private List<int> listFriends;

        /// <summary>
        /// Bound by SetDataContextForItems. Completion handlers change these collections in place,
        /// so the bindings see additions and removals without the DataContext being set again.
        /// </summary>
        private TwitCollection twits;
        private TwitCollection replies;
        private TwitCollection userTwits;
        private DirectMessageCollection messages;

        // twit being replied
        private Twit twitToReply;

        // user settings class
        private MyTwits.Properties.Settings AppSettings;

        /// <summary>
        /// get current selected twit on timeline
        /// </summary>
        private Twit SelectedTwit
        {
            get
            {
                // Reads the selection of the list that belongs to CurrentView, with Settings
                // falling through to the Recent list. The result is null when nothing is selected,
                // and every caller has to allow that.
                Twit twit = null;
                if (this.CurrentView == View.Replies)
                {
                    if (this.lbReplyTimeLine.SelectedItem != null)
                    {
                        twit = (Twit)this.lbReplyTimeLine.SelectedItem;
                    }
                }
                else if (this.CurrentView == View.Profile)
                {
                    if (this.lbUserTimeLine.SelectedItem != null)
                    {
                        twit = (Twit)this.lbUserTimeLine.SelectedItem;
                    }
                }
                else if (this.CurrentView == View.Messages)
                {
                    if (this.lbMessageTimeLine.SelectedItem != null)
                    {
                        // A selected message is converted to a Twit so the reply, mention and
                        // favorite handlers can treat it like a status item.
                        twit = ((DirectMessage)this.lbMessageTimeLine.SelectedItem).ToTwit();
                    }
                }
                else
                {
                    if (this.lbRecentTimeLine.SelectedItem != null)
                    {
                        twit = (Twit)this.lbRecentTimeLine.SelectedItem;
                    }
                }

                return twit;
            }
        }

        /// <summary>
        /// view
        /// </summary>
        private View CurrentView
        {
            get
            {
                // Maps the two tab controls to a View: outer tab 0 holds the inner twit tabs, 1 is
                // Profile and 2 is Settings. Example: TabsMain 0 with TabsTwits 2 gives Messages,
                // while any unknown index yields Recent.
                if (this.TabsMain.SelectedIndex == 0)
                {
                    switch (this.TabsTwits.SelectedIndex)
                    {
                        case 0:
                            return View.Recent;
                        case 1:
                            return View.Replies;
                        case 2:
                            return View.Messages;
                        default:
                            return View.Recent;
                    }
                }
                else if (this.TabsMain.SelectedIndex == 1)
                {
                    return View.Profile;
                }
                else if (this.TabsMain.SelectedIndex == 2)
                {
                    return View.Settings;
                }

                return View.Recent;
            }

            set
            {
                // Nothing changes when the requested view is already showing; otherwise the outer
                // tab is selected first and then, for the three twit views, the inner one.
                if (value != this.CurrentView)
                {
                    switch (value)
                    {
                        case View.Recent:
                            this.TabsMain.SelectedIndex = 0;
                            this.TabsTwits.SelectedIndex = 0;

                            break;
                        case View.Replies:
                            this.TabsMain.SelectedIndex = 0;
                            this.TabsTwits.SelectedIndex = 1;

                            break;
                        case View.Messages:
                            this.TabsMain.SelectedIndex = 0;
                            this.TabsTwits.SelectedIndex = 2;

                            break;
                        case View.Profile:
                            this.TabsMain.SelectedIndex = 1;

                            break;
                        case View.Settings:
                            this.TabsMain.SelectedIndex = 2;

                            break;
                    }
                }
            }
        }

        // can skip setting things up
        // as xaml has done most of it.
        public MainWindow()
        {
            // Order matters: InitializeComponent creates the named controls that InitializeApp and
            // SetDataContextForItems touch, and InitializeApp loads AppSettings, which
            // SetRefreshInterval reads.
            InitializeComponent();

            InitializeApp();
            GetUnhandledExceptions();
            SetDataContextForItems();
            SetRefreshInterval();
        }

        /// <summary>
        /// Setup bw, set client info, load last used settings/preferences
        /// </summary>
        private void InitializeApp()
        {
            // Settings.Default is the shared settings instance; the property setters below change
            // it in memory only, and nothing is persisted until Save is called.
            AppSettings = MyTwits.Properties.Settings.Default;

            // One worker serves every network task; its three handlers are attached once here.
            bw = new BackgroundWorker();

            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);

            client = new TwitterClientInfo
            {
                ClientName = "MyTwits",
                ClientUrl = "http://twitclient.example",
                ClientVersion = "1.0.0.0",
                ConsumerKey = AppSettings.ConsumerKey,
                ConsumerSecret = AppSettings.ConsumerSecret
            };

            // Registers the client info statically for all TweetSharp fluent requests in the
            // process, not just those made by this window.
            TweetSharp.Fluent.FluentBase<TweetSharp.Model.TwitterResult>.SetClientInfo(client);

            // Start-up state: no task, no result, no timer yet, nothing loaded and not signed in;
            // both id lists stay null until a load fills them.
            currentTask = String.Empty;
            resultFromTwitter = null;

            refreshTimer = null;

            isTimerStarted = false;

            isFriendsLoaded = false;
            isFollowersLoaded = false;

            isProfileFriendsLoaded = false;
            isProfileFollowersLoaded = false;

            currentUserID = 0;

            isSignedIn = false;
            isReplyMessage = false;

            isRepliesRetrieved = false;
            isMessagesRetrieved = false;

            listFollowers = null;
            listFriends = null;

            twits = new TwitCollection();
            replies = new TwitCollection();
            userTwits = new TwitCollection();
            messages = new DirectMessageCollection();

            twitToReply = null;

            // Applies the saved always-on-top preference before the window is shown.
            this.Topmost = IsAlwaysOnTop;

            // compose title string using local deployment
            System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                this.Title = AppSettings.ApplicationName + " " + ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString() + " BETA";
            }
            else
            {
                this.Title = String.Format("MyTwits {0}.{1} BETA", version.Major, version.Minor);
            }
        }

        /// <summary>
        /// Get any unhandled exceptions in the main dispatcher
        /// </summary>
        private void GetUnhandledExceptions()
        {
            // Covers exceptions raised on the UI dispatcher, including those from AddTwit's
            // posting; exceptions thrown on the worker thread arrive instead as e.Error in
            // bw_RunWorkerCompleted.
            gridMain.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
        }

        /// <summary>
        /// Just show a global message and supress the exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowMessage("An unhandled error occurred: " + e.Exception.Message, MessageType.Error);
            // Marking the exception handled keeps the application running after the message is
            // shown.
            e.Handled = true;
        }

        /// <summary>
        /// set data context for items (with twits data)
        /// </summary>
        private void SetDataContextForItems()
        {
            // gridMain takes the home timeline, and the tab-level contexts override it for
            // replies, messages and the profile timeline.
            this.gridMain.DataContext = this.twits;
            this.TabReplies.DataContext = this.replies;
            this.TabMessages.DataContext = this.messages;
            this.TabProfile.DataContext = this.userTwits;
        }

        /// <summary>
        /// set refresh interval to fetch new twits
        /// backgorund task
        /// </summary>
        private void SetRefreshInterval()
        {
            // The setting is in whole minutes, so a value of 5 gives a five-minute interval for
            // the refresh timer.
            refreshInterval = new TimeSpan(0, this.RefreshInterval, 0);
        }

        /// <summary>
        /// is alwats on top
        /// </summary>
        private Boolean IsAlwaysOnTop
        {
            get
            {
                return AppSettings.IsAlwaysOnTop;
            }
            set
            {
                // This and the other preference setters write to AppSettings only when the value
                // differs; btnSaveSettings_Click calls Save afterwards to persist them.
                if (value != this.IsAlwaysOnTop)
                {
                    AppSettings.IsAlwaysOnTop = value;
                }
            }
        }
        
        /// <summary>
        /// is minimize on close
        /// </summary>
        private Boolean IsMinimizeOnClose
        {
            get
            {
                return AppSettings.IsMinimizeOnClose;
            }
            set
            {
                if (value != this.IsMinimizeOnClose)
                {
                    AppSettings.IsMinimizeOnClose = value;
                }
            }
        }

        /// <summary>
        /// is notify
        /// </summary>
        private Boolean IsNotify
        {
            get
            {
                return AppSettings.IsNotify;
            }
            set
            {
                if (value != this.IsNotify)
                {
                    AppSettings.IsNotify = value;
                }
            }
        }

        /// <summary>
        /// refresh interval
        /// </summary>
        private int RefreshInterval
        {
            get
            {
                return AppSettings.RefreshInterval;
            }
            set
            {
                if (value != this.RefreshInterval)
                {
                    AppSettings.RefreshInterval = value;
                }
            }
        }

        /// <summary>
        /// play sound
        /// </summary>
        private Boolean IsPlaySounds
        {
            get
            {
                return AppSettings.IsPlaySounds;
            }
            set
            {
                if (value != this.IsPlaySounds)
                {
                    AppSettings.IsPlaySounds = value;
                }
            }
        }

        /// <summary>
        /// show sign in dialog and start signing in
        /// </summary>
        private void Signin()
        {
            SigninWindow signinWindow = new SigninWindow();
            signinWindow.Owner = this;

            // ShowDialog blocks until the sign-in window closes. Only an explicit true starts the
            // sign-in task; false or null shows the retry image, whose handler calls Signin again.
            bool? result = signinWindow.ShowDialog();

            if (result.HasValue && result.Value)
            {
                ShowProgress("Signing in...");
                currentTask = "signin";
                // Runs LoadUserInfo on the worker; the completion handler continues the sign-in
                // chain from its result.
                bw.RunWorkerAsync();
            }
            else
            {
                ShowMessage("Sign in canceled/failed, please try again", MessageType.Error);
                this.imgRetry.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sign-in waits for Loaded because the dialog's Owner must be a window that has
            // already been shown.
            Signin();
        }

        /// <summary>
        /// run the current task on the background worker
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread: the worker methods below make blocking requests and must not
            // touch controls. Their return value becomes e.Result for the completion handler.
            BackgroundWorker worker = sender as BackgroundWorker;

            // With no task name the worker finishes with a null result, which the completion
            // handler ignores.
            if (String.IsNullOrWhiteSpace(currentTask))
            {
                return;
            }

            // Lower-cased so matching ignores case. Each case needs a branch in
            // bw_RunWorkerCompleted keyed by the same string and by the type the method returns.
            switch (currentTask.ToLower())
            {
                case "signin":
                    e.Result = LoadUserInfo(worker, e);
                    break;
                case "hometimeline":
                    e.Result = RetrieveHomeTimeLine(worker, e);
                    break;
                case "checknewtwits":
                    e.Result = CheckForNewTwits(worker, e);
                    break;
                case "retrievereply":
                    e.Result = RetrieveReplies(worker, e);
                    break;
                case "refreshreply":
                    e.Result = RefreshReplies(worker, e);
                    break;
                case "retrievemessages":
                    e.Result = RetrieveMessages(worker, e);
                    break;
                case "refreshmessages":
                    e.Result = RefreshMessages(worker, e);
                    break;
                case "updatestatus":
                    e.Result = UpdateStatus(worker, e);
                    break;
                case "deletetwit":
                    e.Result = DeleteTwit(worker, e);
                    break;
                case "deletemessage":
                    e.Result = DeleteMessage(worker, e);
                    break;
                case "favorite":
                    // Favorite and un-favorite return nothing and leave e.Result null; the
                    // completion handler recognises them in its null-result branch.
                    MakeFavorite(worker, e);
                    break;
                case "un-favorite":
                    MakeUnFavorite(worker, e);
                    break;
                case "retwit":
                    e.Result = ReTwit(worker, e);
                    break;
                case "loadfriends":
                // Friends and profile-friends share one worker method, and only the completion
                // branch differs: one fills the side panel, the other the profile panel.
                case "loadprofilefriends":
                    e.Result = LoadUserFriends(worker, e);
                    break;
                case "loadfollowers":
                case "loadprofilefollowers":
                    e.Result = LoadUserFollowers(worker, e);
                    break;
                case "follow":
                    e.Result = Follow(worker, e);
                    break;
                case "unfollow":
                    e.Result = UnFollow(worker, e);
                    break;
                case "block":
                    e.Result = BlockUser(worker, e);
                    break;
                case "usertimeline":
                    e.Result = LoadUserTimeLine(worker, e);
                    break;
                case "refreshusertimeline":
                    e.Result = RefreshUserTimeLine(worker, e);
                    break;
                case "signout":
                    // Sign-out also leaves e.Result null.
                    SignOut(worker, e);
                    break;
            }
        }

        /// <summary>
        /// update the UI with the result of the finished task
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Exceptions thrown in a worker method, including those from VerifyResult, arrive here
            // as e.Error. The retry image is offered only while sign-in has not yet succeeded.
            if (e.Error != null)
            {
                ShowMessage("An error occurred: " + e.Error.Message, MessageType.Error);
                HideProgress();

                if (!isSignedIn)
                {
                    this.imgRetry.Visibility = System.Windows.Visibility.Visible;
                }

                this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
                this.TaskbarItemInfo.ProgressValue = 100;
                return;
            }

            // Cancellation can only come from a worker method that sees CancellationPending before
            // it sends its request.
            if (e.Cancelled)
            {
                MessageBox.Show("Operation was canceled.", "Operation canceled", MessageBoxButton.OK, MessageBoxImage.Hand);
                HideProgress();

                this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                this.TaskbarItemInfo.ProgressValue = 100;
                return;
            }

            // Past this point the task succeeded, so the retry image is no longer needed.
            this.imgRetry.Visibility = System.Windows.Visibility.Collapsed;

            string task = currentTask.ToLower();

            // Null comes from the void tasks (favorite, un-favorite, sign-out) and from an empty
            // task name; every branch below needs a typed result.
            if (e.Result == null)
            {
                if (task == "favorite" || task == "un-favorite")
                {
                    currentTask = String.Empty;
                    HideProgress();

                    // After a favorite change the current list is cleared and reloaded, so the
                    // favorite icons reflect the server state.
                    if (this.CurrentView == View.Recent)
                    {
                        twits.Clear();
                        RetrieveHomeTimeLine();
                    }
                    else if (this.CurrentView == View.Replies)
                    {
                        replies.Clear();
                        RetrieveReplies();
                    }
                    else if (this.CurrentView == View.Messages)
                    {
                        // Messages are fetched again without clearing, so existing entries stay
                        // and only missing ones are added.
                        RetrieveMessages();
                    }
                    else if (this.CurrentView == View.Profile)
                    {
                        userTwits.Clear();
                        LoadUserTimeLine(currentUserID);
                    }
                }
                else if (task == "signout")
                {
                    currentTask = String.Empty;
                    HideProgress();
                }

                return;
            }

            // The sign-in result fills the header through SetUserInfo, which also starts the home
            // timeline load, and the profile tab through SetProfile, which points currentUserID at
            // the account.
            if (e.Result is User && task == "signin")
            {
                User profile = e.Result as User;
                SetUserInfo(profile);
                SetProfile(profile);
                this.imgRefresh.Visibility = System.Windows.Visibility.Visible;
            }
            else if (e.Result is TwitCollection && task == "hometimeline")
            {
                // Each branch clears currentTask before it may chain another launcher, which then
                // sets its own name.
                currentTask = String.Empty;

                TwitCollection homeTwits = e.Result as TwitCollection;
                if (homeTwits.Count > 0)
                {
                    // Appends only items not yet listed, keeping the server's order. The first
                    // returned item is taken as the newest, and its id becomes the since-id for
                    // CheckForNewTwits.
                    foreach (Twit twit in homeTwits)
                    {
                        if (!twits.Contains(twit))
                        {
                            twits.Add(twit);
                        }
                    }

                    AppSettings.LastHomeTimeLineID = homeTwits.First().Id;
                    AppSettings.Save();
                    ScrollListBoxItemToTop(this.lbRecentTimeLine);
                }

                ShowApiRateLimitData();

                // The first completed home load creates the refresh timer. This DispatcherTimer
                // constructor also starts it, and it calls CheckForNewTwits on the UI thread every
                // refreshInterval.
                if (!isTimerStarted)
                {
                    refreshTimer = new DispatcherTimer(refreshInterval, DispatcherPriority.Background, new EventHandler(CheckForNewTwits), this.Dispatcher);
                    isTimerStarted = true;
                }

                HideProgress();

                // Expanding the friends panel lets expanderFriends_Expanded start the friends
                // load, the next step of the sign-in chain.
                this.expanderFriends.Visibility = System.Windows.Visibility.Visible;
                this.expanderFriends.IsExpanded = true;
            }
            else if (e.Result is TwitCollection && task == "checknewtwits")
            {
                currentTask = String.Empty;

                // Records the refresh time in the header and in settings; the settings value is
                // persisted by the Save further down.
                this.tbHeaderInfo.Text = "Last Updated: " + DateTime.Now.ToLongTimeString();
                AppSettings.LastUpdated = DateTime.Now.ToLongTimeString();

                // Order matters: existing items lose their new mark and get fresh relative times
                // before the new ones are added, so only the freshly fetched items stay marked
                // new.
                UpdateExistingTwits(twits);

                TwitCollection newTwits = e.Result as TwitCollection;
                if (newTwits.Count > 0)
                {
                    TwitCollection addedTwits = AddNewTwits(twits, newTwits);
                    NotifyNewTwits(addedTwits);

                    ScrollListBoxItemToTop(this.lbRecentTimeLine);
                    // Only a non-empty result moves the since-id forward; after an empty check the
                    // next one reuses the same id.
                    AppSettings.LastHomeTimeLineID = newTwits.First().Id;
                }

                AppSettings.Save();
                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is TwitCollection && task == "retrievereply")
            {
                currentTask = String.Empty;

                TwitCollection replyTwits = e.Result as TwitCollection;
                if (replyTwits.Count > 0)
                {
                    foreach (Twit twit in replyTwits)
                    {
                        if (!replies.Contains(twit))
                        {
                            replies.Add(twit);
                        }
                    }

                    // Replies keep their own since-id, which RefreshReplies reads.
                    AppSettings.LastReplyTimeLineID = replyTwits.First().Id;
                    AppSettings.Save();
                    ScrollListBoxItemToTop(this.lbReplyTimeLine);
                }

                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is TwitCollection && task == "refreshreply")
            {
                currentTask = String.Empty;

                this.tbHeaderInfo.Text = "Last Updated: " + DateTime.Now.ToLongTimeString();
                AppSettings.LastUpdated = DateTime.Now.ToLongTimeString();

                UpdateExistingTwits(replies);

                TwitCollection newReplies = e.Result as TwitCollection;
                if (newReplies.Count > 0)
                {
                    TwitCollection addedReplies = AddNewTwits(replies, newReplies);
                    NotifyNewTwits(addedReplies);

                    ScrollListBoxItemToTop(this.lbReplyTimeLine);
                    AppSettings.LastReplyTimeLineID = newReplies.First().Id;
                }

                AppSettings.Save();
                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is DirectMessageCollection && task == "retrievemessages")
            {
                currentTask = String.Empty;

                DirectMessageCollection receivedMessages = e.Result as DirectMessageCollection;
                if (receivedMessages.Count > 0)
                {
                    foreach (DirectMessage message in receivedMessages)
                    {
                        if (!messages.Contains(message))
                        {
                            messages.Add(message);
                        }
                    }

                    // Messages keep their own since-id, which RefreshMessages reads.
                    AppSettings.LastMessageTimeLineID = receivedMessages.First().Id;
                    AppSettings.Save();
                    ScrollListBoxItemToTop(this.lbMessageTimeLine);
                }

                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is DirectMessageCollection && task == "refreshmessages")
            {
                currentTask = String.Empty;

                this.tbHeaderInfo.Text = "Last Updated: " + DateTime.Now.ToLongTimeString();
                AppSettings.LastUpdated = DateTime.Now.ToLongTimeString();

                // Existing messages go through their Twit form to clear new marks and refresh
                // their times.
                UpdateExistingTwits(messages.ToTwitCollection());

                DirectMessageCollection newMessages = e.Result as DirectMessageCollection;
                if (newMessages.Count > 0)
                {
                    DirectMessageCollection addedMessages = new DirectMessageCollection();

                    // Walks the fetched messages from last to first and inserts each missing one
                    // at index 0, so the first fetched message ends at the top. Example: fetched
                    // [m3, m2, m1] with m1 already listed inserts m2, then m3 above it, and
                    // addedMessages holds [m2, m3].
                    for (int index = newMessages.Count - 1; index >= 0; index--)
                    {
                        DirectMessage message = newMessages[index];
                        if (!messages.Contains(message))
                        {
                            message.IsNew = true;
                            messages.Insert(0, message);
                            addedMessages.Add(message);
                        }
                    }

                    if (addedMessages.Count > 0)
                    {
                        if (IsNotify)
                        {
                            Notify(addedMessages.ToTwitCollection());
                        }

                        if (IsPlaySounds)
                        {
                            PlaySound();
                        }
                    }

                    ScrollListBoxItemToTop(this.lbMessageTimeLine);
                    AppSettings.LastMessageTimeLineID = newMessages.First().Id;
                }

                AppSettings.Save();
                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is Twit && task == "updatestatus")
            {
                // Clearing the reply state here means the next post is a plain update unless a
                // reply is set up again.
                currentTask = String.Empty;

                if (isReplyMessage)
                {
                    isReplyMessage = false;
                    twitToReply = null;
                }

                ScrollListBoxItemToTop(this.lbRecentTimeLine);

                Twit twit = e.Result as Twit;
                twit.IsNew = true;
                twits.Insert(0, twit);

                // The posted item also goes into the profile list only when the profile being
                // shown is the user's own.
                if (currentUserID == AppSettings.TwitterUserID)
                {
                    ScrollListBoxItemToTop(this.lbUserTimeLine);
                    userTwits.Insert(0, twit);
                }

                if (IsNotify)
                {
                    Notify();
                }

                if (IsPlaySounds)
                {
                    PlaySound();
                }

                ResetStatusBox(twit);

                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is Twit && task == "deletetwit")
            {
                currentTask = String.Empty;

                Twit deletedTwit = e.Result as Twit;
                // The returned status carries its author's counts, which refresh the posts
                // counter. The latest-post display is cleared and refilled only from the user's
                // own profile list.
                this.tbTwitsCount.Text = deletedTwit.User.StatusesCount.ToString() + " Twits";
                this.ccLatestTwit.Content = String.Empty;
                this.tbLatestTwitTime.Text = String.Empty;

                if (currentUserID == AppSettings.TwitterUserID && this.lbUserTimeLine.Items.Count > 0 && this.lbUserTimeLine.SelectedItem != null)
                {
                    // Selecting the first item of the own timeline makes that item the one shown
                    // as the latest post.
                    ScrollListBoxItemToTop(this.lbUserTimeLine);

                    Twit latestTwit = (Twit)this.lbUserTimeLine.SelectedItem;
                    if (latestTwit != null)
                    {
                        this.ccLatestTwit.Content = TwitHelper.FormatTwit(latestTwit.Text);
                        this.tbLatestTwitTime.Text = latestTwit.RelativeTime + latestTwit.Source;
                    }
                }

                ShowMessage("Twit was deleted successfully!", MessageType.Success);
                HideProgress();
            }
            else if (e.Result is DirectMessage && task == "deletemessage")
            {
                currentTask = String.Empty;

                ShowMessage("Message was deleted successfully!", MessageType.Success);
                HideProgress();
            }
            else if (e.Result is Twit && task == "retwit")
            {
                currentTask = String.Empty;

                // The returned retweet becomes the latest post and supplies the updated posts
                // count.
                Twit retwit = e.Result as Twit;
                this.ccLatestTwit.Content = TwitHelper.FormatTwit(retwit.Text);
                this.tbLatestTwitTime.Text = retwit.RelativeTime + retwit.Source;
                this.tbTwitsCount.Text = retwit.User.StatusesCount.ToString() + " Twits";

                ShowMessage("Retwiting completed successfully!", MessageType.Success);
                HideProgress();
            }
            else if (e.Result is UserCollection && task == "loadfriends")
            {
                currentTask = String.Empty;

                UserCollection friends = e.Result as UserCollection;
                this.lbFriends.ItemsSource = friends;

                // Rebuilds the id list from scratch so it mirrors the returned friends; SetProfile
                // and the follow and unfollow branches read it.
                listFriends = new List<int>();
                foreach (User friend in friends)
                {
                    listFriends.Add(friend.Id);
                }

                this.lbFriends.Visibility = System.Windows.Visibility.Visible;
                this.expanderFriends.Header = "Following";

                ShowApiRateLimitData();
                HideProgress();

                // Loading friends is the step in the sign-in chain that fills the profile tab with
                // the user's own timeline, when the profile shown is the user's own.
                if (currentUserID == AppSettings.TwitterUserID)
                {
                    LoadUserTimeLine(AppSettings.TwitterUserID);
                }
            }
            else if (e.Result is UserCollection && task == "loadprofilefriends")
            {
                currentTask = String.Empty;

                this.lbProfileFriends.ItemsSource = e.Result as UserCollection;
                this.lbProfileFriends.Visibility = System.Windows.Visibility.Visible;

                HideProgress();
            }
            else if (e.Result is UserCollection && task == "loadfollowers")
            {
                currentTask = String.Empty;

                UserCollection followers = e.Result as UserCollection;
                this.lbFollowers.ItemsSource = followers;

                if (followers.Count > 0)
                {
                    listFollowers = new List<int>();
                    foreach (User follower in followers)
                    {
                        listFollowers.Add(follower.Id);
                    }
                }

                this.lbFollowers.Visibility = System.Windows.Visibility.Visible;

                ShowApiRateLimitData();
                this.expanderFollowers.Header = "Followers";
                HideProgress();
            }
            else if (e.Result is UserCollection && task == "loadprofilefollowers")
            {
                currentTask = String.Empty;

                this.lbProfileFollowers.ItemsSource = e.Result as UserCollection;
                this.lbProfileFollowers.Visibility = System.Windows.Visibility.Visible;

                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is User && task == "follow")
            {
                currentTask = String.Empty;

                User followedUser = e.Result as User;

                // A follow made before any friends load creates the list here, so later unfollows
                // find it non-null.
                if (listFriends == null)
                {
                    listFriends = new List<int>();
                }

                listFriends.Add(followedUser.Id);

                // Marks the panel stale and collapses it, so the next expansion reloads the
                // friends list. The counter now uses the local list size, so 10 ids become 11
                // after a follow.
                isFriendsLoaded = false;
                this.expanderFriends.IsExpanded = false;
                this.tbfriends.Text = listFriends.Count.ToString() + "\nfollowing";

                // The profile controls switch to the following state only while the profile tab is
                // showing.
                if (this.CurrentView == View.Profile)
                {
                    this.imgFollowing.Visibility = System.Windows.Visibility.Visible;
                    this.tbFollowing.Text = "Following";
                    this.spIsFollowing.Visibility = System.Windows.Visibility.Visible;
                    this.menuUnFollowProfile.Visibility = System.Windows.Visibility.Visible;
                    this.btnFollow.Visibility = System.Windows.Visibility.Collapsed;
                }

                HideProgress();
            }
            else if (e.Result is User && task == "unfollow")
            {
                currentTask = String.Empty;

                User unfollowedUser = e.Result as User;
                ShowMessage(unfollowedUser.ScreenName + " unfollowed successfully!", MessageType.Success);

                // listFriends must be non-null here. It is filled once a friends load returns or a
                // follow succeeds.
                listFriends.Remove(unfollowedUser.Id);
                this.tbfriends.Text = listFriends.Count.ToString() + "\nfollowing";

                isFriendsLoaded = false;
                this.expanderFriends.IsExpanded = false;

                if (this.CurrentView == View.Profile)
                {
                    this.spIsFollowing.Visibility = System.Windows.Visibility.Collapsed;
                    // The user goes back into the follow button's Tag so btnFollow_Click can
                    // follow them again.
                    this.btnFollow.Tag = unfollowedUser;
                    this.btnFollow.Visibility = System.Windows.Visibility.Visible;
                    this.menuUnFollowProfile.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (this.CurrentView == View.Recent)
                {
                    // On the home view the timeline is loaded again; items already listed stay,
                    // because the load only adds missing ones.
                    RetrieveHomeTimeLine();
                }

                HideProgress();
            }
            else if (e.Result is User && task == "block")
            {
                currentTask = String.Empty;

                User blockedUser = e.Result as User;
                ShowMessage(blockedUser.ScreenName + " blocked successfully!", MessageType.Success);

                HideProgress();
                // Progress is hidden first, and the reload then starts a new task; the worker
                // already reports not busy inside this handler.
                RetrieveHomeTimeLine();
            }
            else if (e.Result is TwitCollection && task == "usertimeline")
            {
                currentTask = String.Empty;

                this.expanderFollowers.Visibility = System.Windows.Visibility.Visible;

                TwitCollection timeline = e.Result as TwitCollection;
                if (timeline.Count > 0)
                {
                    foreach (Twit twit in timeline)
                    {
                        if (!userTwits.Contains(twit))
                        {
                            userTwits.Add(twit);
                        }
                    }

                    ScrollListBoxItemToTop(this.lbUserTimeLine);

                    AppSettings.LastUserTimeLineID = timeline.First().Id;
                    AppSettings.Save();

                    // The profile panels, which InitializeProfile disabled, are enabled only when
                    // the timeline has at least one item and its first item's author is not the
                    // account itself.
                    if (timeline.First().User.Id != AppSettings.TwitterUserID)
                    {
                        this.expanderProfileFriends.Visibility = System.Windows.Visibility.Visible;
                        this.expanderProfileFollowers.Visibility = System.Windows.Visibility.Visible;
                        this.expanderProfileFriends.IsEnabled = true;
                        this.expanderProfileFollowers.IsEnabled = true;
                    }
                }

                ShowApiRateLimitData();
                HideProgress();
            }
            else if (e.Result is TwitCollection && task == "refreshusertimeline")
            {
                currentTask = String.Empty;

                this.tbHeaderInfo.Text = "Last Updated: " + DateTime.Now.ToLongTimeString();
                AppSettings.LastUpdated = DateTime.Now.ToLongTimeString();

                // Same merge as the home refresh, with the user-timeline since-id.
                UpdateExistingTwits(userTwits);

                TwitCollection newUserTwits = e.Result as TwitCollection;
                if (newUserTwits.Count > 0)
                {
                    TwitCollection addedUserTwits = AddNewTwits(userTwits, newUserTwits);
                    NotifyNewTwits(addedUserTwits);

                    ScrollListBoxItemToTop(this.lbUserTimeLine);
                    AppSettings.LastUserTimeLineID = newUserTwits.First().Id;
                }

                AppSettings.Save();
                ShowApiRateLimitData();
                HideProgress();
            }
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// add fetched twits (oldest first) that are not in the timeline yet, marked as new
        /// </summary>
        private TwitCollection AddNewTwits(TwitCollection timeline, TwitCollection fetchedTwits)
        {
            // Walks fetchedTwits from the last index to the first, appending each item the
            // timeline lacks, marking it new and collecting it. Example: fetched [t3, t2, t1] with
            // t1 already listed appends t2 and then t3, and returns [t2, t3] for NotifyNewTwits.
            TwitCollection addedTwits = new TwitCollection();

            for (int index = fetchedTwits.Count - 1; index >= 0; index--)
            {
                Twit twit = fetchedTwits[index];
                if (!timeline.Contains(twit))
                {
                    twit.IsNew = true;
                    timeline.Add(twit);
                    addedTwits.Add(twit);
                }
            }

            return addedTwits;
        }

        /// <summary>
        /// notify and play a sound for newly added twits
        /// </summary>
        private void NotifyNewTwits(TwitCollection addedTwits)
        {
            // An empty list produces neither a notification window nor a sound.
            if (addedTwits.Count > 0)
            {
                if (IsNotify)
                {
                    Notify(addedTwits);
                }

                if (IsPlaySounds)
                {
                    PlaySound();
                }
            }
        }

        /// <summary>
        /// authenticated request with the given timeout
        /// </summary>
        private IFluentTwitter CreateRequest(double timeoutSeconds)
        {
            // Every request is authenticated with the access token pair saved in settings.
            // Timeouts are 60 seconds for single-item actions and 90 for list loads.
            return FluentTwitter.CreateRequest(client)
                .Configuration.TimeoutAfter(TimeSpan.FromSeconds(timeoutSeconds))
                .AuthenticateWith(AppSettings.AccessToken, AppSettings.AccessTokenSecret);
        }

        /// <summary>
        /// authenticated, compressed request with the given timeout
        /// </summary>
        private IFluentTwitter CreateCompressedRequest(double timeoutSeconds)
        {
            // Gzip is requested only for the friend and follower lists.
            return FluentTwitter.CreateRequest(client)
                .Configuration.TimeoutAfter(TimeSpan.FromSeconds(timeoutSeconds))
                .Configuration.UseGzipCompression()
                .AuthenticateWith(AppSettings.AccessToken, AppSettings.AccessTokenSecret);
        }

        /// <summary>
        /// throw on failed requests, keep the last successful result
        /// </summary>
        private void VerifyResult(TwitterResult result)
        {
            // Network errors, Twitter errors and fail-whale responses become an exception, which
            // the worker passes to bw_RunWorkerCompleted as e.Error; only results that get past
            // this check are kept for the rate-limit display.
            if (result.IsNetworkError || result.IsTwitterError || result.IsFailWhale)
            {
                throw new Exception(result.Exception.Message);
            }

            resultFromTwitter = result;
        }

        /// <summary>
        /// Converts each status of the result into the app's Twit type in the same order, so the
        /// first element is still the first one the server returned.
        /// </summary>
        private TwitCollection ToTwitCollection(TwitterResult result)
        {
            TwitCollection collection = new TwitCollection();

            foreach (TwitterStatus status in result.AsStatuses())
            {
                collection.Add(TwitHelper.CreateTwit(status));
            }

            return collection;
        }

        private DirectMessageCollection ToMessageCollection(TwitterResult result)
        {
            DirectMessageCollection collection = new DirectMessageCollection();

            foreach (TwitterDirectMessage directMessage in result.AsDirectMessages())
            {
                collection.Add(TwitHelper.CreateMessage(directMessage));
            }

            return collection;
        }

        private UserCollection ToUserCollection(TwitterResult result)
        {
            UserCollection collection = new UserCollection();

            foreach (TwitterUser twitterUser in result.AsUsers())
            {
                collection.Add(TwitHelper.CreateUser(twitterUser));
            }

            return collection;
        }

        /// <summary>
        /// Verifies the saved credentials and returns the account's own user, which the sign-in
        /// completion uses for both the header and the profile tab.
        /// </summary>
        private User LoadUserInfo(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Each worker method checks CancellationPending once, before its request; once sent, a
            // request runs until it returns or times out.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            ITwitterAccountVerifyCredentials request = CreateRequest(60).Account().VerifyCredentials();
            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateUser(result.AsUser());
        }

        private UserCollection LoadUserFriends(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // The argument has to be a boxed int, because unboxing needs the exact type; the
            // friend and follower launchers pass one.
            int userId = (int)e.Argument;

            ITwitterUserFriends request = CreateCompressedRequest(90).Users().GetFriends().For(userId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToUserCollection(result);
        }

        private UserCollection LoadUserFollowers(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            int userId = (int)e.Argument;

            ITwitterUserFollowers request = CreateCompressedRequest(90).Users().GetFollowers().For(userId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToUserCollection(result);
        }

        /// <summary>
        /// show signed in user's info
        /// </summary>
        private void SetUserInfo(User profile)
        {
            // A null profile leaves the app signed out and starts nothing.
            if (profile == null)
            {
                return;
            }

            // The account id is stored first because many later checks compare with
            // AppSettings.TwitterUserID to recognise own posts and the own profile.
            AppSettings.TwitterUserID = profile.Id;
            AppSettings.Save();

            isSignedIn = true;

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // Decodes the avatar at 48 pixels wide and loads it completely at EndInit because of
            // the OnLoad cache option.
            image.DecodePixelWidth = 48;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(profile.ProfileImageUrl, UriKind.RelativeOrAbsolute);
            image.EndInit();

            this.imgProfile.Source = image;
            this.imgProfile.ToolTip = profile.Name;

            this.tbScreenName.Text = profile.ScreenName;
            this.tbTwitsCount.Text = profile.StatusesCount.ToString() + " Twits";
            this.tbfriends.Text = profile.FriendsCount.ToString() + "\nfollowing";
            this.tbfollowers.Text = profile.FollowersCount.ToString() + "\nfollowers";
            this.tbfavorites.Text = profile.FavouritesCount.ToString() + "\nfavorites";

            this.tbHeader.Inlines.Add(" - " + profile.Name);

            if (profile.Twit != null)
            {
                this.ccLatestTwit.Content = TwitHelper.FormatTwit(profile.Twit.Text);
                this.tbLatestTwitTime.Text = profile.Twit.RelativeTime + profile.Twit.Source;
            }

            // Continues the sign-in chain with the home timeline; the worker is free because this
            // runs inside the completion handler.
            RetrieveHomeTimeLine();
        }

        private TwitCollection RetrieveHomeTimeLine(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // The first load asks for 50 items; later checks use Since with the saved id instead.
            ITwitterHomeTimeline request = CreateRequest(90).Statuses().OnHomeTimeline().Take(50);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToTwitCollection(result);
        }

        private TwitCollection RetrieveReplies(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            ITwitterStatusMentions request = CreateRequest(90).Statuses().Mentions();
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToTwitCollection(result);
        }

        private TwitCollection RefreshReplies(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // Since asks only for mentions newer than the saved id, which comes from the first
            // item of the last non-empty fetch.
            ITwitterStatusMentions request = CreateRequest(90).Statuses().Mentions().Since(AppSettings.LastReplyTimeLineID);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToTwitCollection(result);
        }

        private DirectMessageCollection RetrieveMessages(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            ITwitterDirectMessagesReceived request = CreateRequest(90).DirectMessages().Received();
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToMessageCollection(result);
        }

        private DirectMessageCollection RefreshMessages(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // Only messages newer than the saved message id are requested.
            ITwitterDirectMessagesReceived request = CreateRequest(90).DirectMessages().Received().Since(AppSettings.LastMessageTimeLineID);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToMessageCollection(result);
        }

        private void RetrieveHomeTimeLine()
        {
            // Like every launcher, this does nothing while the worker is busy, so a request made
            // during another task is lost, not queued.
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving friend's twits...");
                currentTask = "hometimeline";
                bw.RunWorkerAsync();
            }
        }

        private TwitCollection CheckForNewTwits(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            ITwitterHomeTimeline request = CreateRequest(90).Statuses().OnHomeTimeline().Since(AppSettings.LastHomeTimeLineID);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToTwitCollection(result);
        }

        /// <summary>
        /// Tick handler of refreshTimer, also called directly by Refresh with null arguments. A
        /// tick while the worker is busy is skipped until the next one.
        /// </summary>
        private void CheckForNewTwits(object sender, EventArgs e)
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving friend's twits...");
                currentTask = "checknewtwits";
                bw.RunWorkerAsync();
            }
        }

        private void LoadFriends(int userid)
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving friends...");
                this.expanderFriends.Header = "Loading...";
                currentTask = "loadfriends";
                bw.RunWorkerAsync(userid);
                // The flag is set only after the task has started; if the worker was busy it stays
                // false and the next expansion tries again.
                isFriendsLoaded = true;
            }
        }

        private void LoadProfileFriends(int userid)
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving friends...");
                currentTask = "loadprofilefriends";
                bw.RunWorkerAsync(userid);
                isProfileFriendsLoaded = true;
            }
        }

        private void LoadFollowers(int userid)
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving followers...");
                this.expanderFollowers.Header = "Loading...";
                currentTask = "loadfollowers";
                bw.RunWorkerAsync(userid);
                isFollowersLoaded = true;
            }
        }

        private void LoadProfileFollowers(int userid)
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving followers...");
                currentTask = "loadprofilefollowers";
                bw.RunWorkerAsync(userid);
                isProfileFollowersLoaded = true;
            }
        }

        private void RetrieveReplies()
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving replies...");
                currentTask = "retrievereply";
                bw.RunWorkerAsync();
                isRepliesRetrieved = true;
            }
        }

        private void RefreshReplies()
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving replies...");
                currentTask = "refreshreply";
                bw.RunWorkerAsync();
            }
        }

        private void RetrieveMessages()
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving messages...");
                currentTask = "retrievemessages";
                bw.RunWorkerAsync();
                isMessagesRetrieved = true;
            }
        }

        private void RefreshMessages()
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving messages...");
                currentTask = "refreshmessages";
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// post a status (as reply when replying), with url shortening and truncation
        /// </summary>
        private Twit PostStatus(string text)
        {
            // Posting builds its own request: URL shortening through the configured provider and
            // update truncation on top of the standard authentication, with a 60-second timeout.
            IFluentTwitter request = FluentTwitter.CreateRequest(client)
                .Configuration.UseUrlShortening((ShortenUrlServiceProvider)3)
                .Configuration.TimeoutAfter(TimeSpan.FromSeconds(60))
                .Configuration.UseUpdateTruncation()
                .AuthenticateWith(AppSettings.AccessToken, AppSettings.AccessTokenSecret);

            // The post is sent as a reply only when both the flag and the target are set.
            if (isReplyMessage && twitToReply != null)
            {
                request.Statuses().Update(text).InReplyToStatus(twitToReply);
            }
            else
            {
                request.Statuses().Update(text);
            }

            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateTwit(result.AsStatus());
        }

        private Twit UpdateStatus(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // The argument is the status text, trimmed before posting.
            string text = e.Argument.ToString().Trim();

            return PostStatus(text);
        }

        private Twit DeleteTwit(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // Post and message ids are unboxed as long, so the launcher must pass a boxed long.
            long twitId = (long)e.Argument;

            ITwitterStatusDestroy request = CreateRequest(60).Statuses().Destroy(twitId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateTwit(result.AsStatus());
        }

        private DirectMessage DeleteMessage(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            long messageId = (long)e.Argument;

            ITwitterDirectMessagesDestroy request = CreateRequest(60).DirectMessages().Destroy(messageId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateMessage(result.AsDirectMessage());
        }

        private void TabsMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnUpdateStatus_Click(object sender, RoutedEventArgs e)
        {
            if (!isSignedIn)
            {
                return;
            }

            // Blank or whitespace-only text is refused with a warning, and the caret goes back to
            // the end of the box.
            if (String.IsNullOrWhiteSpace(this.txtStatus.Text))
            {
                ShowMessage("Status text can't be left blank.", MessageType.Warning);
                this.txtStatus.CaretIndex = this.txtStatus.Text.Length;
                this.txtStatus.Focus();
                return;
            }

            this.btnUpdateStatus.IsEnabled = false;
            ShowProgress("Updating status...");

            // Posting runs through the dispatcher at Background priority instead of on the worker:
            // the disabled button and progress indicator render first, then AddTwit makes the
            // request on the UI thread, where errors reach Dispatcher_UnhandledException.
            this.btnUpdateStatus.Dispatcher.BeginInvoke(new DelegateString(AddTwit), DispatcherPriority.Background, this.txtStatus.Text.Trim());
        }

        private void AddTwit(string text)
        {
            // Blocks the dispatcher until the request returns or its 60-second timeout ends.
            Twit twit = PostStatus(text);

            // The UI update is queued as a separate dispatcher item.
            this.gridMain.Dispatcher.BeginInvoke(new DelegateTwit(UpdateAddTwitUI), DispatcherPriority.Background, twit);
        }

        private void UpdateAddTwitUI(Twit twit)
        {
            currentTask = String.Empty;

            // The reply state is used up by this post, so it resets here.
            if (isReplyMessage)
            {
                isReplyMessage = false;
                twitToReply = null;
            }

            twit.IsNew = true;
            twits.Insert(0, twit);
            ScrollListBoxItemToTop(this.lbRecentTimeLine);

            if (currentUserID == AppSettings.TwitterUserID)
            {
                userTwits.Insert(0, twit);
                ScrollListBoxItemToTop(this.lbUserTimeLine);
            }

            if (IsNotify)
            {
                Notify();
            }

            if (IsPlaySounds)
            {
                PlaySound();
            }

            ResetStatusBox(twit);

            ShowApiRateLimitData();
            HideProgress();
        }

        /// <summary>
        /// clear the status box and show the posted twit as latest
        /// </summary>
        private void ResetStatusBox(Twit twit)
        {
            this.gbStatusUpdate.Header = "What's happening?";
            this.btnUpdateStatus.Content = "Update";
            this.btnUpdateStatus.IsEnabled = false;
            this.txtStatus.Clear();
            // Resets the counter to the full 140 and to the grey colour txtStatus_KeyUp uses below
            // the warning threshold; the button stays disabled because the box is now empty.
            this.lblCharCount.Content = "140";
            this.lblCharCount.Foreground = new BrushConverter().ConvertFromString("#FFB5B5B5") as Brush;

            this.ccLatestTwit.Content = TwitHelper.FormatTwit(twit.Text);
            this.tbLatestTwitTime.Text = twit.RelativeTime + twit.Source;
            this.tbTwitsCount.Text = twit.User.StatusesCount.ToString() + " Twits";
        }

        private void HyperLink_Click(object sender, RoutedEventArgs e)
        {
            // A click on a TextBlock counts as a click on an author's name and opens the profile
            // of the selected item's author; hyperlinks are handled separately.
            if (e.OriginalSource is TextBlock)
            {
                InitializeProfile(this.SelectedTwit.User);
            }
            else if (e.OriginalSource is Hyperlink)
            {
                Hyperlink link = e.OriginalSource as Hyperlink;
                Uri uri = link.NavigateUri;

                // Only absolute http and https links go to Process.Start; relative links and other
                // schemes, such as mailto, are ignored.
                if (uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(uri.AbsoluteUri);
                }
            }
        }

        private Twit ReTwit(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // The argument is the Twit to retweet; this request uses the 90-second timeout of the
            // list loads.
            Twit twit = e.Argument as Twit;

            ITwitterStatusUpdate request = FluentTwitter.CreateRequest(client)
                .Configuration.TimeoutAfter(TimeSpan.FromSeconds(90))
                .Configuration.UseUpdateTruncation()
                .AuthenticateWith(AppSettings.AccessToken, AppSettings.AccessTokenSecret)
                .Statuses().Retweet(twit);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateTwit(result.AsStatus());
        }

        private void MakeFavorite(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            Twit twit = e.Argument as Twit;

            // The argument is the selected Twit, passed in by ImageFav_MouseLeftButtonUp.
            ITwitterFavoritesCreate request = CreateRequest(60).Favorites().Favorite(twit);
            TwitterResult result = request.Request();
            VerifyResult(result);
        }

        private void MakeUnFavorite(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            Twit twit = e.Argument as Twit;

            ITwitterFavoritesDestroy request = CreateRequest(60).Favorites().Unfavorite(twit);
            TwitterResult result = request.Request();
            VerifyResult(result);
        }

        private User UnFollow(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            // The argument is the target user's id as a boxed int, from UnFollow(User).
            int userId = (int)e.Argument;

            ITwitterFriendshipsDestroy request = CreateRequest(60).Friendships().Destroy(userId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateUser(result.AsUser());
        }

        private User Follow(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            int userId = (int)e.Argument;

            ITwitterFriendshipsCreate request = CreateRequest(60).Friendships().Befriend(userId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateUser(result.AsUser());
        }

        private User BlockUser(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            int userId = (int)e.Argument;

            ITwitterBlocksCreate request = CreateRequest(60).Blocking().Block(userId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return TwitHelper.CreateUser(result.AsUser());
        }

        private void SignOut(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Ends the session on the server; nothing is returned.
            ITwitterAccountEndSession request = CreateRequest(60).Account().EndSession();
            TwitterResult result = request.Request();
            VerifyResult(result);
        }

        private void SignOut()
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Signing out...");
                currentTask = "signout";
                bw.RunWorkerAsync();
            }
        }

        private TwitCollection LoadUserTimeLine(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            int userId = (int)e.Argument;

            ITwitterUserTimeline request = CreateRequest(90).Statuses().OnUserTimeline().For(userId);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToTwitCollection(result);
        }

        private TwitCollection RefreshUserTimeLine(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return null;
            }

            int userId = (int)e.Argument;

            // Since uses LastUserTimeLineID, which the usertimeline and refreshusertimeline
            // completions set from the newest item they received.
            ITwitterUserTimeline request = CreateRequest(90).Statuses().OnUserTimeline().For(userId).Since(AppSettings.LastUserTimeLineID);
            TwitterResult result = request.Request();
            VerifyResult(result);

            return ToTwitCollection(result);
        }

        private void LoadUserTimeLine(int userid)
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving user's twits...");
                currentTask = "usertimeline";
                bw.RunWorkerAsync(userid);
            }
        }

        private void RefreshUserTimeLine(int userid)
        {
            if (!bw.IsBusy)
            {
                ShowProgress("Retrieving user's twits...");
                currentTask = "refreshusertimeline";
                bw.RunWorkerAsync(userid);
            }
        }

        /// <summary>
        /// start loading animation and taskbar progress
        /// </summary>
        private void ShowProgress(string message)
        {
            // The Loading storyboard is looked up by key; without it only the status text and
            // taskbar change.
            object resource = this.TryFindResource("Loading");

            if (resource != null)
            {
                Storyboard loading = (Storyboard)resource;
                loading.Begin(this);
            }

            this.tbStatus.Text = message;
            this.tbStatus.Visibility = System.Windows.Visibility.Visible;

            // The taskbar shows an indeterminate state because no percentage is known for the
            // request.
            this.TaskbarItemInfo.ProgressValue = 0;
            this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
        }

        /// <summary>
        /// stop loading animation and taskbar progress
        /// </summary>
        private void HideProgress()
        {
            object resource = this.TryFindResource("Loading");

            if (resource != null)
            {
                Storyboard loading = (Storyboard)resource;
                loading.Stop(this);
            }

            this.tbStatus.Text = String.Empty;
            this.tbStatus.Visibility = System.Windows.Visibility.Collapsed;

            this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            this.TaskbarItemInfo.ProgressValue = 0;
        }

        // make fav/un-fav menu items mutually exclusive based on 
        // mouse click
        private void ImageFav_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Image)
            {
                // Acts on the current view's selected item. Its IsFavorited state chooses between
                // favorite and un-favorite, and a busy worker ignores the click.
                Twit selectedTwit = this.SelectedTwit;

                if (selectedTwit == null)
                {
                    return;
                }

                if (selectedTwit.IsFavorited)
                {
                    if (!bw.IsBusy)
                    {
                        ShowProgress("Un-favorite the twit...");
                        currentTask = "un-favorite";
                        bw.RunWorkerAsync(selectedTwit);
                    }
                }

                else if (!selectedTwit.IsFavorited)
                {
                    if (!bw.IsBusy)
                    {
                        ShowProgress("Favorite the twit...");
                        currentTask = "favorite";
                        bw.RunWorkerAsync(selectedTwit);
                    }
                }
            }
        }

        /// <summary>
        /// app msg
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        private void ShowMessage(string message, MessageType type)
        {
            // Each type sets its icon from a window resource when found, plus a matching tooltip;
            // a missing resource leaves the previous icon in place.
            switch (type)
            {
                case MessageType.Success:
                    {
                        object obj = this.TryFindResource("ImageSuccess");

                        if (obj != null)
                        {
                            this.imageStatus.Source = (ImageSource)obj;
                        }

                        this.imageStatus.ToolTip = "Success";
                        break;
                    }
                case MessageType.Info:
                    {
                        object obj = this.TryFindResource("ImageInfo");

                        if (obj != null)
                        {
                            this.imageStatus.Source = (ImageSource)obj;
                        }

                        this.imageStatus.ToolTip = "Info";
                        break;
                    }
                case MessageType.Warning:
                    {
                        object obj = this.TryFindResource("ImageWarning");

                        if (obj != null)
                        {
                            this.imageStatus.Source = (ImageSource)obj;
                        }

                        this.imageStatus.ToolTip = "Warning";
                        break;
                    }                
                case MessageType.Error:
                    {
                        object obj = this.TryFindResource("ImageError");

                        if (obj != null)
                        {
                            this.imageStatus.Source = (ImageSource)obj;
                        }

                        this.imageStatus.ToolTip = "Error";
                        break;
                    }
            }

            this.tbAppMsg.Text = message;
            this.imageStatus.Visibility = System.Windows.Visibility.Visible;
            this.tbAppMsg.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// app msg
        /// </summary>
        private void HideMessage()
        {
            this.imageStatus.Source = null;
            this.tbAppMsg.Text = string.Empty;
            this.imageStatus.Visibility = System.Windows.Visibility.Collapsed;
            this.tbAppMsg.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// twitter api rate limit data
        /// </summary>
        private void ShowApiRateLimitData()
        {
            // Nothing is shown until a request has succeeded. The message gives remaining calls,
            // the hourly limit and the reset time, replacing any earlier message.
            if (this.resultFromTwitter != null)
            {
                TwitterRateLimitStatus rate = this.resultFromTwitter.RateLimitStatus;
                if (rate != null)
                {
                    this.ShowMessage(String.Format("API Limit {0}/{1} calls remain. Resets at {2}",rate.RemainingHits, rate.HourlyLimit, rate.ResetTime.ToShortTimeString()), MessageType.Info);
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With minimize-on-close the close is cancelled and the window only minimizes, so the
            // app keeps running.
            if (IsMinimizeOnClose)
            {
                this.WindowState = WindowState.Minimized;
                e.Cancel = true;
                return;
            }

            // Closing for real stops the refresh timer, persists settings and starts the sign-out
            // task; Shutdown is requested right after the task starts.
            if (isSignedIn)
            {
                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer = null;
                }

                AppSettings.Save();
                SignOut();
            }

            Application.Current.Shutdown();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void expanderFriends_Expanded(object sender, RoutedEventArgs e)
        {
            // The side panel shows the signed-in user's friends, loaded once until follow or
            // unfollow clears the flag.
            if (!isFriendsLoaded)
            {
                LoadFriends(AppSettings.TwitterUserID);
            }
        }

        private void ContextMenuMention_Click(object sender, RoutedEventArgs e)
        {
            Twit selectedTwit = this.SelectedTwit;

            if (selectedTwit == null)
            {
                return;
            }

            MentionUser(selectedTwit.User.ScreenName);
        }

        private void MentionUser(string screenName)
        {
            // Replaces any draft with the mention and a trailing space. The KeyUp call refreshes
            // the counter and button; passing null skips its header reset.
            this.txtStatus.Text = "@" + screenName + " ";
            txtStatus_KeyUp(null, null);

            this.gbStatusUpdate.Header = "What's happening?";
            this.btnUpdateStatus.Content = "Update";

            // From the Profile tab the view moves to Recent, where the status box is, but only
            // when the window is active.
            if (this.CurrentView == View.Profile && this.IsActive)
            {
                this.CurrentView = View.Recent;
            }

            this.txtStatus.CaretIndex = this.txtStatus.Text.Length;
            this.txtStatus.Focus();
        }

        private void ContextMenuProfile_Click(object sender, RoutedEventArgs e)
        {
            Twit selectedTwit = this.SelectedTwit;

            if (selectedTwit != null)
            {
                InitializeProfile(selectedTwit.User);
            }
        }

        /// <summary>
        /// show a user's profile and load the user's timeline
        /// </summary>
        private void InitializeProfile(User user)
        {
            // Ignored while the worker is busy, so the profile list is never cleared without a
            // load to refill it.
            if (user == null || bw.IsBusy)
            {
                return;
            }

            // Order: clear the list, fill the details (which sets currentUserID), reset the lazy
            // panels, then load the timeline and switch to the Profile tab.
            userTwits.Clear();
            SetProfile(user);

            isProfileFriendsLoaded = false;
            isProfileFollowersLoaded = false;

            this.expanderProfileFriends.Header = "Following " + user.FriendsCount.ToString();
            this.expanderProfileFollowers.Header = "Followers " + user.FollowersCount.ToString();

            this.expanderProfileFriends.IsExpanded = false;
            this.expanderProfileFollowers.IsExpanded = false;

            this.lbProfileFriends.ItemsSource = null;
            this.lbProfileFollowers.ItemsSource = null;

            // The panels stay disabled until the usertimeline completion enables them for another
            // user's profile.
            this.expanderProfileFriends.IsEnabled = false;
            this.expanderProfileFollowers.IsEnabled = false;

            LoadUserTimeLine(user.Id);

            this.CurrentView = View.Profile;
        }

        private void ContextMenuReply_Click(object sender, RoutedEventArgs e)
        {
            CreateReply(this.SelectedTwit);
        }

        private void CreateReply(Twit twit)
        {
            if (twit == null)
            {
                return;
            }

            this.txtStatus.Text = "@" + twit.User.ScreenName + " ";
            txtStatus_KeyUp(null, null);

            this.btnUpdateStatus.Content = "Reply";
            this.gbStatusUpdate.Header = "Reply to " + twit.User.ScreenName + ":";

            if (this.CurrentView == View.Profile && this.IsActive)
            {
                this.CurrentView = View.Recent;
            }

            this.txtStatus.CaretIndex = this.txtStatus.Text.Length;
            this.txtStatus.Focus();

            // The reply target is stored last; PostStatus reads it together with isReplyMessage
            // when the post is sent.
            twitToReply = twit;
            isReplyMessage = true;
        }

        private void ContextMenuRetwit_Click(object sender, RoutedEventArgs e)
        {
            ReTwit(this.SelectedTwit);
        }

        private void ReTwit(Twit twit)
        {
            // Yes is the default button, and a null item is dropped after the question is
            // answered.
            MessageBoxResult answer = MessageBox.Show("Retwit to your followers?", "Retwit?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (answer != MessageBoxResult.Yes || twit == null)
            {
                return;
            }

            if (!bw.IsBusy)
            {
                ShowProgress("Retwiting...");
                currentTask = "retwit";
                bw.RunWorkerAsync(twit);
            }
        }

        private void ContextMenuBlock_Click(object sender, RoutedEventArgs e)
        {
            Twit selectedTwit = this.SelectedTwit;

            if (selectedTwit != null)
            {
                BlockUser(selectedTwit.User);
            }
        }

        private void BlockUser(User user)
        {
            if (user == null)
            {
                return;
            }

            // No is the default answer for blocking.
            MessageBoxResult answer = MessageBox.Show("Are you sure to Block " + user.ScreenName + "?", "Block user?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (answer == MessageBoxResult.Yes && !bw.IsBusy)
            {
                ShowProgress("Blocking user...");
                currentTask = "block";
                bw.RunWorkerAsync(user.Id);
            }
        }

        /// <summary>
        /// fill the profile tab with the user's details
        /// </summary>
        private void SetProfile(User user)
        {
            if (user == null)
            {
                return;
            }

            // Sets currentUserID, which the profile panels, refresh and the own-post checks read.
            currentUserID = user.Id;

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.DecodePixelWidth = 75;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(user.ProfileImageUrl, UriKind.RelativeOrAbsolute);
            image.EndInit();

            this.imageProfile.Source = image;
            this.imageProfile.ToolTip = user.Name;

            this.tbProfileSN.Text = user.ScreenName;
            this.tbName.Text = user.Name;
            this.tbLocation.Text = user.Location;

            this.hlWeb.Inlines.Clear();

            if (!String.IsNullOrWhiteSpace(user.Url))
            {
                this.hlWeb.Inlines.Add(user.Url);
                this.hlWeb.NavigateUri = new Uri(user.Url, UriKind.RelativeOrAbsolute);
                this.hlWeb.ToolTip = user.Url;
                // Removing before adding keeps exactly one handler when the same link control is
                // filled for several profiles in turn.
                this.hlWeb.Click -= new RoutedEventHandler(HyperLink_Click);
                this.hlWeb.Click += new RoutedEventHandler(HyperLink_Click);
            }

            this.tbBio.Text = user.Description;

            // The own profile shows a marker instead of follow controls.
            if (user.Id == AppSettings.TwitterUserID)
            {
                this.imgFollowing.Visibility = System.Windows.Visibility.Collapsed;
                this.tbFollowing.Text = "That's you!";
                this.spIsFollowing.Visibility = System.Windows.Visibility.Visible;
                this.btnFollow.Visibility = System.Windows.Visibility.Collapsed;
                this.menuOptionsProfile.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (listFriends == null)
            {
                return;
            }

            // A followed user gets the following marker and the unfollow menu; any other user
            // apart from the account itself gets the follow button, with the user stored in its
            // Tag for btnFollow_Click.
            if (listFriends.Contains(user.Id))
            {
                this.menuOptionsProfile.Visibility = System.Windows.Visibility.Visible;
                this.imgFollowing.Visibility = System.Windows.Visibility.Visible;
                this.tbFollowing.Text = "Following";
                this.spIsFollowing.Visibility = System.Windows.Visibility.Visible;
                this.menuUnFollowProfile.Visibility = System.Windows.Visibility.Visible;
                this.btnFollow.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (user.Id != AppSettings.TwitterUserID)
            {
                this.spIsFollowing.Visibility = System.Windows.Visibility.Collapsed;
                this.btnFollow.Tag = user;
                this.btnFollow.Visibility = System.Windows.Visibility.Visible;
                this.menuUnFollowProfile.Visibility = System.Windows.Visibility.Collapsed;
                this.menuOptionsProfile.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void expanderFollowers_Expanded(object sender, RoutedEventArgs e)
        {
            if (!isFollowersLoaded)
            {
                LoadFollowers(AppSettings.TwitterUserID);
            }
        }

        private void imgFriendsProfile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked image carries its User in Tag; images without one are ignored.
            if (e.OriginalSource is Image)
            {
                Image image = e.OriginalSource as Image;

                if (image != null && image.Tag != null)
                {
                    InitializeProfile(image.Tag as User);
                }
            }
        }

        private void expanderProfileFriends_Expanded(object sender, RoutedEventArgs e)
        {
            if (!isProfileFriendsLoaded)
            {
                // Loads the shown profile's friends once per profile; InitializeProfile clears the
                // flag.
                LoadProfileFriends(currentUserID);
            }
        }

        private void expanderProfileFollowers_Expanded(object sender, RoutedEventArgs e)
        {
            if (!isProfileFollowersLoaded)
            {
                LoadProfileFollowers(currentUserID);
            }
        }

        private void thumbrefresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        private void thumbSignout_Click(object sender, EventArgs e)
        {
            SignOutandQuit();
        }

        /// <summary>
        /// Sign-out starts only when signed in, and Shutdown follows at once.
        /// </summary>
        private void SignOutandQuit()
        {
            if (isSignedIn)
            {
                SignOut();
            }

            Application.Current.Shutdown();
        }

        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }

            // Depth-first search: each child is tested before its own subtree and the first match
            // in that order is returned; null when nothing in the tree matches.
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(obj); index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, index);

                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }

                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }

        private void btnFollow_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the User placed there by SetProfile or the unfollow completion; without it
            // there is nobody to follow.
            if (this.btnFollow.Tag == null)
            {
                return;
            }

            User user = this.btnFollow.Tag as User;

            MessageBoxResult answer = MessageBox.Show("Is it ok to follow " + user.ScreenName + "?", "Follow user?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (answer == MessageBoxResult.Yes && !bw.IsBusy)
            {
                ShowProgress("Following user...");
                currentTask = "follow";
                bw.RunWorkerAsync(user.Id);
            }
        }

        private void ContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteTwit(this.SelectedTwit);
        }

        private void DeleteTwit(Twit twit)
        {
            MessageBoxResult answer = MessageBox.Show("Are you sure to delete this twit?", "Delete twit?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (answer != MessageBoxResult.Yes || twit == null)
            {
                return;
            }

            // Only the account's own posts can be deleted; others are ignored without a message.
            if (twit.User.Id == AppSettings.TwitterUserID && !bw.IsBusy)
            {
                ShowProgress("Deleting twit...");
                currentTask = "deletetwit";
                bw.RunWorkerAsync(twit.Id);

                // The item leaves the lists as soon as the request starts, without waiting for its
                // result. It is looked up in the home list first and only then in replies, and it
                // is removed from the profile list as well.
                if (twits.Contains(twit))
                {
                    twits.Remove(twit);
                }
                else if (replies.Contains(twit))
                {
                    replies.Remove(twit);
                }

                if (userTwits.Contains(twit))
                {
                    userTwits.Remove(twit);
                }
            }
        }

        private void ContextMenuDeleteMessage_Click(object sender, RoutedEventArgs e)
        {
            DeleteMessage();
        }

        private void DeleteMessage()
        {
            MessageBoxResult answer = MessageBox.Show("Are you sure to delete selected message?", "Delete message?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (answer != MessageBoxResult.Yes)
            {
                return;
            }

            // Works on the messages list's selection directly; the message is removed locally once
            // the request starts.
            DirectMessage message = this.lbMessageTimeLine.SelectedItem as DirectMessage;

            if (message == null)
            {
                return;
            }

            if (!bw.IsBusy)
            {
                ShowProgress("Deleting message...");
                currentTask = "deletemessage";
                bw.RunWorkerAsync(message.Id);

                if (messages.Contains(message))
                {
                    messages.Remove(message);
                }
            }
        }

        private void ContextMenuUnFollow_Click(object sender, RoutedEventArgs e)
        {
            Twit selectedTwit = this.SelectedTwit;

            if (selectedTwit != null)
            {
                UnFollow(selectedTwit.User);
            }
        }

        private void UnFollow(User user)
        {
            if (user == null)
            {
                return;
            }

            MessageBoxResult answer = MessageBox.Show("Are you sure to unfollow " + user.ScreenName + "?", "Unfollow user?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (answer == MessageBoxResult.Yes && !bw.IsBusy)
            {
                ShowProgress("Unfollowing user...");
                currentTask = "unfollow";
                bw.RunWorkerAsync(user.Id);
            }
        }

        private void TabsTwits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the list boxes inside the tabs, so only changes of
            // the tab control itself start a load.
            if (e.OriginalSource != this.TabsTwits)
            {
                return;
            }

            if (this.CurrentView == View.Replies)
            {
                // Replies and messages load on the first visit after sign-in; later visits rely on
                // Refresh.
                if (!isRepliesRetrieved && isSignedIn)
                {
                    RetrieveReplies();
                }
            }
            else if (this.CurrentView == View.Messages)
            {
                if (!isMessagesRetrieved && isSignedIn)
                {
                    RetrieveMessages();
                }
            }
        }

        /// <summary>
        /// show only the context menu items that apply to the selected twit
        /// </summary>
        private void ManageContextMenu(object sender)
        {
            // Shows or hides menu items by their fixed positions in each list's context menu:
            // positions 1 to 7 on the home and reply lists, 0 to 3 on the profile list. The
            // Messages view matches neither branch, so its menu is left as it is.
            ListBox timeline = (ListBox)sender;

            if (timeline == null || timeline.SelectedItem == null)
            {
                return;
            }

            ItemCollection items = timeline.ContextMenu.Items;

            if (this.CurrentView == View.Recent || this.CurrentView == View.Replies)
            {
                Twit twit = (Twit)timeline.SelectedItem;

                if (twit == null)
                {
                    return;
                }

                MenuItem replyItem = (MenuItem)items.GetItemAt(1);
                MenuItem replyAllItem = (MenuItem)items.GetItemAt(2);
                MenuItem retwitItem = (MenuItem)items.GetItemAt(3);
                MenuItem mentionItem = (MenuItem)items.GetItemAt(4);
                MenuItem unfollowItem = (MenuItem)items.GetItemAt(5);
                MenuItem blockItem = (MenuItem)items.GetItemAt(6);
                MenuItem deleteItem = (MenuItem)items.GetItemAt(7);

                // Own posts can only be deleted. Other posts offer reply, retweet, mention,
                // unfollow and block, with reply-all only when the post mentions someone.
                if (twit.User.Id == AppSettings.TwitterUserID)
                {
                    replyItem.Visibility = System.Windows.Visibility.Collapsed;
                    replyAllItem.Visibility = System.Windows.Visibility.Collapsed;
                    retwitItem.Visibility = System.Windows.Visibility.Collapsed;
                    mentionItem.Visibility = System.Windows.Visibility.Collapsed;
                    unfollowItem.Visibility = System.Windows.Visibility.Collapsed;
                    blockItem.Visibility = System.Windows.Visibility.Collapsed;
                    deleteItem.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    replyItem.Visibility = System.Windows.Visibility.Visible;
                    replyAllItem.Visibility = twit.Mentions.Count() > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    retwitItem.Visibility = System.Windows.Visibility.Visible;
                    mentionItem.Visibility = System.Windows.Visibility.Visible;
                    // replies can't be unfollowed from the context menu
                    unfollowItem.Visibility = this.CurrentView == View.Replies ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    blockItem.Visibility = System.Windows.Visibility.Visible;
                    deleteItem.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (this.CurrentView == View.Profile)
            {
                Twit twit = (Twit)timeline.SelectedItem;

                if (twit == null)
                {
                    return;
                }

                MenuItem replyItem = (MenuItem)items.GetItemAt(0);
                MenuItem replyAllItem = (MenuItem)items.GetItemAt(1);
                MenuItem retwitItem = (MenuItem)items.GetItemAt(2);
                MenuItem deleteItem = (MenuItem)items.GetItemAt(3);

                if (twit.User.Id == AppSettings.TwitterUserID)
                {
                    replyItem.Visibility = System.Windows.Visibility.Collapsed;
                    replyAllItem.Visibility = System.Windows.Visibility.Collapsed;
                    retwitItem.Visibility = System.Windows.Visibility.Collapsed;
                    deleteItem.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    replyItem.Visibility = System.Windows.Visibility.Visible;
                    replyAllItem.Visibility = twit.Mentions.Count() > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    retwitItem.Visibility = System.Windows.Visibility.Visible;
                    deleteItem.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void lbRecentTimeLine_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ManageContextMenu(sender);
        }

        private void lbUserTimeLine_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ManageContextMenu(sender);
        }

        /// <summary>
        /// update remaining character count and the update button state
        /// </summary>
        private void txtStatus_KeyUp(object sender, KeyEventArgs e)
        {
            // The remaining count is 140 minus the length. Example: 135 characters show 5 in red,
            // being past 130, with the button enabled; 141 show -1 and disable it, as does an
            // empty box.
            int length = this.txtStatus.Text.Length;

            this.lblCharCount.Content = 140 - length;
            this.btnUpdateStatus.IsEnabled = length >= 1 && length <= 140;

            if (length > 130)
            {
                this.lblCharCount.Foreground = Brushes.Red;
            }
            else
            {
                this.lblCharCount.Foreground = new BrushConverter().ConvertFromString("#FFB5B5B5") as Brush;
            }

            // Deleting text by key returns the box to plain update mode; callers passing null keep
            // the current mode.
            if (e != null && (e.Key == Key.Delete || e.Key == Key.Back))
            {
                this.gbStatusUpdate.Header = "What's happening?";
                this.btnUpdateStatus.Content = "Update";
            }
        }

        private void txtStatus_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reuses the KeyUp logic for every text change, including pasting and changes made in
            // code.
            txtStatus_KeyUp(sender, null);
        }

        /// <summary>
        /// Selects the first item, forces layout so its container exists, then scrolls to it; as a
        /// side effect the list's selection changes.
        /// </summary>
        private void ScrollListBoxItemToTop(ListBox timeline)
        {
            if (timeline.Items.Count > 0)
            {
                timeline.SelectedIndex = 0;
                this.UpdateLayout();
                timeline.ScrollIntoView(timeline.SelectedItem);
            }
        }

        private void ContextMenuReplyAll_Click(object sender, RoutedEventArgs e)
        {
            CreateReplyAll(this.SelectedTwit);
        }

        private void CreateReplyAll(Twit twit)
        {
            if (twit == null)
            {
                return;
            }

            // Recipients are everyone mentioned plus the author, minus the account's own screen
            // name; a name is skipped when "@" plus that name already appears anywhere in the text
            // built so far.
            List<string> screenNames = twit.Mentions.ToList();
            screenNames.Add(twit.User.ScreenName);

            this.txtStatus.Clear();

            foreach (string screenName in screenNames)
            {
                if (AppSettings.AccessTokenName != screenName && !this.txtStatus.Text.Contains("@" + screenName))
                {
                    this.txtStatus.AppendText("@" + screenName + " ");
                }
            }

            if (this.CurrentView == View.Profile && this.IsActive)
            {
                this.CurrentView = View.Recent;
            }

            this.txtStatus.CaretIndex = this.txtStatus.Text.Length;
            this.txtStatus.Focus();

            // The reply target is stored so PostStatus sends the text as a reply to this item.
            isReplyMessage = true;
            twitToReply = twit;
        }

        private void txtStatus_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void lbReplyTimeLine_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ManageContextMenu(sender);
        }

        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!isSignedIn)
            {
                return;
            }

            // The old interval is kept so the timer restarts only when the value actually changed.
            int previousInterval = this.RefreshInterval;

            this.IsAlwaysOnTop = this.chkTop.IsChecked.Value;
            this.IsMinimizeOnClose = this.chkCloseMinimize.IsChecked.Value;
            this.IsNotify = this.chkNotify.IsChecked.Value;
            this.IsPlaySounds = this.chkPlaySounds.IsChecked.Value;
            this.RefreshInterval = (int)this.sliderRefreshInterval.Value;

            AppSettings.Save();

            // Stopping, changing Interval and starting again makes the next refresh a full new
            // interval from now.
            if (this.RefreshInterval != previousInterval && refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer.Interval = new TimeSpan(0, this.RefreshInterval, 0);
                refreshTimer.Start();
            }

            this.Topmost = IsAlwaysOnTop;

            ShowMessage("Settings Updated.", MessageType.Success);
        }

        private void btnCancelSettings_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only leaves the Settings tab; the check boxes keep whatever was changed until
            // the next save.
            if (this.IsActive)
            {
                this.CurrentView = View.Recent;
            }
        }

        private void lbMessageTimeLine_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ManageContextMenu(sender);
        }

        private void Notify(TwitCollection newTwits)
        {
            // Shows a notification window listing the new items; the overload without arguments is
            // used after posting.
            NewTwitsWindow notification = new NewTwitsWindow(newTwits);
            notification.Show();
        }

        private void Notify()
        {
            NewTwitsWindow notification = new NewTwitsWindow();
            notification.Show();
        }

        private void PlaySound()
        {
            SystemSounds.Asterisk.Play();
        }

        private void imgSignOut_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The OriginalSource checks make these image handlers react only to clicks on the
            // image itself.
            if (e.OriginalSource == this.imgSignOut)
            {
                SignOutandQuit();
            }
        }

        private void imgRefresh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == this.imgRefresh)
            {
                Refresh();
            }
        }

        private void imgRetry_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == this.imgRetry)
            {
                HideMessage();
                Signin();
            }
        }

        /// <summary>
        /// refresh the timeline of the current view
        /// </summary>
        private void Refresh()
        {
            // Refresh applies to the current view: replies, messages and profile use their own
            // since-ids, while Recent and Settings fall through to the home check.
            if (!isSignedIn)
            {
                return;
            }

            switch (this.CurrentView)
            {
                case View.Replies:
                    RefreshReplies();
                    break;
                case View.Messages:
                    RefreshMessages();
                    break;
                case View.Profile:
                    RefreshUserTimeLine(currentUserID);
                    break;
                default:
                    // After a manual home check the timer restarts, so the next automatic check
                    // comes a full interval later.
                    CheckForNewTwits(null, null);

                    if (refreshTimer != null)
                    {
                        refreshTimer.Stop();
                        refreshTimer.Start();
                    }

                    break;
            }
        }

        private void menuHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help address stored in settings through the shell.
            Process.Start(AppSettings.OnlineHelpUrl);
        }

        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.Owner = this;
            about.ShowDialog();
        }

        /// <summary>
        /// Clears the new mark and recomputes the relative time of every item already in the list,
        /// before freshly fetched items are added.
        /// </summary>
        private void UpdateExistingTwits(TwitCollection oldtwits)
        {
            foreach (Twit twit in oldtwits)
            {
                twit.IsNew = false;
                twit.UpdateRelativeTime();
            }
        }
    }
}
