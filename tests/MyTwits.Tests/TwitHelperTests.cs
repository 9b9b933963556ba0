/*
 * Covers TwitHelper's conversion of the library's status, user and direct-message models into the
 * program's own types. HTML entities in the text are decoded, source markup is reduced to " via "
 * plus the link text, and nested users and statuses are converted as well. It also checks URL
 * detection and pulling screen names out of a twit.
 */
using System;
using System.Collections.Generic;
using MyTwits;
using TweetSharp.Model;
using Xunit;

namespace MyTwits.Tests
{
    public class TwitHelperTests
    {
        [Fact]
        public void CreateTwit_DecodesTextStripsSourceAndCopiesUser()
        {
            var status = new TwitterStatus
            {
                Id = 7,
                Text = "fish &amp; chips",
                Source = "&lt;a href=\"http://client.example\"&gt;Client&lt;/a&gt;",
                IsFavorited = true,
                User = new TwitterUser { Id = 3, ScreenName = "carol" }
            };

            Twit twit = TwitHelper.CreateTwit(status);

            Assert.Equal(7, twit.Id);
            Assert.Equal("fish & chips", twit.Text);
            // The encoded anchor is decoded, its tags are stripped and " via " is put in front, so
            // only the link text remains.
            Assert.Equal(" via Client", twit.Source);
            Assert.True(twit.IsFavorited);
            Assert.Equal("carol", twit.User.ScreenName);
            // Seen as its base TwitterStatus, the twit returns the same converted user object, so
            // both views share one instance.
            Assert.Same(twit.User, ((TwitterStatus)twit).User);
        }

        [Fact]
        public void CreateTwit_EmptySourceLeavesSourceUnset()
        {
            // An empty source gives null here, even though FormatTwitSource turns "" into " via ",
            // so CreateTwit does not format an empty source.
            Assert.Null(TwitHelper.CreateTwit(new TwitterStatus { Text = "x", Source = "" }).Source);
        }

        [Fact]
        public void CreateUser_CopiesFieldsAndMakesTheStatusATwit()
        {
            var user = new TwitterUser
            {
                Id = 2,
                ScreenName = "bob",
                Name = "Bob",
                StatusesCount = 4,
                FollowersCount = 5,
                Status = new TwitterStatus { Id = 9, Text = "1 &lt; 2" }
            };

            User result = TwitHelper.CreateUser(user);

            Assert.Equal(2, result.Id);
            Assert.Equal("Bob", result.Name);
            Assert.Equal(4, result.StatusesCount);
            Assert.Equal(5, result.FollowersCount);
            Assert.Equal(9, result.Twit.Id);
            // The user's nested status becomes a twit too, with its text decoded the same way.
            Assert.Equal("1 < 2", result.Twit.Text);
        }

        [Fact]
        public void CreateMessage_DecodesTextAndMakesTheSenderAUser()
        {
            var message = new TwitterDirectMessage
            {
                Id = 11,
                Text = "see &quot;this&quot;",
                Sender = new TwitterUser { Id = 2, ScreenName = "bob" },
                SenderId = 2,
                SenderScreenName = "bob",
                RecipientId = 1
            };

            DirectMessage result = TwitHelper.CreateMessage(message);

            Assert.Equal(11, result.Id);
            Assert.Equal("see \"this\"", result.Text);
            Assert.Equal("bob", result.Sender.ScreenName);
            // As with twits, the converted sender is the same object whether it is read through
            // DirectMessage or through its base type.
            Assert.Same(result.Sender, ((TwitterDirectMessage)result).Sender);
            Assert.Equal(1, result.RecipientId);
        }

        [Fact]
        public void FormatTwitSource_StripsTagsAndAlwaysPrefixes()
        {
            Assert.Equal(" via Web", TwitHelper.FormatTwitSource("&lt;a href=\"http://x.example\"&gt;Web&lt;/a&gt;"));
            // The prefix is added even when there is nothing to follow it.
            Assert.Equal(" via ", TwitHelper.FormatTwitSource(""));
        }

        [Theory]
        [InlineData("http://example.com/a", true)]
        [InlineData("https://example.com", true)]
        [InlineData("ftp://example.com/f", true)]
        [InlineData("mailto:bob@example.com", false)]
        [InlineData("example.com", false)]
        [InlineData("@bob", false)]
        public void IsUrl_AcceptsOnlyAbsoluteHttpHttpsAndFtp(string word, bool expected)
        {
            // Only absolute URIs with the http, https or ftp scheme count. A mailto address, a
            // bare host name and a mention are all rejected.
            Assert.Equal(expected, TwitHelper.IsUrl(word));
        }

#pragma warning disable CS0618 // the helper is marked obsolete but still part of the program
        /// <summary>
        /// The author's screen name comes first, then each mention in text order. Surrounding
        /// punctuation is dropped, and an @ inside an e-mail address is not read as a mention.
        /// </summary>
        [Fact]
        public void ExtractsScreenNameFromTwit_GivesAuthorThenMentions()
        {
            var twit = new Twit { Text = "hi @bob, see (@carol) and mail a@b.example", User = new User { ScreenName = "alice" } };

            List<string> names = TwitHelper.ExtractsScreenNameFromTwit(twit);

            Assert.Equal(new[] { "alice", "bob", "carol" }, names);
        }
#pragma warning restore CS0618
    }
}
