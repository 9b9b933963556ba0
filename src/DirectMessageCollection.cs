/*
 * Holds direct messages in an observable list and converts the whole list into a TwitCollection,
 * one Twit per message in collection order.
 */
using System;
using System.Collections.ObjectModel;

namespace MyTwits
{
    [Serializable]
    public class DirectMessageCollection : ObservableCollection<DirectMessage>
    {
        public TwitCollection ToTwitCollection()
        {
            var twits = new TwitCollection();
            foreach (var directmessage in this)
            {
                twits.Add(directmessage.ToTwit());
            }
            return twits;
        }
    }
}
