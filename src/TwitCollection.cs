/*
 * Observable list of Twit objects that places each insert by CreatedDate according to its sort
 * order and can be written to or read back from a XAML file in the user's application-data folder.
 * Saving and loading take the same static lock. Loading builds the collection through the
 * parameterless constructor, so loaded items pass through the descending insert again.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows.Markup;

namespace MyTwits
{
    /// <summary>
    /// Collection of Twit objects
    /// </summary>
    [Serializable]
    public partial class TwitCollection : ObservableCollection<Twit>
    {
        #region member variables
        /// <summary>
        /// Static, so every instance and the static loader share this one lock.
        /// </summary>
        private static readonly Object syncLock = new Object();
        private const String ApplicationFolderName = "MyTwits";
        private const String SaveFileName = "lastupdated.xaml";
        private SortOrder _sortOrder;
        #endregion

        /// <summary>
        /// Reading this property creates the application folder if it is missing, so callers need
        /// not create it first.
        /// </summary>
        static String SaveFileAbsolutePath
        {
            get
            {
                String appdatafolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                appdatafolder = Path.Combine(appdatafolder, ApplicationFolderName);
                if (!Directory.Exists(appdatafolder))
                {
                    Directory.CreateDirectory(appdatafolder);
                }
                return Path.Combine(appdatafolder, SaveFileName);
            }
        }

        #region public methods
        /// <summary>
        /// Save collection to disk as xaml file
        /// </summary>
        public void SaveToDisk()
        {
            lock (TwitCollection.syncLock)
            {
                try
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    using (XmlWriter writer = XmlWriter.Create(SaveFileAbsolutePath, settings))
                    {
                        XamlWriter.Save(this, writer);
                        writer.Close();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Load collection from disk
        /// </summary>
        public static TwitCollection LoadFromDisk()
        {
            // This check runs outside the lock; a missing file yields an empty descending
            // collection rather than an error.
            if (!File.Exists(SaveFileAbsolutePath))
            {
                return new TwitCollection();
            }

            lock (TwitCollection.syncLock)
            {
                using (XmlReader reader = XmlReader.Create(SaveFileAbsolutePath))
                {
                    // The as cast gives null when the file's root element is not a TwitCollection.
                    TwitCollection results = XamlReader.Load(reader) as TwitCollection;
                    reader.Close();
                    return results;
                }
            }
        }
        #endregion

        #region overriden methods
        /// <summary>
        /// Sorted orders ignore the given index and place the item before the first element it
        /// beats; e.g. descending dates 10, 8, 5 with a new 7 insert at index 2. Ties go after
        /// existing equals, and an item beating none falls through to the given index, which Add
        /// passes as Count, so it goes last.
        /// </summary>
        protected override void InsertItem(Int32 index, Twit item)
        {
            switch (this._sortOrder)
            {
                case SortOrder.None:
                    base.InsertItem(index, item);
                    return;
                case SortOrder.Descending:
                    for (var i = 0; i < this.Count; i++)
                    {
                        if (item.CreatedDate > this[i].CreatedDate)
                        {
                            base.InsertItem(i, item);
                            return;
                        }
                    }
                    break;
                case SortOrder.Ascending:
                    for (var i = 0; i < this.Count; i++)
                    {
                        if (item.CreatedDate < this[i].CreatedDate)
                        {
                            base.InsertItem(i, item);
                            return;
                        }
                    }
                    break;
            }

            base.InsertItem(index, item);
        }
        /// <summary>
        /// Keeps the first count items, the newest in descending order, removing from the end
        /// backwards so lower indexes stay valid; e.g. 5 items with count 3 removes index 4 then 3,
        /// and a negative count removes all.
        /// </summary>
        public void TruncateAfter(Int32 count)
        {
            if (this.Count <= count) return;

            // chop it off at the older ones
            for (var i = this.Count - 1; i >= Math.Max(count, 0); i--)
            {
                this.RemoveItem(i);
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// The default order is descending, newest first.
        /// </summary>
        public TwitCollection()
            : this(SortOrder.Descending)
        {
        }
        public TwitCollection(SortOrder sortOrder)
        {
            this._sortOrder = sortOrder;
        }
        #endregion
    }
}
