// Stand-in for the TweetSharp library and the Twitter service it talks to: the models that
// requests return. Only the members that MyTwits calls are here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace TweetSharp
{
    /// <summary>
    /// Names the client application; statuses it posts get a source link to it.
    /// </summary>
    public class TwitterClientInfo
    {
        public string ClientName { get; set; }
        public string ClientUrl { get; set; }
        public string ClientVersion { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
    }
}

namespace TweetSharp.Model
{
    /// <summary>
    /// The change notice that the models share; MyTwits' subclasses raise it.
    /// </summary>
    [Serializable]
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [Serializable]
    public class TwitterStatus : PropertyChangedBase
    {
        private const string MentionPattern = @"(?<![\w&])@(\w+)";
        private const string HashtagPattern = @"(?<![\w&])#(\w+)";
        private const string LinkPattern = @"\b(?:https?|ftp)://[^\s<>""]+";

        public DateTime CreatedDate { get; set; }
        public long Id { get; set; }
        public string InReplyToScreenName { get; set; }
        public long? InReplyToStatusId { get; set; }
        public int? InReplyToUserId { get; set; }
        public bool IsFavorited { get; set; }
        public bool IsTruncated { get; set; }
        public string Location { get; set; }
        public TwitterStatus RetweetedStatus { get; set; }
        public string Source { get; set; }
        public string Text { get; set; }
        public TwitterUser User { get; set; }

        /// <summary>
        /// Screen names named with @ in the text, without the @.
        /// </summary>
        public IEnumerable<string> TextMentions
        {
            get { return Words(MentionPattern); }
        }

        public IEnumerable<string> TextHashtags
        {
            get { return Words(HashtagPattern); }
        }

        public IEnumerable<Uri> TextLinks
        {
            get
            {
                return Regex.Matches(Text ?? string.Empty, LinkPattern).Cast<Match>()
                    .Where(m => Uri.IsWellFormedUriString(m.Value, UriKind.Absolute)).Select(m => new Uri(m.Value)).ToList();
            }
        }

        /// <summary>
        /// The text with its links, @names and #tags made into anchors.
        /// </summary>
        public string TextHtml
        {
            get
            {
                string html = Regex.Replace(Text ?? string.Empty, LinkPattern, "<a href=\"$0\">$0</a>");
                html = Regex.Replace(html, MentionPattern, "<a href=\"http://twitter.com/$1\">@$1</a>");
                return Regex.Replace(html, HashtagPattern, "<a href=\"http://search.twitter.com/search?q=%23$1\">#$1</a>");
            }
        }

        private IEnumerable<string> Words(string pattern)
        {
            return Regex.Matches(Text ?? string.Empty, pattern).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }
    }

    [Serializable]
    public class TwitterUser : PropertyChangedBase
    {
        public DateTime CreatedDate { get; set; }
        public string Description { get; set; }
        public int FavouritesCount { get; set; }
        public int FollowersCount { get; set; }
        public int FriendsCount { get; set; }
        public int Id { get; set; }
        public bool IsGeoEnabled { get; set; }
        public bool IsProfileBackgroundTiled { get; set; }
        public bool IsProtected { get; set; }
        public bool IsVerified { get; set; }
        public string Language { get; set; }
        public string Location { get; set; }
        public string Name { get; set; }
        public string ProfileBackgroundColor { get; set; }
        public string ProfileBackgroundImageUrl { get; set; }
        public string ProfileImageUrl { get; set; }
        public string ProfileLinkColor { get; set; }
        public string ProfileSidebarBorderColor { get; set; }
        public string ProfileSidebarFillColor { get; set; }
        public string ProfileTextColor { get; set; }
        public string ScreenName { get; set; }
        /// <summary>
        /// The user's newest status; its own User is left out.
        /// </summary>
        public TwitterStatus Status { get; set; }
        public int StatusesCount { get; set; }
        public string TimeZone { get; set; }
        public string Url { get; set; }
        public string UtcOffset { get; set; }
    }

    [Serializable]
    public class TwitterDirectMessage : PropertyChangedBase
    {
        public DateTime CreatedDate { get; set; }
        public long Id { get; set; }
        public TwitterUser Recipient { get; set; }
        public int RecipientId { get; set; }
        public string RecipientScreenName { get; set; }
        public TwitterUser Sender { get; set; }
        public int SenderId { get; set; }
        public string SenderScreenName { get; set; }
        public string Text { get; set; }
    }

    public class OAuthToken
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public string ScreenName { get; set; }
    }

    public class TwitterRateLimitStatus
    {
        public int HourlyLimit { get; set; }
        public int RemainingHits { get; set; }
        public DateTime ResetTime { get; set; }
    }

    /// <summary>
    /// The stand-in has no URL shortening service: a request that names one leaves its URLs as
    /// they are.
    /// </summary>
    public enum ShortenUrlServiceProvider
    {
    }

    /// <summary>
    /// What a request gave back: a value to read with the As... methods, or the error flags and
    /// the Exception that carries the service's message.
    /// </summary>
    public class TwitterResult
    {
        internal object Value { get; set; }

        /// <summary>
        /// In this stub it is set when the data file can't be read, written or parsed, not when a
        /// network request fails as in the real library.
        /// </summary>
        public bool IsNetworkError { get; internal set; }
        public bool IsTwitterError { get; internal set; }
        /// <summary>
        /// This stub never sets it, so it stays false. In the real library it marks Twitter's
        /// over-capacity error page.
        /// </summary>
        public bool IsFailWhale { get; internal set; }
        public Exception Exception { get; internal set; }
        public TwitterRateLimitStatus RateLimitStatus { get; internal set; }

        public OAuthToken AsToken()
        {
            return Value as OAuthToken;
        }

        public TwitterUser AsUser()
        {
            return Value as TwitterUser;
        }

        public IEnumerable<TwitterUser> AsUsers()
        {
            return Value as IEnumerable<TwitterUser>;
        }

        public TwitterStatus AsStatus()
        {
            return Value as TwitterStatus;
        }

        public IEnumerable<TwitterStatus> AsStatuses()
        {
            return Value as IEnumerable<TwitterStatus>;
        }

        public TwitterDirectMessage AsDirectMessage()
        {
            return Value as TwitterDirectMessage;
        }

        public IEnumerable<TwitterDirectMessage> AsDirectMessages()
        {
            return Value as IEnumerable<TwitterDirectMessage>;
        }
    }
}
