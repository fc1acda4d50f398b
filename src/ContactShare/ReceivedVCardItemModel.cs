/*
 * Keeps the received vCards in Items and a second list in DeleteList. Entries come from two
 * sources: records pulled from the received-vCard service into TmpItems by PrepareView, and lists
 * saved as XML in isolated storage. LoadData moves TmpItems into Items and, for a full load, then
 * appends the stored list once. SaveAll writes both lists back when IsDirty is set.
 * IsDBOperationInProgress makes a load, prepare or save that starts while another is running skip
 * its work instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using nsh_com;

namespace ContactShare
{
    public class ReceivedVCardItemModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The incoming info file that FlushNewData deletes after new cards are taken in.
        /// </summary>
        private const string NSH_RECEIVED_VCARD_FILE_INFO = @"\Application Data\Public\nokia\NSH\contact\incoming.xml";
        private const string NSH_RECEIVED_VCARD_DIR = @"\Application Data\Public\nokia\NSH\INCOMING";

        /// <summary>
        /// Starts in single selection mode with nothing loaded, so the first AllData load reads the
        /// stored XML.
        /// </summary>
        public ReceivedVCardItemModel()
        {
            Items = new ObservableCollection<ReceivedVCardItem>();
            DeleteList = new ObservableCollection<ReceivedVCardItem>();

            TmpItems = new List<ReceivedVCardItem>();

            _isselectionmodesingle = true;
            IsDBLoaded = false;
        }

        /// <summary>
        /// Static, so every model instance shares these workers and any finalizer cancels the same
        /// ones.
        /// </summary>
        public static BackgroundWorker BackgroundWorker { get; set; }

        public static BackgroundWorker DeleteOperationBackgroundWorker { get; set; }

        /// <summary>
        /// CancelAsync only sets a request flag that the worker's own code has to check. Workers
        /// that do not support cancellation are left running.
        /// </summary>
        ~ReceivedVCardItemModel()
        {
            if (null != BackgroundWorker && BackgroundWorker.WorkerSupportsCancellation)
            {
                BackgroundWorker.CancelAsync();
            }

            if (null != DeleteOperationBackgroundWorker && DeleteOperationBackgroundWorker.WorkerSupportsCancellation)
            {
                DeleteOperationBackgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// AllData is 1, so NewData is 2.
        /// </summary>
        public enum DataLoadType
        {
            AllData = 1,
            NewData,
        }

        public ObservableCollection<ReceivedVCardItem> Items { get; private set; }
        public ObservableCollection<ReceivedVCardItem> DeleteList { get; private set; }
        /// <summary>
        /// Staging list that PrepareView fills and LoadNewlyReceivedVCards empties into Items.
        /// </summary>
        public List<ReceivedVCardItem> TmpItems;

        public bool IsListSelectionModeSingle
        {
            get { return _isselectionmodesingle; }

            set
            {
                // Every item's flag and visibility pair is rewritten, so the view switches between
                // toggle buttons and checkboxes at once.
                if (value != _isselectionmodesingle)
                {
                    _isselectionmodesingle = value;

                    foreach (ReceivedVCardItem item in Items)
                    {
                        item.IsItemSelectionModeSingle = _isselectionmodesingle;

                        if (_isselectionmodesingle)
                        {
                            item.IsToggleButtonVisible = Visibility.Visible;
                            item.IsCheckBoxVisible = Visibility.Collapsed;
                        }
                        else
                        {
                            item.IsToggleButtonVisible = Visibility.Collapsed;
                            item.IsCheckBoxVisible = Visibility.Visible;
                        }
                    }
                }
            }
        }

        private bool IsDBOperationInProgress { get; set; }
        private bool IsDBLoaded { get; set; }
        /// <summary>
        /// Set by each change that should be persisted. SaveAll does nothing while it is false.
        /// </summary>
        private bool IsDirty { get; set; }

        /// <summary>
        /// For AllData, pending new cards go into Items first and the stored list is appended after
        /// them, so new cards come before saved ones. The result reflects only the new-card step.
        /// </summary>
        public bool LoadData(DataLoadType type, bool bStartup = false)
        {
            bool IsSucceeded = false;

            switch (type)
            {
                case DataLoadType.AllData:
                    IsSucceeded = LoadNewlyReceivedVCards(bStartup);
                    LoadDataFromLocalDB();
                    // Set even if reading the XML failed, so later AllData calls never retry the
                    // stored lists.
                    IsDBLoaded = true;
                    break;

                case DataLoadType.NewData:
                    IsSucceeded = LoadNewlyReceivedVCards();
                    break;
            }

            return IsSucceeded;
        }

        /// <summary>
        /// Reads NSH.xml into Items and NSHDelList.xml into DeleteList. It runs only once per model
        /// and only when no other operation is marked in progress.
        /// </summary>
        private void LoadDataFromLocalDB()
        {
            if (!IsDBOperationInProgress && !IsDBLoaded)
            {
                IsDBOperationInProgress = true;

                try
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile("NSH.xml",
                                                                                         System.IO.FileMode.Open))
                        {
                            var serializer = new XmlSerializer(typeof(List<ReceivedVCardItem>));

                            List<ReceivedVCardItem> items = (List<ReceivedVCardItem>)serializer.Deserialize(stream);

                            foreach (ReceivedVCardItem item in items)
                            {
                                // Saved items are forced into single mode whatever the model's
                                // current mode is.
                                item.IsItemSelectionModeSingle = true;
                                item.IsCheckBoxVisible = Visibility.Collapsed;
                                item.IsToggleButtonVisible = Visibility.Visible;

                                Items.Add(item);
                            }
                        }
                    }

                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile("NSHDelList.xml",
                                                                                         System.IO.FileMode.Open))
                        {
                            var serializer = new XmlSerializer(typeof(List<ReceivedVCardItem>));

                            List<ReceivedVCardItem> items = (List<ReceivedVCardItem>)serializer.Deserialize(stream);

                            foreach (ReceivedVCardItem item in items)
                            {
                                DeleteList.Add(item);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Any failure ends the load silently, such as a missing NSH.xml on first run.
                // Because both reads share one try, a failed first read also skips the delete
                // list.
                IsDBOperationInProgress = false;
            }
        }

        /// <summary>
        /// Pulls every pending received-card record from the service into TmpItems without touching
        /// Items. LoadData later publishes them.
        /// </summary>
        public void PrepareView(bool showToast)
        {
            if (!IsDBOperationInProgress)
            {
                IsDBOperationInProgress = true;
                int counter = 0;
                bool bkeepselect = true;

                while (bkeepselect)
                {
                    string recordtime;
                    string cardscontactlist;
                    string namecontact;
                    string filepath = null;
                    bkeepselect = false;

                    // The service sets bkeepselect to ask for another pass. A null recordtime
                    // means that pass produced no card.
                    Nokia.ContactShare.VCard.ReceivedVCardService.GetReceivedVCardInfo(showToast, out recordtime, out cardscontactlist, out namecontact, out filepath, out bkeepselect);
                    if (null != recordtime)
                    {
                        // The object initializer runs after the constructor, so each setter raises
                        // events that have no listeners yet. An empty name becomes the localized
                        // unnamed text.
                        var item = new ReceivedVCardItem(_isselectionmodesingle) 
                            { 
                                TimeStamp = Int32.Parse(recordtime), 
                                ReceivedCardSecondaryText = " +" + cardscontactlist, 
                                ReceivedCardDisplayName = namecontact, 
                                FilePath = filepath    
                            };

                        TmpItems.Add(item);
                        counter++;
                    }
                }

                if (0 < counter)
                {
                    // One toast is posted per call, however many cards arrived, and none if zero
                    // arrived.
                    Nokia.ContactShare.VCard.ReceivedVCardService.PostMessageToast();
                }


                IsDBOperationInProgress = false;
            }
        }

        /// <summary>
        /// Deletes the incoming info file through the service. It is meant for after its records
        /// have been taken in.
        /// </summary>
        public void FlushNewData()
        {
            // Delete the temporary file content
            Nokia.ContactShare.VCard.ReceivedVCardService.DeleteFile(NSH_RECEIVED_VCARD_FILE_INFO);

            return;
        }

        /// <summary>
        /// With bStartup the staged cards are appended in order. Otherwise they are placed at the
        /// top.
        /// </summary>
        private bool LoadNewlyReceivedVCards(bool bStartup = false)
        {
            bool IsSucceeded = false;

            if (!IsDBOperationInProgress)
            {
                IsDBOperationInProgress = true;

                try
                {
                    if (bStartup)
                    {
                        foreach (ReceivedVCardItem item in TmpItems)
                        {
                            Items.Add(item);
                        }

                        TmpItems.Clear();
                    }
                    else
                    {
                        foreach (ReceivedVCardItem item in TmpItems)
                        {
                            // Inserting each card at index 0 reverses the staged order. For
                            // example, TmpItems [A, B] with Items [X] gives [B, A, X].
                            Items.Insert(0, item);
                        }

                        TmpItems.Clear();
                    }

                    // Marked dirty even when TmpItems was empty, so the next SaveAll writes the
                    // files anyway.
                    IsDirty = true;
                    IsSucceeded = true;
                }
                catch (System.Exception)
                {
                }

                IsDBOperationInProgress = false;
            }

            return IsSucceeded;
        }

        /// <summary>
        /// Rewrites NSH.xml and NSHDelList.xml from the current lists. It returns false when
        /// nothing changed or another operation is in progress.
        /// </summary>
        public bool SaveAll()
        {
            bool IsSucceeded = false;

            if (!IsDBOperationInProgress && IsDirty)
            {
                IsDBOperationInProgress = true;

                // Makes the secondary text getter return the bare value while the serializer reads
                // it.
                App.OnSaveMode = true;

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                try
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // FileMode.Create truncates any existing file, so the XML always matches
                        // the current list exactly.
                        using (IsolatedStorageFileStream stream = store.OpenFile( @"NSH.xml",
                                                                                         System.IO.FileMode.Create))
                        {
                            var serializer = new XmlSerializer(typeof(List<ReceivedVCardItem>));

                            using (XmlWriter writer = XmlWriter.Create(stream, settings))
                            {

                                List<ReceivedVCardItem> items = new List<ReceivedVCardItem>();

                                foreach (ReceivedVCardItem item in Items)
                                {
                                    items.Add(item);
                                }

                                serializer.Serialize(writer, items);

                                // Success is decided here. A later failure writing NSHDelList.xml
                                // is swallowed and does not change the result.
                                IsDirty = false;
                                IsSucceeded = true;
                            }
                        }
                    }

                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (IsolatedStorageFileStream stream = store.OpenFile(@"NSHDelList.xml",
                                                                                         System.IO.FileMode.Create))
                        {
                            var serializer = new XmlSerializer(typeof(List<ReceivedVCardItem>));

                            using (XmlWriter writer = XmlWriter.Create(stream, settings))
                            {
                                List<ReceivedVCardItem> items = new List<ReceivedVCardItem>();

                                foreach (ReceivedVCardItem item in DeleteList)
                                {
                                    items.Add(item);
                                }

                                serializer.Serialize(writer, items);                              
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                IsDBOperationInProgress = false;
                // Cleared after the try, so the getter regains its prefix even when saving failed.
                App.OnSaveMode = false;
            }

            return IsSucceeded;
        }

        /// <summary>
        /// An index outside Items throws ArgumentOutOfRangeException.
        /// </summary>
        public ReceivedVCardItem ItemAt(int index)
        {
            return Items[index];
        }

        /// <summary>
        /// Deletes the card's file through the service and drops the item from DeleteList. The
        /// list's own removal result is ignored, so this returns true even if the item was not in
        /// DeleteList.
        /// </summary>
        public bool Remove(ReceivedVCardItem item)
        {
            Nokia.ContactShare.VCard.ReceivedVCardService.DeleteFile(item.FilePath);
                        
            DeleteList.Remove(item);
            IsDirty = true;

            return true;
        }

        public bool Execute(ReceivedVCardItem item)
        {
            // The item's file path is placed into the launch URI unchanged as the ObexFilePath
            // query value.
            string param = string.Format("app://5B04B775-356B-4AA0-AAF8-6491FFEA5627/Default?ObexFilePath={0}", item.FilePath);

            nsh_com_service_t.launch_application(param);

            // Only the first open marks the item read and dirty. Later opens leave IsDirty as it
            // was.
            if (!item.IsRead)
            {
                item.IsRead = true;
                IsDirty = true;
            }

            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private bool _isselectionmodesingle;
    }
}
