// Stand-in for the TweetSharp library and the Twitter service it talks to: the date extension
// that MyTwits calls.
using System;

namespace TweetSharp.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The age of a date in words, such as "2 minutes ago" or "about 3 hours ago".
        /// </summary>
        public static string ToRelativeTime(this DateTime date)
        {
            TimeSpan age = DateTime.Now - date.ToLocalTime();
            if (age.TotalMinutes < 1)
            {
                return "less than a minute ago";
            }
            if (age.TotalMinutes < 2)
            {
                return "1 minute ago";
            }
            if (age.TotalHours < 1)
            {
                return (int)age.TotalMinutes + " minutes ago";
            }
            if (age.TotalHours < 2)
            {
                return "about an hour ago";
            }
            if (age.TotalDays < 1)
            {
                return "about " + (int)age.TotalHours + " hours ago";
            }
            if (age.TotalDays < 2)
            {
                return "1 day ago";
            }
            return (int)age.TotalDays + " days ago";
        }
    }
}
