/*
 * Runs TwitConnect's timeline queries against an XML data file that each test writes to its own
 * temporary path. The environment variable is pointed at that file in the constructor and cleared,
 * with the file deleted, on dispose. The data has three users, one follow from user 1 to user 2,
 * five statuses including one retweet, and one access token that the connection's token and secret
 * must match.
 */
using System;
using System.IO;
using System.Linq;
using MyTwits;
using Xunit;

namespace MyTwits.Tests
{
    /// <summary>
    /// TwitConnect against the TweetSharp stand-in, on a data file that each test writes.
    /// </summary>
    public class TwitConnectTests : IDisposable
    {
        /// <summary>
        /// Status 4 is user 2 retweeting status 3. User 1 follows only user 2, so the timelines
        /// differ by whether they include retweets and whether they include users the owner does
        /// not follow.
        /// </summary>
        private const string Data = @"<twitter>
  <user id='1' screenName='me' name='Me' createdDate='2009-01-01T00:00:00Z' />
  <user id='2' screenName='friend' name='Friend' createdDate='2009-01-01T00:00:00Z' />
  <user id='3' screenName='stranger' name='Stranger' createdDate='2009-01-01T00:00:00Z' />
  <follow userId='1' friendId='2' />
  <status id='1' userId='1' createdDate='2010-05-01T08:00:00Z' text='my first Post' />
  <status id='2' userId='2' createdDate='2010-05-01T09:00:00Z' text='a friend&apos;s post' />
  <status id='3' userId='3' createdDate='2010-05-01T10:00:00Z' text='a stranger&apos;s post' />
  <status id='4' userId='2' createdDate='2010-05-01T11:00:00Z' text='RT @stranger: a stranger&apos;s post' retweetedStatusId='3' />
  <status id='5' userId='1' createdDate='2010-05-01T12:00:00Z' text='my second post' />
  <accessToken token='token' secret='secret' userId='1' />
</twitter>";

        /// <summary>
        /// xUnit makes a new instance for each test, so the random name gives every test its own
        /// file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "mytwits-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly TwitConnect connect = new TwitConnect("token", "secret");

        public TwitConnectTests()
        {
            File.WriteAllText(path, Data);
            // The connection is built by a field initializer before this line runs, so the data
            // path only has to be in place by the time a query runs.
            Environment.SetEnvironmentVariable("TWEETSHARP_DATA", path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TWEETSHARP_DATA", null);
            File.Delete(path);
        }

        [Fact]
        public void GetHomeTimeLine_HoldsOwnAndFollowedTwitsNewestFirst()
        {
            TwitCollection twits = connect.GetHomeTimeLine();

            // The home timeline holds own posts 5 and 1, the friend's post 2 and the friend's
            // retweet 4, newest first. The stranger's post 3 is left out.
            Assert.Equal(new long[] { 5, 4, 2, 1 }, twits.Select(t => t.Id));
            Assert.Equal("a friend's post", twits[2].Text);
            Assert.Equal("friend", twits[2].User.ScreenName);
        }

        [Fact]
        public void GetHomeTimeLine_CriteriaKeepsMatchingTextCaseIgnored()
        {
            // "MY" matches both of the owner's posts. "first post" matches status 1 even though
            // that status spells it "Post".
            Assert.Equal(new long[] { 5, 1 }, connect.GetHomeTimeLine("MY").Select(t => t.Id));
            Assert.Equal(new long[] { 1 }, connect.GetHomeTimeLine("first post").Select(t => t.Id));
            Assert.Empty(connect.GetHomeTimeLine("nothing like it"));
        }

        [Fact]
        public void GetFriendsTimeLine_LeavesRetweetsOut()
        {
            // The result matches the home timeline except that retweet 4 is dropped. The criteria
            // still filter by text.
            Assert.Equal(new long[] { 5, 2, 1 }, connect.GetFriendsTimeLine().Select(t => t.Id));
            Assert.Equal(new long[] { 2 }, connect.GetFriendsTimeLine("friend").Select(t => t.Id));
        }

        [Fact]
        public void GetUserTimeLine_HoldsThatUsersTwitsOnly()
        {
            // A user's timeline includes that user's own retweets, but not retweets of that user's
            // posts made by others.
            Assert.Equal(new long[] { 4, 2 }, connect.GetUserTimeLine("2").Select(t => t.Id));
            Assert.Equal(new long[] { 3 }, connect.GetUserTimeLine("3").Select(t => t.Id));
        }

        [Fact]
        public void UnknownToken_ThrowsTheServiceMessage()
        {
            var stranger = new TwitConnect("token", "wrong secret");

            // A token and secret pair that is not in the data file raises a plain Exception
            // carrying the service's error text.
            Exception refused = Assert.Throws<Exception>(() => stranger.GetHomeTimeLine());
            Assert.Equal("Could not authenticate you.", refused.Message);
        }
    }
}
