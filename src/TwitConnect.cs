using System.Linq;
using TweetSharp.Model;
using TweetSharp;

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
		/// Each overload currently returns a new, empty collection, so callers get zero twits and
		/// never null.
		/// </summary>
		private TwitCollection GetTimeLine(TwitConnect.Timeline timelinetype)
		{
            TwitCollection result = new TwitCollection();
            return result;
		}

		private TwitCollection GetTimeLine(TwitConnect.Timeline timelinetype, string criteria)
		{

            TwitCollection result = new TwitCollection();
            return result;
		}

		private TwitCollection GetTimeLine(TwitConnect.Timeline timelinetype, string criteria, string userid)
		{

            TwitCollection result = new TwitCollection();
            return result;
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
