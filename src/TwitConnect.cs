using System;
using System.Linq;
using TweetSharp.Model;
using TweetSharp;
using TweetSharp.Fluent;

namespace MyTwits
{
	/// <summary>
	/// Holds the OAuth token pair and the signed-in user; the timeline getters route every timeline
	/// type through one of the GetTimeLine overloads.
	/// </summary>
	public class TwitConnect
	{
		private string username;
		private string password;
		private string oauthtoken;
		private string oauthsecret;
		private TwitterClientInfo client;
		private TwitterUser currentSignedInUser;
		public TwitterUser CurrentSignedInUser
		{
			get
			{
				return currentSignedInUser;
			}
			set { currentSignedInUser = value; }
		}

		/// <summary>
		/// Return user name of the current signed user.
		/// </summary>
		public string UserName
		{
			// Returns an empty string rather than null when nobody is signed in, so bindings can
			// use it directly.
			get
			{
				if (null != currentSignedInUser)
				{
					return currentSignedInUser.Name;
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// Default constructor
		/// </summary>
		public TwitConnect()
		{ }

        public TwitConnect(string oauthtoken, string oauthsecret)
        {
            this.oauthtoken = oauthtoken;
			this.oauthsecret = oauthsecret;
        }

		/// <summary>
		/// Retrieves twits from the home timeline
		/// </summary>
		/// <returns>TwitCollection</returns>
		public TwitCollection GetHomeTimeLine()
		{
			return GetTimeLine(TwitConnect.Timeline.Home);
		}

		/// <summary>
		/// Retrieves twits from the home timeline
		/// </summary>
		/// <returns>TwitCollection</returns>
		public TwitCollection GetHomeTimeLine(string criteria)
		{
			return GetTimeLine(TwitConnect.Timeline.Home, criteria);
		}

		/// <summary>
		/// Retreives twits from the friends timeline
		/// </summary>
		public TwitCollection GetFriendsTimeLine()
		{
			return GetTimeLine(TwitConnect.Timeline.Friends);
		}

		/// <summary>
		/// Retreives twits from the friends timeline
		/// </summary>
		public TwitCollection GetFriendsTimeLine(string criteria)
		{
			return GetTimeLine(TwitConnect.Timeline.Friends, criteria);
		}

		/// <summary>
		/// Retrieves twits from the user timeline
		/// </summary>
		public TwitCollection GetUserTimeLine(string userid)
		{
			return GetTimeLine(TwitConnect.Timeline.User, string.Empty, userid);
		}

		/// <summary>
		/// Each overload fetches the timeline with the token pair given to the constructor and keeps
		/// the service's order, newest first; a refused request throws with the service's message.
		/// </summary>
		private TwitCollection GetTimeLine(TwitConnect.Timeline timelinetype)
		{
			return GetTimeLine(timelinetype, string.Empty);
		}

		private TwitCollection GetTimeLine(TwitConnect.Timeline timelinetype, string criteria)
		{
			return GetTimeLine(timelinetype, criteria, string.Empty);
		}

		private TwitCollection GetTimeLine(TwitConnect.Timeline timelinetype, string criteria, string userid)
		{
			ITwitterStatuses statuses = FluentTwitter.CreateRequest(client).AuthenticateWith(oauthtoken, oauthsecret).Statuses();
			TwitterResult result;
			switch (timelinetype)
			{
				case TwitConnect.Timeline.Friends:
					result = statuses.OnFriendsTimeline().Request();
					break;
				case TwitConnect.Timeline.User:
					result = statuses.OnUserTimeline().For(int.Parse(userid)).Request();
					break;
				default:
					result = statuses.OnHomeTimeline().Request();
					break;
			}
			if (result.IsNetworkError || result.IsTwitterError || result.IsFailWhale)
			{
				throw new Exception(result.Exception.Message);
			}

			TwitCollection twits = new TwitCollection();
			foreach (TwitterStatus status in result.AsStatuses())
			{
				Twit twit = TwitHelper.CreateTwit(status);
				// An empty criteria keeps every twit; otherwise the text must contain it, case ignored.
				if (string.IsNullOrEmpty(criteria) || twit.Text.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					twits.Add(twit);
				}
			}
			return twits;
		}

		public enum Timeline
		{
			Public,
			Home,
			Friends,
			User,
			Replies,
			DirectMessages
		}
	}
}
