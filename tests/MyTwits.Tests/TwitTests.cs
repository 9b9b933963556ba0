/*
 * Fixes Twit equality. Twits with the same id are equal whatever their author or text. Id -1
 * switches the comparison to author id and text.
 */
using System;
using MyTwits;
using Xunit;

namespace MyTwits.Tests
{
    public class TwitTests
    {
        private static Twit Make(long id, int userId, string text)
        {
            return new Twit { Id = id, Text = text, User = new User { Id = userId } };
        }

        [Fact]
        public void Equals_ComparesIds()
        {
            // The ids match, so a different author and different text do not matter.
            Assert.True(Make(5, 1, "a").Equals(Make(5, 2, "b")));
            Assert.False(Make(5, 1, "a").Equals(Make(6, 1, "a")));
        }

        [Fact]
        public void Equals_IdMinusOneComparesAuthorAndText()
        {
            Assert.True(Make(-1, 1, "a").Equals(Make(-1, 1, "a")));
            Assert.False(Make(-1, 1, "a").Equals(Make(-1, 2, "a")));
            Assert.False(Make(-1, 1, "a").Equals(Make(-1, 1, "b")));
        }

        [Fact]
        public void Equals_NullIsFalseAsObjectAndThrowsAsTwit()
        {
            Assert.False(Make(5, 1, "a").Equals((object)null));
            // Comparing with null typed as object returns false, but the typed Twit overload
            // throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Make(5, 1, "a").Equals((Twit)null));
        }
    }
}
