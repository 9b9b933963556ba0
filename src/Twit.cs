/*
 * Extends the library's status model with view state for a tweet list: a new flag, relative time
 * text, extracted mentions, links and hashtags, and rendered HTML. Each setter raises a property
 * change only when its comparison finds a different value, so bindings are not refreshed
 * needlessly. Equality is by status Id, with a fallback to author and text when both Ids are -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using TweetSharp.Extensions;
using TweetSharp.Model;

namespace MyTwits
{
    /// <summary>
    /// Application tweet (twit) data object
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{User.ScreenName}: {Text}")]
    public class Twit : TwitterStatus, IEquatable<Twit>
    {
        #region member variables
        private Boolean _isnew;
        private User _user;
        private String _relativetime;
        private IEnumerable<String> _mentions;
        private IEnumerable<Uri> _links;
        private IEnumerable<String> _hashtags;
        private String _html;
        #endregion

        #region properties
        public Boolean IsNew
        {
            get { return this._isnew; }
            set
            {
                if (value != this._isnew)
                {
                    this._isnew = value;
                    OnPropertyChanged("IsNew");
                }
            }
        }

        #region TwitterStatus Overriden
        /// <summary>
        /// Hides the base User with the application User type. The setter writes both the local
        /// field and base.User, so code that holds the object as a TwitterStatus sees the same
        /// author.
        /// </summary>
        public new User User
        {
            get { return this._user; }
            set
            {
                if (value != this._user)
                {
                    this._user = value;
                    base.User = value;
                    OnPropertyChanged("User");
                }
            }
        }
        #endregion

        public String RelativeTime
        {
            get { return this._relativetime; }
            set
            {
                if (value != this._relativetime)
                {
                    this._relativetime = value;
                    OnPropertyChanged("RelativeTime");
                }
            }
        }
        /// <summary>
        /// Collection properties compare by reference, so assigning a new sequence with the same
        /// items still raises a change.
        /// </summary>
        public IEnumerable<String> Mentions
        {
            get { return this._mentions; }
            set
            {
                if (value != this._mentions)
                {
                    this._mentions = value;
                    OnPropertyChanged("Mentions");
                }
            }
        }
        public IEnumerable<Uri> Links
        {
            get { return this._links; }
            set
            {
                if (value != this._links)
                {
                    this._links = value;
                    OnPropertyChanged("Links");
                }
            }
        }
        public IEnumerable<String> HashTags
        {
            get { return this._hashtags; }
            set
            {
                if (value != this._hashtags)
                {
                    this._hashtags = value;
                    OnPropertyChanged("HashTags");
                }
            }
        }
        public String HTML
        {
            get { return this._html; }
            set
            {
                if (value != this._html)
                {
                    this._html = value;
                    OnPropertyChanged("HTML");
                }
            }
        }
        #endregion

        #region constructor
        public Twit()
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// Throws on null rather than returning false, while Equals(Object) screens out null and
        /// non-Twit values before calling this.
        /// </summary>
        public Boolean Equals(Twit other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            if (this.Id != other.Id)
            {
                return false;
            }

            // When both Ids are -1, equality falls back to author Id and text, which requires User
            // to be set on both.
            if (this.Id == -1)
            {
                return this.User.Id == other.User.Id && this.Text == other.Text;
            }
            return true;
        }

        public override Boolean Equals(Object obj)
        {
            var twit = obj as Twit;
            return twit != null && Equals(twit);
        }

        /// <summary>
        /// The text depends on the current time, so it only stays current if this is called again.
        /// No change is raised when the newly computed text is the same.
        /// </summary>
        public void UpdateRelativeTime()
        {
            this.RelativeTime = this.CreatedDate.ToRelativeTime();
        }
        #endregion
    }
}
