/*
 * Extends the library's user model with a new flag and a linked Twit, each raising a property
 * change only when the setter sees a different value.
 */
using System;
using System.Xml.Serialization;
using TweetSharp.Model;

namespace MyTwits
{
    /// <summary>
    /// Application user data object
    /// </summary>
    [Serializable]
    public class User : TwitterUser
    {
        #region member variables
        private Boolean _isnew;
        /// <summary>
        /// Holds a Twit for this user, while Twit.User points back to a User, so the two objects
        /// can reference each other.
        /// </summary>
        private Twit _twit;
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
        public Twit Twit
        {
            get { return this._twit; }
            set
            {
                if (value != this._twit)
                {
                    this._twit = value;
                    OnPropertyChanged("Twit");
                }
            }
        }
        #endregion
    }
}
