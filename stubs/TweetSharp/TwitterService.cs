// Stand-in for the TweetSharp library and the Twitter service it talks to: this class does the
// service's work. Its state (users, statuses, follows, favorites, blocks, direct messages and
// OAuth tokens) is one XML file, read for each request and written back when it changed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using TweetSharp.Fluent;
using TweetSharp.Model;

namespace TweetSharp
{
    internal class TwitterService
    {
        /// <summary>
        /// Every call made with an access token counts against this limit, including updates,
        /// retweets, deletions, follows and blocks. Twitter applied its hourly limit only to
        /// reading (GET) calls.
        /// </summary>
        private const int HourlyLimit = 150;
        private const int MaxLength = 140;

        private readonly XElement data;
        private bool changed;
        private XElement viewer;
        private TwitterRateLimitStatus rateLimit;

        private TwitterService(XElement data)
        {
            this.data = data;
        }

        /// <summary>
        /// TWEETSHARP_DATA, else twitter.xml beside TweetSharp.dll.
        /// </summary>
        private static string DataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TWEETSHARP_DATA");
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
                return Path.Combine(Path.GetDirectoryName(typeof(TwitterService).Assembly.Location), "twitter.xml");
            }
        }

        internal static TwitterResult Request(FluentTwitter request)
        {
            try
            {
                XDocument document = XDocument.Load(DataPath);
                var service = new TwitterService(document.Root);
                TwitterResult result;
                try
                {
                    result = new TwitterResult { Value = service.Handle(request) };
                }
                catch (Refusal refusal)
                {
                    result = new TwitterResult { IsTwitterError = true, Exception = new Exception(refusal.Message) };
                }
                result.RateLimitStatus = service.rateLimit;
                if (service.changed)
                {
                    document.Save(DataPath);
                }
                return result;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return new TwitterResult { IsNetworkError = true, Exception = ex };
            }
        }

        private object Handle(FluentTwitter request)
        {
            switch (request.Path)
            {
                case "oauth/request_token":
                    return GetRequestToken();
                case "oauth/authorize":
                    AuthorizeDesktop(request.Token);
                    return null;
                case "oauth/access_token":
                    return GetAccessToken(request.Token, request.Pin);
            }

            Authenticate(request.Token, request.TokenSecret);
            int viewerId = IdOf(viewer);
            switch (request.Path)
            {
                case "account/verify_credentials":
                case "account/end_session":
                    return ToUser(viewer);
                case "statuses/home_timeline":
                    return Newest(HomeTimeline(), request);
                case "statuses/friends_timeline":
                    return Newest(HomeTimeline().Where(s => s.Attribute("retweetedStatusId") == null), request);
                case "statuses/mentions":
                    return Newest(Mentions(), request);
                case "statuses/user_timeline":
                    return Newest(StatusesOf(IdOf(FindUser(request.Id))), request);
                case "statuses/update":
                    return ToStatus(AddStatus(request, request.Text, request.InReplyTo, null));
                case "statuses/retweet":
                    XElement original = FindStatus(request.Id);
                    string retweet = "RT @" + (string)FindUser(UserIdOf(original)).Attribute("screenName") + ": " + (string)original.Attribute("text");
                    return ToStatus(AddStatus(request, retweet, null, original));
                case "statuses/destroy":
                    XElement status = FindStatus(request.Id);
                    if (UserIdOf(status) != viewerId)
                    {
                        throw new Refusal("You may not delete another user's status.");
                    }
                    // Removed first, so the returned author's count no longer holds it.
                    Remove(data.Elements("favorite").Where(f => (long)f.Attribute("statusId") == request.Id));
                    Remove(new[] { status });
                    return ToStatus(status);
                case "favorites/create":
                    XElement favorite = FindStatus(request.Id);
                    if (!IsFavorite(request.Id))
                    {
                        Add(new XElement("favorite", new XAttribute("userId", viewerId), new XAttribute("statusId", request.Id)));
                    }
                    return ToStatus(favorite);
                case "favorites/destroy":
                    XElement unfavorite = FindStatus(request.Id);
                    Remove(Favorites().Where(f => (long)f.Attribute("statusId") == request.Id));
                    return ToStatus(unfavorite);
                case "friendships/create":
                    XElement friend = FindUser(request.Id);
                    if (!Follows(viewerId, IdOf(friend)))
                    {
                        // The follow takes effect at once, with no approval step, and IsProtected
                        // is never filled in on the returned users. Twitter instead holds a follow
                        // of a protected account as a pending request.
                        Add(new XElement("follow", new XAttribute("userId", viewerId), new XAttribute("friendId", IdOf(friend))));
                    }
                    return ToUser(friend);
                case "friendships/destroy":
                    XElement unfollowed = FindUser(request.Id);
                    Remove(FollowsBetween(viewerId, IdOf(unfollowed)));
                    return ToUser(unfollowed);
                case "blocks/create":
                    XElement blocked = FindUser(request.Id);
                    int blockedId = IdOf(blocked);
                    if (!IsBlocked(blockedId))
                    {
                        Add(new XElement("block", new XAttribute("userId", viewerId), new XAttribute("blockedId", blockedId)));
                    }
                    Remove(FollowsBetween(viewerId, blockedId).Concat(FollowsBetween(blockedId, viewerId)));
                    return ToUser(blocked);
                case "statuses/friends":
                    int userId = IdOf(FindUser(request.Id));
                    // Every match comes back in one list with no paging, while Twitter returns
                    // these lists a page at a time.
                    return Users().Where(u => Follows(userId, IdOf(u))).Select(ToUser).ToList();
                case "statuses/followers":
                    int followedId = IdOf(FindUser(request.Id));
                    return Users().Where(u => Follows(IdOf(u), followedId)).Select(ToUser).ToList();
                case "direct_messages":
                    return Page(data.Elements("directMessage").Where(m => (int)m.Attribute("recipientId") == viewerId), request)
                        .Select(ToMessage).ToList();
                case "direct_messages/destroy":
                    XElement message = data.Elements("directMessage").FirstOrDefault(m => (long)m.Attribute("id") == request.Id
                        && ((int)m.Attribute("senderId") == viewerId || (int)m.Attribute("recipientId") == viewerId));
                    if (message == null)
                    {
                        throw new Refusal("No direct message with that id was found.");
                    }
                    TwitterDirectMessage deleted = ToMessage(message);
                    Remove(new[] { message });
                    return deleted;
                default:
                    throw new Refusal("Sorry, that page does not exist.");
            }
        }

        #region sign-in
        private OAuthToken GetRequestToken()
        {
            var token = new OAuthToken { Token = RandomHex(), TokenSecret = RandomHex() };
            Add(new XElement("requestToken", new XAttribute("token", token.Token), new XAttribute("secret", token.TokenSecret)));
            return token;
        }

        /// <summary>
        /// Stands in for the service's web page where the person signs in and approves the
        /// application: it approves the token for the first user of the data file and shows the
        /// PIN on a page opened with the shell.
        /// </summary>
        private void AuthorizeDesktop(string token)
        {
            XElement requestToken = FindRequestToken(token);
            XElement user = Users().First();
            string pin = RandomPin();
            requestToken.SetAttributeValue("userId", IdOf(user));
            requestToken.SetAttributeValue("pin", pin);
            changed = true;

            string page = Path.Combine(Path.GetTempPath(), "twitter-pin.html");
            File.WriteAllText(page, "<html><body><p>You have signed in as " + (string)user.Attribute("screenName")
                + " and allowed the application to use your account.</p><p>Your PIN is <b>" + pin + "</b></p></body></html>");
            Process.Start(new ProcessStartInfo(page) { UseShellExecute = true });
        }

        private OAuthToken GetAccessToken(string token, string pin)
        {
            XElement requestToken = FindRequestToken(token);
            if (string.IsNullOrEmpty(pin) || pin != (string)requestToken.Attribute("pin"))
            {
                throw new Refusal("Invalid PIN for this request token.");
            }
            XElement user = FindUser((int)requestToken.Attribute("userId"));
            var access = new OAuthToken { Token = RandomHex(), TokenSecret = RandomHex(), ScreenName = (string)user.Attribute("screenName") };
            Remove(new[] { requestToken });
            Add(new XElement("accessToken", new XAttribute("token", access.Token), new XAttribute("secret", access.TokenSecret), new XAttribute("userId", IdOf(user))));
            return access;
        }

        private XElement FindRequestToken(string token)
        {
            XElement requestToken = data.Elements("requestToken").FirstOrDefault(t => (string)t.Attribute("token") == token);
            if (requestToken == null)
            {
                throw new Refusal("Invalid / expired Token");
            }
            return requestToken;
        }

        /// <summary>
        /// Finds the access token's user and counts the call against that user's hourly limit.
        /// </summary>
        private void Authenticate(string token, string secret)
        {
            // The token and secret are compared as stored strings. No OAuth signature is checked
            // and the consumer key is not checked, unlike Twitter, which verifies the signature on
            // each request.
            XElement access = data.Elements("accessToken").FirstOrDefault(t => token != null
                && (string)t.Attribute("token") == token && (string)t.Attribute("secret") == secret);
            if (access == null)
            {
                throw new Refusal("Could not authenticate you.");
            }
            viewer = FindUser((int)access.Attribute("userId"));

            DateTime now = DateTime.UtcNow;
            DateTime window = ((DateTime?)viewer.Attribute("rateWindow") ?? DateTime.MinValue).ToUniversalTime();
            int hits = (int?)viewer.Attribute("rateHits") ?? 0;
            if (now >= window.AddHours(1))
            {
                window = now;
                hits = 0;
            }
            rateLimit = new TwitterRateLimitStatus { HourlyLimit = HourlyLimit, RemainingHits = HourlyLimit - hits, ResetTime = window.AddHours(1).ToLocalTime() };
            if (hits >= HourlyLimit)
            {
                throw new Refusal("Rate limit exceeded. Clients may not make more than " + HourlyLimit + " requests per hour.");
            }
            viewer.SetAttributeValue("rateWindow", window);
            viewer.SetAttributeValue("rateHits", hits + 1);
            rateLimit.RemainingHits--;
            changed = true;
        }
        #endregion

        #region queries
        private IEnumerable<XElement> Users()
        {
            return data.Elements("user");
        }

        private IEnumerable<XElement> StatusesOf(int userId)
        {
            return data.Elements("status").Where(s => UserIdOf(s) == userId);
        }

        private IEnumerable<XElement> Favorites()
        {
            return data.Elements("favorite").Where(f => (int)f.Attribute("userId") == IdOf(viewer));
        }

        private IEnumerable<XElement> FollowsBetween(int userId, int friendId)
        {
            return data.Elements("follow").Where(f => (int)f.Attribute("userId") == userId && (int)f.Attribute("friendId") == friendId);
        }

        private bool Follows(int userId, int friendId)
        {
            return FollowsBetween(userId, friendId).Any();
        }

        private bool IsBlocked(int userId)
        {
            return data.Elements("block").Any(b => (int)b.Attribute("userId") == IdOf(viewer) && (int)b.Attribute("blockedId") == userId);
        }

        private bool IsFavorite(long statusId)
        {
            return Favorites().Any(f => (long)f.Attribute("statusId") == statusId);
        }

        /// <summary>
        /// The viewer's statuses and those of the users the viewer follows, less blocked users.
        /// </summary>
        private IEnumerable<XElement> HomeTimeline()
        {
            int viewerId = IdOf(viewer);
            return data.Elements("status").Where(s => !IsBlocked(UserIdOf(s)) && (UserIdOf(s) == viewerId || Follows(viewerId, UserIdOf(s))));
        }

        /// <summary>
        /// Others' statuses that name the viewer with @, case ignored, less blocked users.
        /// </summary>
        private IEnumerable<XElement> Mentions()
        {
            string screenName = (string)viewer.Attribute("screenName");
            return data.Elements("status").Where(s => UserIdOf(s) != IdOf(viewer) && !IsBlocked(UserIdOf(s))
                && new TwitterStatus { Text = (string)s.Attribute("text") }.TextMentions.Contains(screenName, StringComparer.OrdinalIgnoreCase));
        }

        private static IEnumerable<XElement> NewestFirst(IEnumerable<XElement> elements)
        {
            return elements.OrderByDescending(e => (DateTime)e.Attribute("createdDate")).ThenByDescending(e => (long)e.Attribute("id"));
        }

        /// <summary>
        /// Newest first, only ids above the request's Since, at most its count.
        /// </summary>
        private static IEnumerable<XElement> Page(IEnumerable<XElement> elements, FluentTwitter request)
        {
            return NewestFirst(elements.Where(e => (long)e.Attribute("id") > request.SinceId)).Take(request.Count);
        }

        private List<TwitterStatus> Newest(IEnumerable<XElement> statuses, FluentTwitter request)
        {
            return Page(statuses, request).Select(ToStatus).ToList();
        }

        private XElement FindUser(long id)
        {
            XElement user = Users().FirstOrDefault(u => IdOf(u) == id);
            if (user == null)
            {
                throw new Refusal("No user with that id was found.");
            }
            return user;
        }

        private XElement FindStatus(long id)
        {
            XElement status = data.Elements("status").FirstOrDefault(s => (long)s.Attribute("id") == id);
            if (status == null)
            {
                throw new Refusal("No status with that id was found.");
            }
            return status;
        }
        #endregion

        #region changes
        /// <summary>
        /// A new status of the viewer with the next id; text over 140 characters is refused, or
        /// cut when the request uses update truncation.
        /// </summary>
        private XElement AddStatus(FluentTwitter request, string text, TwitterStatus inReplyTo, XElement retweeted)
        {
            bool truncated = text.Length > MaxLength;
            if (truncated && !request.Truncate)
            {
                throw new Refusal("Status is over " + MaxLength + " characters.");
            }
            TwitterClientInfo client = request.ClientInfo;
            long id = data.Elements("status").Select(s => (long)s.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
            var status = new XElement("status",
                new XAttribute("id", id),
                new XAttribute("userId", IdOf(viewer)),
                new XAttribute("createdDate", DateTime.UtcNow),
                new XAttribute("text", truncated ? text.Substring(0, MaxLength) : text),
                new XAttribute("source", client == null ? "web" : "<a href=\"" + client.ClientUrl + "\" rel=\"nofollow\">" + client.ClientName + "</a>"));
            if (truncated)
            {
                status.SetAttributeValue("isTruncated", true);
            }
            if (inReplyTo != null)
            {
                status.SetAttributeValue("inReplyToStatusId", inReplyTo.Id);
                if (inReplyTo.User != null)
                {
                    status.SetAttributeValue("inReplyToUserId", inReplyTo.User.Id);
                    status.SetAttributeValue("inReplyToScreenName", inReplyTo.User.ScreenName);
                }
            }
            if (retweeted != null)
            {
                status.SetAttributeValue("retweetedStatusId", (long)retweeted.Attribute("id"));
            }
            Add(status);
            return status;
        }

        private void Add(XElement element)
        {
            data.Add(element);
            changed = true;
        }

        private void Remove(IEnumerable<XElement> elements)
        {
            foreach (XElement element in elements.ToList())
            {
                element.Remove();
                changed = true;
            }
        }
        #endregion

        #region returned objects
        /// <summary>
        /// A user with counts worked out from the state now and, when asked, the newest status,
        /// whose own User is left out.
        /// </summary>
        private TwitterUser ToUser(XElement user, bool withStatus)
        {
            int id = IdOf(user);
            var result = new TwitterUser
            {
                Id = id,
                ScreenName = (string)user.Attribute("screenName"),
                Name = (string)user.Attribute("name"),
                Description = (string)user.Attribute("description"),
                Location = (string)user.Attribute("location"),
                Url = (string)user.Attribute("url"),
                ProfileImageUrl = (string)user.Attribute("profileImageUrl"),
                CreatedDate = ((DateTime)user.Attribute("createdDate")).ToLocalTime(),
                StatusesCount = StatusesOf(id).Count(),
                FriendsCount = data.Elements("follow").Count(f => (int)f.Attribute("userId") == id),
                FollowersCount = data.Elements("follow").Count(f => (int)f.Attribute("friendId") == id),
                FavouritesCount = data.Elements("favorite").Count(f => (int)f.Attribute("userId") == id)
            };
            XElement newest = withStatus ? NewestFirst(StatusesOf(id)).FirstOrDefault() : null;
            if (newest != null)
            {
                result.Status = ToStatus(newest, false);
            }
            return result;
        }

        private TwitterUser ToUser(XElement user)
        {
            return ToUser(user, true);
        }

        /// <summary>
        /// A status with, when asked, its User, whose own Status is left out.
        /// </summary>
        private TwitterStatus ToStatus(XElement status, bool withUser)
        {
            long id = (long)status.Attribute("id");
            long? retweetedId = (long?)status.Attribute("retweetedStatusId");
            XElement retweeted = retweetedId == null ? null : data.Elements("status").FirstOrDefault(s => (long)s.Attribute("id") == retweetedId);
            return new TwitterStatus
            {
                Id = id,
                Text = (string)status.Attribute("text"),
                Source = (string)status.Attribute("source"),
                CreatedDate = ((DateTime)status.Attribute("createdDate")).ToLocalTime(),
                InReplyToStatusId = (long?)status.Attribute("inReplyToStatusId"),
                InReplyToUserId = (int?)status.Attribute("inReplyToUserId"),
                InReplyToScreenName = (string)status.Attribute("inReplyToScreenName"),
                IsTruncated = (bool?)status.Attribute("isTruncated") ?? false,
                IsFavorited = IsFavorite(id),
                RetweetedStatus = retweeted == null ? null : ToStatus(retweeted, withUser),
                User = withUser ? ToUser(FindUser(UserIdOf(status)), false) : null
            };
        }

        private TwitterStatus ToStatus(XElement status)
        {
            return ToStatus(status, true);
        }

        private TwitterDirectMessage ToMessage(XElement message)
        {
            XElement sender = FindUser((int)message.Attribute("senderId"));
            XElement recipient = FindUser((int)message.Attribute("recipientId"));
            return new TwitterDirectMessage
            {
                Id = (long)message.Attribute("id"),
                Text = (string)message.Attribute("text"),
                CreatedDate = ((DateTime)message.Attribute("createdDate")).ToLocalTime(),
                Sender = ToUser(sender),
                SenderId = IdOf(sender),
                SenderScreenName = (string)sender.Attribute("screenName"),
                Recipient = ToUser(recipient),
                RecipientId = IdOf(recipient),
                RecipientScreenName = (string)recipient.Attribute("screenName")
            };
        }
        #endregion

        private static int IdOf(XElement user)
        {
            return (int)user.Attribute("id");
        }

        private static int UserIdOf(XElement status)
        {
            return (int)status.Attribute("userId");
        }

        private static string RandomHex()
        {
            return string.Concat(RandomBytes(16).Select(b => b.ToString("x2")));
        }

        private static string RandomPin()
        {
            return (BitConverter.ToUInt32(RandomBytes(4), 0) % 10000000).ToString("D7");
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// A request that the service refuses; its message reaches the result's Exception.
        /// </summary>
        private class Refusal : Exception
        {
            public Refusal(string message)
                : base(message)
            {
            }
        }
    }
}
