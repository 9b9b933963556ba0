/*
 * Static helpers that copy TweetSharp users, statuses and direct messages into the app's User,
 * Twit and DirectMessage types, and build wrapping TextBlocks with clickable links. FormatTwit
 * splits text into pieces, checks each with IsUrl and hands mentions to FormatScreenName; every
 * hyperlink made here routes clicks to link_Click, which opens its address with the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TweetSharp.Model;
using System.Windows;
using TweetSharp.Extensions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Web;
using System.Text.RegularExpressions;

using System.ComponentModel;

namespace MyTwits
{
	public class TwitHelper
	{
		/// <summary>
		/// A null user yields an empty User with default values; a user carrying a status also gets
		/// that status converted through CreateTwit.
		/// </summary>
		public static User CreateUser(TwitterUser user)
		{
			User u = new User();
			if (user != null)
			{
				u.CreatedDate = user.CreatedDate;
				u.Description = user.Description;
				u.FavouritesCount = user.FavouritesCount;
				u.FollowersCount = user.FollowersCount;
				u.FriendsCount = user.FriendsCount;
				u.Id = user.Id;
				u.IsGeoEnabled = user.IsGeoEnabled;
				u.IsProfileBackgroundTiled = user.IsProfileBackgroundTiled;
				u.IsProtected = user.IsProtected;
				u.IsVerified = user.IsVerified;
				u.Language = user.Language;
				u.Location = user.Location;
				u.Name = user.Name;
				u.ProfileBackgroundColor = user.ProfileBackgroundColor;
				u.ProfileBackgroundImageUrl = user.ProfileBackgroundImageUrl;
				u.ProfileImageUrl = user.ProfileImageUrl;
				u.ProfileLinkColor = user.ProfileLinkColor;
				u.ProfileSidebarBorderColor = user.ProfileSidebarBorderColor;
				u.ProfileSidebarFillColor = user.ProfileSidebarFillColor;
				u.ProfileTextColor = user.ProfileTextColor;
				u.ScreenName = user.ScreenName;
				if (user.Status != null)
				{
					u.Status = user.Status;
					u.Twit = CreateTwit(user.Status);
				}
				u.StatusesCount = user.StatusesCount;
				u.TimeZone = user.TimeZone;
				u.Url = user.Url;
				u.UtcOffset = user.UtcOffset;
			}
			return u;
		}

		public static Twit CreateTwit(TwitterStatus ts)
		{
			Twit twit = new Twit();
			if (ts != null)
			{
				twit.CreatedDate = ts.CreatedDate;
				twit.RelativeTime = ts.CreatedDate.ToRelativeTime();
				twit.Id = ts.Id;
				twit.InReplyToScreenName = ts.InReplyToScreenName;
				twit.InReplyToStatusId = ts.InReplyToStatusId;
				twit.InReplyToUserId = ts.InReplyToUserId;
				twit.IsFavorited = ts.IsFavorited;
				twit.IsTruncated = ts.IsTruncated;
				twit.Location = ts.Location;
				twit.RetweetedStatus = ts.RetweetedStatus;
				// The source is decoded and each tag removed by the lazy pattern, so an anchor
				// wrapping "Client" becomes " via Client"; an empty source leaves Source unset.
				string source = HttpUtility.HtmlDecode(ts.Source);
				if (!string.IsNullOrEmpty(source))
				{
					twit.Source = " via " + Regex.Replace(source, @"<(.|\n)*?>", string.Empty);
				}
				twit.Text = HttpUtility.HtmlDecode(ts.Text);
				if (ts.User != null)
				{
					twit.User = CreateUser(ts.User);
				}
				twit.HashTags = ts.TextHashtags;
				twit.HTML = ts.TextHtml;
				twit.Links = ts.TextLinks;
				twit.Mentions = ts.TextMentions;
			}
			return twit;
		}

		/// <summary>
		/// Same pattern as CreateTwit: null gives an empty message, the sender is converted only
		/// when present, and the text is HTML-decoded.
		/// </summary>
		public static DirectMessage CreateMessage(TwitterDirectMessage tdm)
		{
			DirectMessage dm = new DirectMessage();
			if (tdm != null)
			{
				dm.CreatedDate = tdm.CreatedDate;
				dm.RelativeTime = tdm.CreatedDate.ToRelativeTime();
				dm.Id = tdm.Id;
				dm.Recipient = tdm.Recipient;
				dm.RecipientId = tdm.RecipientId;
				dm.RecipientScreenName = tdm.RecipientScreenName;
				if (tdm.Sender != null)
				{
					dm.Sender = CreateUser(tdm.Sender);
				}
				dm.SenderId = tdm.SenderId;
				dm.SenderScreenName = tdm.SenderScreenName;
				dm.Text = HttpUtility.HtmlDecode(tdm.Text);
			}
			return dm;
		}

		/// <summary>
		/// Unlike CreateTwit this always prefixes " via ", so an empty string comes back as just "
		/// via ".
		/// </summary>
		public static string FormatTwitSource(string source)
		{
			source = HttpUtility.HtmlDecode(source);
			source = Regex.Replace(source, @"<(.|\n)*?>", string.Empty);
			source = " via " + source;
			return source;
		}

		///<summary>
		/// This method will return all Screen Names in the form of a list.
		/// </summary>
		/// <param name="ts"></param>
		[Obsolete("TweetSharp now provide property which contains ScreenNames of the user.")]
		public static List<string> ExtractsScreenNameFromTwit(Twit ts)
		{
			List<string> screenNames = new List<string>();
			if (ts != null)
			{
				// The author's screen name always comes first, so ts.User must be set; mentions
				// follow in text order, repeats included.
				screenNames.Add(ts.User.ScreenName);
				// The capturing group keeps spaces and brackets as separate entries, so "@bob:"
				// stays one word and the match below keeps only "bob".
				string[] words = Regex.Split(ts.Text, @"([ \(\)\{\}\[\]])", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				foreach (string word in words)
				{
					if (word.StartsWith("@"))
					{
						Match m = Regex.Match(word, @"@(\w+)(?<suffix>.*)");
						if (m.Success)
						{
							// Extract screen name
							screenNames.Add(m.Groups[1].Captures[0].Value.Replace("@", ""));
						}
					}
				}
			}
			return screenNames;
		}

		/// <summary>
		/// This is a generic event handler that performs the appropriate actions 
		/// for the hyperlinks.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public static void link_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Only hyperlink clicks are acted on; any failure while starting the address ends
				// in a warning box rather than an exception.
				if (e.OriginalSource is Hyperlink)
				{
					Hyperlink link = e.OriginalSource as Hyperlink;
					if (link == null || link.NavigateUri == null)
					{ return; }
					Process.Start(link.NavigateUri.ToString());
				}
			}
			catch
			{
				MessageBox.Show("There was a problem launching the specified URL.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		public static TextBlock FormatTwit(string twit)
		{
			// FormatString
			TextBlock txtBlock = new TextBlock();
			txtBlock.TextWrapping = TextWrapping.Wrap;
			txtBlock.TextTrimming = TextTrimming.WordEllipsis;
			txtBlock.Inlines.Clear();

			string[] words = Regex.Split(twit, @"([ \(\)\{\}\[\]])");

			string firstChunk = words[0];

			// The first piece is handled here when its second character is "@", so ".@bob" keeps
			// the dot before the mention; blanking it leaves only an empty inline for the loop.
			if (firstChunk.Length > 1 && firstChunk.Substring(1, 1) == "@")
			{
				FormatScreenName(txtBlock, firstChunk);
				words.SetValue("", 0);
			}
			
			foreach (string word in words)
			{
				// URLs are checked first, so a URL containing "@" or "#" is linked whole rather
				// than treated as a mention or hashtag.
				if (IsUrl(word))
				{
					try
					{

						Hyperlink urlLink = new Hyperlink();
						urlLink.NavigateUri = new Uri(word);
						urlLink.Inlines.Add(word);
						urlLink.Click += new RoutedEventHandler(link_Click);
						urlLink.ToolTip = "Open link in the external browser";
						txtBlock.Inlines.Add(urlLink);
					}
					catch
					{
						txtBlock.Inlines.Add(word);
					}
					continue;
				}

				if (word.StartsWith("@"))
				{
					FormatScreenName(txtBlock, word);
					continue;
				}

				if (word.StartsWith("#"))
				{
					string searchTerm = string.Empty;

					// The pattern separates the hashtag's word characters from what trails them,
					// e.g. "#wpf," gives link text "wpf" and suffix ","; a bare "#" or "#!" does
					// not match and stays plain.
					Match hashTag = Regex.Match(word, @"#(\w+)(?<suffix>.*)");
					if (hashTag.Success)
					{
						searchTerm = hashTag.Groups[1].Captures[0].Value;

						Hyperlink hlink = new Hyperlink();
						hlink.Inlines.Add(searchTerm);
						string pageUrl = "http://search.twitter.com/search?q=%23{0}";
						hlink.NavigateUri = new Uri(string.Format(pageUrl, searchTerm));
						hlink.ToolTip = "Search for: " + searchTerm;
						hlink.Click += new RoutedEventHandler(link_Click);

						txtBlock.Inlines.Add("#");
						txtBlock.Inlines.Add(hlink);
						txtBlock.Inlines.Add(hashTag.Groups["suffix"].Captures[0].Value);
					}
					else
					{
						txtBlock.Inlines.Add(word);
					}
					continue;
				}
				txtBlock.Inlines.Add(word);
			}
			return txtBlock;
		}

		/// <summary>
		/// Appends an optional leading character, a literal "@", a profile hyperlink and the
		/// trailing text, returning the same TextBlock; e.g. ".@bob:" gives ".", "@", a link to
		/// "bob" and ":". A word with no word character after "@" is added unchanged.
		/// </summary>
		public static TextBlock FormatScreenName(TextBlock textblock, string word)
		{
			string screenName = string.Empty;

			string prefix = word.Substring(0, 1);

			Match m = Regex.Match(word, @"@(\w+)(?<suffix>.*)");

			if (m.Success)
			{
				// Extract screen name
				screenName = m.Groups[1].Captures[0].Value;

				Hyperlink profileLink = new Hyperlink();
				profileLink.Inlines.Add(screenName);
				profileLink.NavigateUri = new Uri("http://twitter.com/" + screenName);
				profileLink.ToolTip = "View profile";
				profileLink.Tag = screenName;

				// Attach event handler
				profileLink.Click += new RoutedEventHandler(link_Click);

				if (prefix != "@")
				{
					textblock.Inlines.Add(prefix);
				}

				// Add at mark to link
				textblock.Inlines.Add("@");

				// Add user name link
				textblock.Inlines.Add(profileLink);

				// Add whatever trails with the user name
				textblock.Inlines.Add(m.Groups["suffix"].Captures[0].Value);
			}
			else
			{
				textblock.Inlines.Add(word);
			}
			return textblock;
		}

		/// <summary>
		/// Accepts only well-formed absolute URIs whose scheme is http, https or ftp, so mailto or
		/// file addresses stay plain text.
		/// </summary>
		public static bool IsUrl(string word)
		{
			if (Uri.IsWellFormedUriString(word, UriKind.Absolute))
			{
				Uri uri = new Uri(word);
				foreach (string schema in new string[] { "http", "https", "ftp" })
				{
					if (uri.Scheme == schema)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
