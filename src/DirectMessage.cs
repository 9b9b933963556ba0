/*
 * Wraps a direct message with change-notifying IsNew, RelativeTime and Sender properties, and
 * converts it into a Twit with the same date, sender, text and Id. RelativeTime only changes when
 * UpdateRelativeTime is called again.
 */
using System;
using TweetSharp.Extensions;
using TweetSharp.Model;

namespace MyTwits
{
    [Serializable]
	public class DirectMessage : TwitterDirectMessage, IEquatable<DirectMessage>
	{
		private bool _isnew;
		public bool IsNew
		{
			get { return _isnew; }
			set
			{
				// Notifies only on a real change, so assigning the same value again raises
				// nothing.
				if (value != _isnew)
				{
					_isnew = value;
					OnPropertyChanged("IsNew");
				}
			}
		}

		private string _relativetime;
		public string RelativeTime
		{
			get { return _relativetime; }
			set
			{
				if (value != _relativetime)
				{
					_relativetime = value;
					OnPropertyChanged("RelativeTime");
				}
			}
		}

		private User _sender;
		/// <summary>
		/// Hides the base Sender; the setter also writes base.Sender so both properties hold the
		/// same value.
		/// </summary>
		public new User Sender
		{
			get { return _sender; }
			set
			{
				if (value != _sender)
				{
					_sender = value;
					base.Sender = value;
					OnPropertyChanged("Sender");
				}
			}
		}

		public Twit ToTwit()
		{
			var twit = new Twit();
			twit.CreatedDate = CreatedDate;
			twit.User = Sender;
			twit.Text = Text;
			twit.Id = Id;
			return twit;
		}

		public void UpdateRelativeTime()
		{
			RelativeTime = CreatedDate.ToRelativeTime();
		}
		
		#region IEquatable<DirectMessage> Members

		/// <summary>
		/// Two messages are equal when their Id values match; all other fields are ignored.
		/// </summary>
		public bool Equals(DirectMessage other)
		{
			if (other == null)
			{
				return false;
			}
			else
			{
				return this.Id == other.Id;
			}
		}

		#endregion
	}		
}
