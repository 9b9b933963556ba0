// Stand-in for the TweetSharp library and the Twitter service it talks to: the fluent request
// builder. Each chained call names the service call and its parameters; Request() hands the
// request to TwitterService, which does the service's work.
using System;
using TweetSharp.Model;

namespace TweetSharp.Fluent
{
    public abstract class FluentBase<T>
    {
        /// <summary>
        /// The client info of requests that are created without one.
        /// </summary>
        protected static TwitterClientInfo DefaultClientInfo { get; private set; }

        public static void SetClientInfo(TwitterClientInfo info)
        {
            DefaultClientInfo = info;
        }
    }

    public interface ITwitterRequest
    {
        TwitterResult Request();
    }

    public interface IFluentTwitter : ITwitterRequest
    {
        IFluentTwitterConfiguration Configuration { get; }
        IFluentTwitterAuthentication Authentication { get; }
        IFluentTwitter AuthenticateWith(string token, string tokenSecret);
        ITwitterAccount Account();
        ITwitterStatuses Statuses();
        ITwitterFavorites Favorites();
        ITwitterFriendships Friendships();
        ITwitterBlocking Blocking();
        ITwitterUsers Users();
        ITwitterDirectMessages DirectMessages();
    }

    public interface IFluentTwitterConfiguration
    {
        IFluentTwitter TimeoutAfter(TimeSpan timeout);
        IFluentTwitter UseGzipCompression();
        IFluentTwitter UseUrlShortening(ShortenUrlServiceProvider provider);
        IFluentTwitter UseUpdateTruncation();
    }

    public interface IFluentTwitterAuthentication
    {
        ITwitterRequest GetRequestToken();
        ITwitterRequest AuthorizeDesktop(string token);
        ITwitterRequest GetAccessToken(string token, string pin);
    }

    public interface ITwitterAccount
    {
        ITwitterAccountVerifyCredentials VerifyCredentials();
        ITwitterAccountEndSession EndSession();
    }

    public interface ITwitterAccountVerifyCredentials : ITwitterRequest { }
    public interface ITwitterAccountEndSession : ITwitterRequest { }

    public interface ITwitterStatuses
    {
        ITwitterHomeTimeline OnHomeTimeline();
        ITwitterFriendsTimeline OnFriendsTimeline();
        ITwitterStatusMentions Mentions();
        ITwitterUserTimeline OnUserTimeline();
        ITwitterStatusUpdate Update(string text);
        ITwitterStatusUpdate Retweet(TwitterStatus status);
        ITwitterStatusDestroy Destroy(long id);
    }

    public interface ITwitterHomeTimeline : ITwitterRequest
    {
        ITwitterHomeTimeline Take(int count);
        ITwitterHomeTimeline Since(long id);
    }

    public interface ITwitterFriendsTimeline : ITwitterRequest { }

    public interface ITwitterStatusMentions : ITwitterRequest
    {
        ITwitterStatusMentions Since(long id);
    }

    public interface ITwitterUserTimeline : ITwitterRequest
    {
        ITwitterUserTimeline For(int userId);
        ITwitterUserTimeline Since(long id);
    }

    public interface ITwitterStatusUpdate : ITwitterRequest
    {
        ITwitterStatusUpdate InReplyToStatus(TwitterStatus status);
    }

    public interface ITwitterStatusDestroy : ITwitterRequest { }

    public interface ITwitterFavorites
    {
        ITwitterFavoritesCreate Favorite(TwitterStatus status);
        ITwitterFavoritesDestroy Unfavorite(TwitterStatus status);
    }

    public interface ITwitterFavoritesCreate : ITwitterRequest { }
    public interface ITwitterFavoritesDestroy : ITwitterRequest { }

    public interface ITwitterFriendships
    {
        ITwitterFriendshipsCreate Befriend(int userId);
        ITwitterFriendshipsDestroy Destroy(int userId);
    }

    public interface ITwitterFriendshipsCreate : ITwitterRequest { }
    public interface ITwitterFriendshipsDestroy : ITwitterRequest { }

    public interface ITwitterBlocking
    {
        ITwitterBlocksCreate Block(int userId);
    }

    public interface ITwitterBlocksCreate : ITwitterRequest { }

    public interface ITwitterUsers
    {
        ITwitterUserFriends GetFriends();
        ITwitterUserFollowers GetFollowers();
    }

    public interface ITwitterUserFriends : ITwitterRequest
    {
        ITwitterUserFriends For(int userId);
    }

    public interface ITwitterUserFollowers : ITwitterRequest
    {
        ITwitterUserFollowers For(int userId);
    }

    public interface ITwitterDirectMessages
    {
        ITwitterDirectMessagesReceived Received();
        ITwitterDirectMessagesDestroy Destroy(long id);
    }

    public interface ITwitterDirectMessagesReceived : ITwitterRequest
    {
        ITwitterDirectMessagesReceived Since(long id);
    }

    public interface ITwitterDirectMessagesDestroy : ITwitterRequest { }

    /// <summary>
    /// One request: every chained call records the service call (Path) or a parameter on this
    /// same object, so Request() may be called on any link of the chain.
    /// </summary>
    public class FluentTwitter : FluentBase<TwitterResult>, IFluentTwitter, IFluentTwitterConfiguration,
        IFluentTwitterAuthentication, ITwitterAccount, ITwitterAccountVerifyCredentials, ITwitterAccountEndSession,
        ITwitterStatuses, ITwitterHomeTimeline, ITwitterFriendsTimeline, ITwitterStatusMentions, ITwitterUserTimeline,
        ITwitterStatusUpdate, ITwitterStatusDestroy, ITwitterFavorites, ITwitterFavoritesCreate, ITwitterFavoritesDestroy,
        ITwitterFriendships, ITwitterFriendshipsCreate, ITwitterFriendshipsDestroy, ITwitterBlocking, ITwitterBlocksCreate,
        ITwitterUsers, ITwitterUserFriends, ITwitterUserFollowers, ITwitterDirectMessages,
        ITwitterDirectMessagesReceived, ITwitterDirectMessagesDestroy
    {
        private FluentTwitter(TwitterClientInfo clientInfo)
        {
            ClientInfo = clientInfo ?? DefaultClientInfo;
            Count = 20;
        }

        internal TwitterClientInfo ClientInfo { get; private set; }
        internal string Token { get; private set; }
        internal string TokenSecret { get; private set; }
        internal bool Truncate { get; private set; }
        internal string Path { get; private set; }
        internal int Count { get; private set; }
        internal long SinceId { get; private set; }
        internal long Id { get; private set; }
        internal string Text { get; private set; }
        internal string Pin { get; private set; }
        internal TwitterStatus InReplyTo { get; private set; }

        public static IFluentTwitter CreateRequest(TwitterClientInfo clientInfo)
        {
            return new FluentTwitter(clientInfo);
        }

        public IFluentTwitterConfiguration Configuration
        {
            get { return this; }
        }

        public IFluentTwitterAuthentication Authentication
        {
            get { return this; }
        }

        /// <summary>
        /// Only stores the pair for TwitterService, which compares it as plain text with the tokens
        /// in the data file. Nothing is signed, and the consumer key and secret in the client info
        /// are never read. The real library signs each request with OAuth using them.
        /// </summary>
        public IFluentTwitter AuthenticateWith(string token, string tokenSecret)
        {
            Token = token;
            TokenSecret = tokenSecret;
            return this;
        }

        public TwitterResult Request()
        {
            // Nothing goes over the network: TwitterService answers at once from a local XML file,
            // where the real library sends an HTTP request to Twitter.
            return TwitterService.Request(this);
        }

        private FluentTwitter Call(string path)
        {
            Path = path;
            return this;
        }

        private FluentTwitter Call(string path, long id)
        {
            Id = id;
            return Call(path);
        }

        public ITwitterAccount Account() { return this; }
        public ITwitterStatuses Statuses() { return this; }
        public ITwitterFavorites Favorites() { return this; }
        public ITwitterFriendships Friendships() { return this; }
        public ITwitterBlocking Blocking() { return this; }
        public ITwitterUsers Users() { return this; }
        public ITwitterDirectMessages DirectMessages() { return this; }

        // No network: a timeout and compression change nothing, and there is no shortening service.
        IFluentTwitter IFluentTwitterConfiguration.TimeoutAfter(TimeSpan timeout) { return this; }
        IFluentTwitter IFluentTwitterConfiguration.UseGzipCompression() { return this; }
        IFluentTwitter IFluentTwitterConfiguration.UseUrlShortening(ShortenUrlServiceProvider provider) { return this; }

        IFluentTwitter IFluentTwitterConfiguration.UseUpdateTruncation()
        {
            Truncate = true;
            return this;
        }

        ITwitterRequest IFluentTwitterAuthentication.GetRequestToken() { return Call("oauth/request_token"); }

        ITwitterRequest IFluentTwitterAuthentication.AuthorizeDesktop(string token)
        {
            Token = token;
            return Call("oauth/authorize");
        }

        ITwitterRequest IFluentTwitterAuthentication.GetAccessToken(string token, string pin)
        {
            Token = token;
            Pin = pin;
            return Call("oauth/access_token");
        }

        ITwitterAccountVerifyCredentials ITwitterAccount.VerifyCredentials() { return Call("account/verify_credentials"); }
        ITwitterAccountEndSession ITwitterAccount.EndSession() { return Call("account/end_session"); }

        ITwitterHomeTimeline ITwitterStatuses.OnHomeTimeline() { return Call("statuses/home_timeline"); }
        ITwitterFriendsTimeline ITwitterStatuses.OnFriendsTimeline() { return Call("statuses/friends_timeline"); }
        ITwitterStatusMentions ITwitterStatuses.Mentions() { return Call("statuses/mentions"); }
        /// <summary>
        /// Without For, Id stays 0, so the service looks for a user with id 0 and refuses the
        /// request if there is none. Twitter instead returns the signed-in user's own timeline.
        /// GetFriends and GetFollowers below behave the same way when For is left out.
        /// </summary>
        ITwitterUserTimeline ITwitterStatuses.OnUserTimeline() { return Call("statuses/user_timeline"); }
        ITwitterStatusDestroy ITwitterStatuses.Destroy(long id) { return Call("statuses/destroy", id); }
        ITwitterStatusUpdate ITwitterStatuses.Retweet(TwitterStatus status) { return Call("statuses/retweet", status.Id); }

        ITwitterStatusUpdate ITwitterStatuses.Update(string text)
        {
            Text = text;
            return Call("statuses/update");
        }

        ITwitterStatusUpdate ITwitterStatusUpdate.InReplyToStatus(TwitterStatus status)
        {
            InReplyTo = status;
            return this;
        }

        ITwitterHomeTimeline ITwitterHomeTimeline.Take(int count)
        {
            Count = count;
            return this;
        }

        ITwitterHomeTimeline ITwitterHomeTimeline.Since(long id)
        {
            SinceId = id;
            return this;
        }

        ITwitterStatusMentions ITwitterStatusMentions.Since(long id)
        {
            SinceId = id;
            return this;
        }

        ITwitterUserTimeline ITwitterUserTimeline.For(int userId) { return Call(Path, userId); }

        ITwitterUserTimeline ITwitterUserTimeline.Since(long id)
        {
            SinceId = id;
            return this;
        }

        ITwitterFavoritesCreate ITwitterFavorites.Favorite(TwitterStatus status) { return Call("favorites/create", status.Id); }
        ITwitterFavoritesDestroy ITwitterFavorites.Unfavorite(TwitterStatus status) { return Call("favorites/destroy", status.Id); }

        ITwitterFriendshipsCreate ITwitterFriendships.Befriend(int userId) { return Call("friendships/create", userId); }
        ITwitterFriendshipsDestroy ITwitterFriendships.Destroy(int userId) { return Call("friendships/destroy", userId); }

        ITwitterBlocksCreate ITwitterBlocking.Block(int userId) { return Call("blocks/create", userId); }

        ITwitterUserFriends ITwitterUsers.GetFriends() { return Call("statuses/friends"); }
        ITwitterUserFollowers ITwitterUsers.GetFollowers() { return Call("statuses/followers"); }
        ITwitterUserFriends ITwitterUserFriends.For(int userId) { return Call(Path, userId); }
        ITwitterUserFollowers ITwitterUserFollowers.For(int userId) { return Call(Path, userId); }

        ITwitterDirectMessagesReceived ITwitterDirectMessages.Received() { return Call("direct_messages"); }
        ITwitterDirectMessagesDestroy ITwitterDirectMessages.Destroy(long id) { return Call("direct_messages/destroy", id); }

        ITwitterDirectMessagesReceived ITwitterDirectMessagesReceived.Since(long id)
        {
            SinceId = id;
            return this;
        }
    }
}
