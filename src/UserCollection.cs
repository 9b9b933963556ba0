/*
 * An observable list of User objects whose add, remove and reset notifications let bound views
 * refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace MyTwits
{
    /// <summary>
    /// Collection od User objects
    /// </summary>
    [Serializable]
    public class UserCollection : ObservableCollection<User>
    {
        #region constructor
        public UserCollection()
        {
        }
        #endregion
    }
}
