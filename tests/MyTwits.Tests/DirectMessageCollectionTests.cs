/*
 * Checks that converting a direct-message collection gives one twit per message, carrying over the
 * id and text and using the sender as the twit's user.
 */
using System;
using System.Linq;
using MyTwits;
using Xunit;

namespace MyTwits.Tests
{
    public class DirectMessageCollectionTests
    {
        [Fact]
        public void ToTwitCollection_MakesATwitOfEachMessage()
        {
            var bob = new User { Id = 2, ScreenName = "bob" };
            var messages = new DirectMessageCollection
            {
                new DirectMessage { Id = 12, Text = "newer", Sender = bob, CreatedDate = new DateTime(2010, 5, 2) },
                new DirectMessage { Id = 11, Text = "older", Sender = bob, CreatedDate = new DateTime(2010, 5, 1) }
            };

            TwitCollection twits = messages.ToTwitCollection();

            // Message 12 is the newer one, so 12 before 11 also matches the newest-first order a
            // twit collection keeps by default.
            Assert.Equal(new long[] { 12, 11 }, twits.Select(t => t.Id));
            Assert.Equal(new[] { "newer", "older" }, twits.Select(t => t.Text));
            Assert.All(twits, t => Assert.Same(bob, t.User));
            // An empty message collection converts to an empty twit collection, not to null.
            Assert.Empty(new DirectMessageCollection().ToTwitCollection());
        }
    }
}
