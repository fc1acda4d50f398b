using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using ContactShare.Localization;
using System.Diagnostics;
using WindowsPhoneRecipes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.UserData;
using Microsoft.Xna.Framework;

namespace ContactShare
{
    /// <summary>
    /// This is the main application of this project
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        private PeriodicTask periodicTask;
        private string priodicTaskName;
        public bool agentsAreEnabled;
        public bool contactsLoadAtStartup;
        public bool receivedVCardsLoadAtStartup;
        public bool showToast;
        private ApplicationBarIconButton RcvdPivotItemDeleteButton;
        private ApplicationBarMenuItem RcvdPivotItemSelectAllMenu;
        private ApplicationBarMenuItem ApplicationBarAboutItem;
        private List<VCardContact> source;
        private Contacts contacts;
        private ChinesePinyin cp;
        private DispatcherTimer timer;

        // Constructor
        public MainPage()
        {
            priodicTaskName = "contactsSharePeriodicAgent";
            agentsAreEnabled = true;
            source = new List<VCardContact>();
            contacts = new Contacts();
            cp = new ChinesePinyin();

            InitializeComponent();
            BuildApplicationBar();
            // In case application has valid license
            if (App.RegistrationSuccess)
            {
                // Load contacts into page
                contacts.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(contacts_SearchCompleted);

                // Register an event indicating that this page has been initialized
                this.Loaded += (x, y) =>
                {

                    #region to update setting here
                    // Both load flags are false at this point, so the indicator is shown until
                    // both lists finish loading.
                    ToggleProgressBar();

                    // assume only one tile exists which is app
                    var appTile = (Microsoft.Phone.Shell.ShellTile.ActiveTiles).FirstOrDefault();
                    // FirstOrDefault is null when no tile exists, so the update is skipped instead
                    // of throwing.
                    if (appTile != null)
                    {
                        Microsoft.Phone.Shell.StandardTileData appTileData = new Microsoft.Phone.Shell.StandardTileData();
                        appTileData.BackgroundImage = new Uri("TileEmpty.png", UriKind.Relative);
                        appTile.Update(appTileData);
                    }

                    // found for function counting times, reset to zero
                    int nCount;
                    // The key is reset only when it already exists; a missing "Count" is left
                    // absent rather than created as zero.
                    if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("Count", out nCount))
                    {
                        IsolatedStorageSettings.ApplicationSettings["Count"] = 0; // reset value
                        IsolatedStorageSettings.ApplicationSettings.Save();
                    }

                    // Cleared before the search starts so the progress indicator stays visible
                    // until contacts_SearchCompleted sets it again.
                    contactsLoadAtStartup = false;
                    // Load contacts into collection in background thread with all data
                    contacts.SearchAsync(String.Empty, FilterKind.None, null);

                    receivedVCardsLoadAtStartup = false;

                    // The received list binds Items through this DataContext, so it must be set
                    // before PrepareView fills the view model.
                    this.DataContext = App.ReceivedVCardViewModel;
                    // Load receivedVCards into collection in background thread with all data
                    PrepareView(ReceivedVCardItemModel.DataLoadType.AllData, true /* startup */);

                    // Runs on every page load, so the agent is removed and re-added each time the
                    // page is loaded.
                    StartPeriodicTaskAgent();
                    #endregion
                };
            }
            else
            {
                this.InvalidDriverPopup.AcceptButtonTap += new EventHandler(InvalidDriverPopup_AcceptButtonTap);
                // Deferred to the dispatcher so the popup is shown after construction finishes and
                // the page is in the visual tree.
                Dispatcher.BeginInvoke(() =>
                {
                    this.ShowInvalidDriverScreen();
                });
            }
        }

        private void BuildApplicationBar()
        {
            // Set the page's ApplicationBar to a new instance of ApplicationBar.
            this.ApplicationBar = new ApplicationBar();

            // The buttons and menu items are created once here and only attached later by the
            // pivot and selection-mode handlers.
            RcvdPivotItemDeleteButton = new ApplicationBarIconButton(new Uri("\\icons\\appbar.delete.rest.png", UriKind.Relative));
            RcvdPivotItemDeleteButton.Text = Resource.ZenraviaVcardShareReceivedCardsPopupMenuText;
            RcvdPivotItemDeleteButton.Click += new EventHandler(RcvdPivotItemDeleteButton_Click);
            RcvdPivotItemSelectAllMenu = new ApplicationBarMenuItem(Resource.ZenraviaVcardShareReceivedCardsMenuSelectText);
            RcvdPivotItemSelectAllMenu.Click += new EventHandler(RcvdPivotItemSelectAllMenu_Click);
            ApplicationBarAboutItem = new ApplicationBarMenuItem(Resource.ZenraviaVcardShareAboutButtonText);
            ApplicationBarAboutItem.Click += new EventHandler(ApplicationBarAboutItem_Click);

            // No buttons or menu items are added yet; Pivot_SelectionChanged_1 fills the bar when
            // a pivot item becomes current.
            this.ApplicationBar.IsMenuEnabled = true;
        }

        private void ToggleProgressBar()
        {
            ProgressIndicator ind = SystemTray.ProgressIndicator;
            if (null == ind)
            {
                ind = new Microsoft.Phone.Shell.ProgressIndicator();
                // The indicator is created and attached once; later calls reuse the same instance.
                SystemTray.SetProgressIndicator(this, ind);
            }

            bool bProgressVisible = true;
            // hide once both lists are loaded
            if (contactsLoadAtStartup && receivedVCardsLoadAtStartup)
            {
                bProgressVisible = false;
            }

            ind.IsVisible = bProgressVisible;
            ind.IsIndeterminate = bProgressVisible; ;
        }

        #region event handlers
        private void lstMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires only on an added item, so clearing the selection does not navigate.
            if (e.AddedItems.Count > 0)
            {
                // Take the selected item
                var selectedItem = contactListGroups.SelectedItem as VCardContact;
                // Save it in global application context for the benefit of the detailspage
                App.con = selectedItem;
                App.cardData = new VCardData(App.con.Contact); // init obj to view detail
                // Navigate to the details page
                NavigationService.Navigate(new Uri("/Pages/ContactDetails.xaml", UriKind.Relative));
            }
        }

        private void lstMain_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Tap also navigates when an item is already selected, which SelectionChanged would
            // not report again.
            if (contactListGroups.SelectedItem is VCardContact)
            {
                // Take the selected item
                var selectedItem = contactListGroups.SelectedItem as VCardContact;
                // Save it in global application context for the benefit of the detailspage
                App.con = selectedItem;
                App.cardData = new VCardData(App.con.Contact); // init obj to view detail
                // Navigate to the details page
                NavigationService.Navigate(new Uri("/Pages/ContactDetails.xaml", UriKind.Relative));
            }
        }

        // When the search for contacts completes, use the sample data as the data context for the ListBox
        private void contacts_SearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            // Cleared first because a refresh from the contacts pivot runs the search again and
            // would otherwise duplicate entries.
            source.Clear();

            var items = e.Results;
            foreach (var r in items)
            {
                VCardContact vcard = new VCardContact(r);
                source.Add(vcard);
            }
            // Grouping keys come from convertToGroupHeader, so Chinese names fall under their
            // pinyin letter, e.g. a surname mapped to 'z' sorts with Latin names starting with z.
            IEnumerable<Group<VCardContact>> vcardByName = source.GroupBy(contact => convertToGroupHeader(DisplayNameOrFirstName(contact)).ToString())
                                        .OrderBy(c => c.Key)
                                        .Select(c => new Group<VCardContact>(c.Key.ToLower(), c));
            // SearchCompleted may arrive off the UI thread, so the list and progress indicator are
            // updated through the dispatcher.
            Dispatcher.BeginInvoke(() =>
                {
                    this.contactListGroups.ItemsSource = vcardByName;
                    contactsLoadAtStartup = true;
                    ToggleProgressBar();
                }
            );
        }
        #endregion

        #region helper functions for displayname of VCardContact in listbox
        private string DisplayNameOrFirstName(VCardContact contact)
        {
            String sTmp = String.Empty;

            if (null == contact)
            {
                return sTmp; // empty
            }

            // When the last name starts with a Chinese character, the last name is used as the
            // display key; otherwise the first name is used, falling back to the last name.
            if (null != contact.CompleteName) // try get first name and last name
            {
                char c = '#';
                if (!String.IsNullOrEmpty(contact.CompleteName.LastName))
                    c = contact.CompleteName.LastName[0];
                // '#' marks an empty last name, so IsChinese is not called for it.
                if (c != '#' && IsChinese(c)) // in case of chinese name
                {
                    sTmp = contact.CompleteName.LastName;
                }
                else
                {
                    sTmp = contact.CompleteName.FirstName; // use firstName first
                    if (String.IsNullOrEmpty(sTmp)) // null or empty
                    {
                        sTmp = contact.CompleteName.LastName;
                    }
                }
            }

            // without complete name, fill in with name
            if (null == contact.CompleteName)
            {
                sTmp = contact.Name.ToString();
            }

            return sTmp;
        }

        /// <summary>
        /// Returns a lowercase letter, a pinyin letter for Chinese, '#' for empty input and ASCII
        /// punctuation or digits, and any other character unchanged.
        /// </summary>
        private char convertToGroupHeader(String displayName)
        {
            // null or empty, use #
            if (!String.IsNullOrEmpty(displayName))
            {
                char c = Char.ToLower(displayName[0]);
                // is a letter
                if (Char.IsLetter(c))
                {
                    // is chinese
                    if (IsChinese(c))
                    {
                        char tmpPinyin = '\0';
                        // If no pinyin is found the Chinese character itself becomes the group
                        // key.
                        if (ConvertToPinyin(c, out tmpPinyin))
                        {
                            c = tmpPinyin;
                        }
                    }

                    return c; // letter in lower case,
                }
                else
                {
                    // use # for printable ASCII punctuation and digits
                    if (((char)0x0020 < c && (short)c < 'A') 										// punctuation
                        || ('Z' < c && c < 'a')																			// punctuation
                        || ('z' < c && (short)c < 127))
                    {										// other punctuation
                        return '#'; // use # for all punctuation and others
                    }

                    return c;
                }
            }

            // null or empty
            return '#';
        }
        #endregion

        /// <summary>
        /// Check to determine if the parameter is a valid character in Chinese
        /// </summary>
        /// <param name="c">The character to test</param>
        /// <returns>True if the character is a valid Chinese character</returns>
        private bool IsChinese(char c)
        {
            bool bRet = false;
            // A char holds only 16 bits, so the Extension B, C and D ranges above 0xFFFF can never
            // match here.
            int nCharUnicode = (int)c;

            if ((0x4DFF < nCharUnicode && nCharUnicode < 0x9FD0)            // CJK Unified Ideographs
                || (0x3401 < nCharUnicode && nCharUnicode < 0x4DC0)         // CJK Unified Ideographs Extension A
                || (0x1FFFF < nCharUnicode && nCharUnicode < 0x2A6E0)       // CJK Unified Ideographs Extension B
                || (0x2A6FF < nCharUnicode && nCharUnicode < 0x2B740)       // CJK Unified Ideographs Extension C
                || (0x2B73F < nCharUnicode && nCharUnicode < 0x2B820)       // CJK Unified Ideographs Extension D
                || (0xF8FF < nCharUnicode && nCharUnicode < 0xFB00)	        // CJK Compatibility Ideographs
            )
            {
                bRet = true;
            }

            return bRet;
        }

        private bool ConvertToPinyin(char c, out char pinyin)
        {
            bool bRet = false;
            pinyin = '\0';

            // Linear search of every dictionary entry; the first key whose string contains the
            // character wins, so dictionary order decides duplicates.
            foreach (KeyValuePair<char, string> pair in cp.PinyinDict)
            {
                if (pair.Value.Contains(c))
                {
                    pinyin = pair.Key;
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // In multiple selection on the received pivot, Back leaves multiple mode instead of
            // leaving the page.
            if ((1 == PivotItem.SelectedIndex) && (SelectionMode.Multiple == RcvdPivotItemListBox.SelectionMode))
            {
                // Force single selection mode
                this.RcvdPivotItemListBox.SelectedIndex = -1; // deselect all
                this.RcvdPivotItemListBox.SelectionMode = SelectionMode.Single;
                App.ReceivedVCardViewModel.IsListSelectionModeSingle = true;
                SetReceivedItemsSelectionMode(SelectionMode.Single);
                e.Cancel = true;
            }
            else
            {
                // Clearing the back stack makes Back from this page exit the app.
                while (NavigationService.CanGoBack)
                {
                    NavigationService.RemoveBackEntry();
                }
                base.OnBackKeyPress(e);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {            
            // While a recursive back navigation passes through, the page skips its state changes.
            if (NonLinearNavigationService.Instance.IsRecursiveBackNavigation)
            {
                return;
            }
            base.OnNavigatedTo(e);
            // Clears the selection so returning from a detail view does not keep the item selected
            // and reopen it.
            this.RcvdPivotItemListBox.SelectedIndex = -1;

            string idx;
            if (NavigationContext.QueryString.TryGetValue("pivot", out idx))
            {
                // A "pivot" query value must be a valid integer index; int.Parse throws otherwise.
                this.PivotItem.SelectedIndex = int.Parse(idx);
            }

            // Toasts are suppressed while the received pivot is showing.
            if (1 == PivotItem.SelectedIndex)
            {
                this.showToast = false;
            }
            else
            {
                this.showToast = true;
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (NonLinearNavigationService.Instance.IsRecursiveBackNavigation)
            {
                return;
            }
            base.OnNavigatedFrom(e);
            this.showToast = true;
        }
        #region CTA.DataSync
        private void RcvdPivotItemListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int nCount = RcvdPivotItemListBox.SelectedItems.Count;
            // A single selection in single mode opens the item; any other count switches the
            // selection mode to match it.
            if (1 == nCount && RcvdPivotItemListBox.SelectionMode == SelectionMode.Single)
            {
                var index = this.RcvdPivotItemListBox.SelectedIndex;
                ReceivedVCardItem tmpItem = App.ReceivedVCardViewModel.ItemAt(index);
                App.ReceivedVCardViewModel.Execute(tmpItem);
            }
            else
            {
                // Need update mode and viewmodel
                InitializeReceivedItem(nCount);
            }
        }

        // Manual Switch to multiple mode
        private void ToggleListBoxModeButton_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = this.RcvdPivotItemListBox.ItemContainerGenerator.ContainerFromItem((sender as Button).DataContext) as ListBoxItem;
            if (null != item)
            {
                // Passing 1 forces multiple mode before the tapped item is selected, so the
                // selection is kept rather than opening the item.
                InitializeReceivedItem(1);
                item.IsSelected = true; // maintain previously selected item
            }
        }

        private void InitializeReceivedItem(int selectedItemCount)
        {
            // Zero selected items returns to single mode; each branch changes the mode only when
            // it differs, avoiding repeated app bar rebuilds.
            if (selectedItemCount <= 0)
            {
                if (this.RcvdPivotItemListBox.SelectionMode != SelectionMode.Single)
                {
                    this.RcvdPivotItemListBox.SelectionMode = SelectionMode.Single;
                    App.ReceivedVCardViewModel.IsListSelectionModeSingle = true;
                    SetReceivedItemsSelectionMode(SelectionMode.Single);
                }
            }
            else
            {
                if (this.RcvdPivotItemListBox.SelectionMode != SelectionMode.Multiple)
                {
                    this.RcvdPivotItemListBox.SelectionMode = SelectionMode.Multiple;
                    App.ReceivedVCardViewModel.IsListSelectionModeSingle = false;
                    SetReceivedItemsSelectionMode(SelectionMode.Multiple);
                }
            }
        }

        private void RcvdPivotItemSelectAllMenu_Click(object sender, EventArgs e)
        {
            if (SelectionMode.Multiple == RcvdPivotItemListBox.SelectionMode)
            {
                RcvdPivotItemListBox.SelectAll();
            }
        }

        private void RcvdPivotItemDeleteButton_Click(object sender, EventArgs e)
        {
            // Items are taken from index 0 because removing an item from Items also drops it from
            // SelectedItems.
            while (0 < RcvdPivotItemListBox.SelectedItems.Count)
            {
                ReceivedVCardItem item = RcvdPivotItemListBox.SelectedItems[0] as ReceivedVCardItem;
                App.ReceivedVCardViewModel.DeleteList.Add(item);
                App.ReceivedVCardViewModel.Items.Remove(item);
            }
            
            DeleteOperation();
        }

        private void DeleteOperation()
        {
            // A worker that is still busy is not replaced; it deletes what was queued meanwhile, and
            // its completion starts another worker for what it missed.
            if (null != ReceivedVCardItemModel.DeleteOperationBackgroundWorker && ReceivedVCardItemModel.DeleteOperationBackgroundWorker.IsBusy)
            {
                return;
            }
            ReceivedVCardItemModel.DeleteOperationBackgroundWorker = new BackgroundWorker() { 
                WorkerReportsProgress = true, 
                WorkerSupportsCancellation = true };
            ReceivedVCardItemModel.DeleteOperationBackgroundWorker.DoWork += new DoWorkEventHandler((s, e1) =>
            {
                // The loop relies on Remove taking the item out of DeleteList; otherwise it would
                // never end.
                while (0 < App.ReceivedVCardViewModel.DeleteList.Count)
                {
                    ReceivedVCardItem tmp = App.ReceivedVCardViewModel.DeleteList[0];
                    App.ReceivedVCardViewModel.Remove(tmp);
                }
            });

            ReceivedVCardItemModel.DeleteOperationBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e1) =>
            {
                // no need to save for update these data
                if (0 < App.ReceivedVCardViewModel.DeleteList.Count)
                {
                    DeleteOperation();
                }
            });

            if (false == ReceivedVCardItemModel.DeleteOperationBackgroundWorker.IsBusy)
            {
                ReceivedVCardItemModel.DeleteOperationBackgroundWorker.RunWorkerAsync();
            }
        }

        private void Pivot_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // The bar is rebuilt for each pivot item; SetReceivedItemsSelectionMode clears it
            // again for the received pivot.
            ApplicationBar.Buttons.Clear();
            ApplicationBar.MenuItems.Clear();

            switch ((sender as Pivot).SelectedIndex)
            {
                case 0:
                    #region show contacts
                    ApplicationBar.MenuItems.Add(ApplicationBarAboutItem);

                    this.ApplicationBar.Mode = ApplicationBarMode.Minimized;

                    showToast = true;
                    // The contacts search is repeated only after the first load has completed, so
                    // a refresh never overlaps the startup search.
                    if (contactsLoadAtStartup) // refresh if could
                    {
                        contacts.SearchAsync(String.Empty, FilterKind.None, null);
                    }
                    #endregion
                    break;
                case 1:
                    #region show received
                    this.ApplicationBar.Mode = ApplicationBarMode.Default;

                    showToast = false; // hide toast
                    if (RcvdPivotItemListBox.SelectionMode == SelectionMode.Single)
                    {
                        SetReceivedItemsSelectionMode(SelectionMode.Single);
                    }
                    else
                    {
                        SetReceivedItemsSelectionMode(SelectionMode.Multiple);
                    }
                    #endregion
                    break;
                default:
                    break;
            }
        }

        private void RcvdPivotItemContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            ReceivedVCardItem vcItem = (sender as MenuItem).DataContext as ReceivedVCardItem;
            App.ReceivedVCardViewModel.DeleteList.Add(vcItem);
            App.ReceivedVCardViewModel.Items.Remove(vcItem);

            DeleteOperation();
        }
        #endregion

        #region Load Model
        /// <summary>
        /// bStartup is passed to LoadData; the worker is replaced on each call, every 30 seconds
        /// after startup, unless the previous load is still running.
        /// </summary>
        private void PrepareView(ReceivedVCardItemModel.DataLoadType type, bool bStartup=false)
        {
            if (null != ReceivedVCardItemModel.BackgroundWorker && ReceivedVCardItemModel.BackgroundWorker.IsBusy)
            {
                return;
            }
            ReceivedVCardItemModel.BackgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true };
            ReceivedVCardItemModel.BackgroundWorker.DoWork += new DoWorkEventHandler((s, e) =>
            {
                // Selection
                // All Data, Prepare View for the first time
                App.ReceivedVCardViewModel.PrepareView(showToast);
            });

            ReceivedVCardItemModel.BackgroundWorker.RunWorkerCompleted += (s, e) =>
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        // update sequence: load, save, flush
                        if (App.ReceivedVCardViewModel.LoadData(type, bStartup) && App.ReceivedVCardViewModel.SaveAll())
                        {
                            App.ReceivedVCardViewModel.FlushNewData();
                        }

                        // This block runs after the first load each time the page is loaded;
                        // the 30 second timer starts only once.
                        if (false == receivedVCardsLoadAtStartup)
                        {
                            receivedVCardsLoadAtStartup = true;
                            ToggleProgressBar();
                            StartPeriodicTask();

                            // in case there is remain data in queue
                            if (App.ReceivedVCardViewModel.DeleteList.Count > 0)
                            {
                                DeleteOperation();
                            }
                        }
                    });
                };

            if (false == ReceivedVCardItemModel.BackgroundWorker.IsBusy)
            {
                ReceivedVCardItemModel.BackgroundWorker.RunWorkerAsync();
            }
        }

        // periodic timer
        private void StartPeriodicTask()
        {
            // The timer is kept, so a page that is loaded again does not start a second one; it
            // runs for the rest of the page's life.
            if (null != timer)
            {
                return;
            }
            // 30000ms -> 30 sec, normal speed for UI
            timer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, 30000) };
            timer.Tick += new EventHandler(PeriodicTaskHandler);
            timer.Start();
        }

        private void PeriodicTaskHandler(object sender, EventArgs e)
        {
            PrepareView(ReceivedVCardItemModel.DataLoadType.NewData);
        }

        private void StartPeriodicTaskAgent()
        {
            agentsAreEnabled = true;

            periodicTask = ScheduledActionService.Find(priodicTaskName) as PeriodicTask;

            // If the task already exists and background agents are enabled for the
            // application, you must remove the task and then add it again to update 
            // the schedule
            if (periodicTask != null)
            {
                RemoveAgent(priodicTaskName);
            }

            periodicTask = new PeriodicTask(priodicTaskName);

            // The description is required for periodic agents. This is the string that the user
            // will see in the background services Settings page on the device.
            periodicTask.Description = "This demonstrates a resource-intensive task.";

            // Place the call to Add in a try block in case the user has disabled agents.
            try
            {
                ScheduledActionService.Add(periodicTask);

                // Use LaunchForTest to launch the agent in one minute.
                ScheduledActionService.LaunchForTest(priodicTaskName, TimeSpan.FromSeconds(60));                
            }
            catch (InvalidOperationException exception)
            {
                // Only the disabled-agent case is reported to the user; other
                // InvalidOperationExceptions are ignored.
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show("Background agents for this application have been disabled by the user.");
                    agentsAreEnabled = false;
                }
            }
            catch (SchedulerServiceException)
            {
                // No user action required.
            }
        }

        private void RemoveAgent(string name)
        {
            try
            {
                // Failures are ignored so that a missing task does not prevent adding a new one.
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region old code region about
        private void ApplicationBarAboutItem_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/pages/AboutPage.xaml", UriKind.Relative));
        }
        #endregion

        private void InvalidDriverPopup_AcceptButtonTap(object sender, EventArgs e)
        {
            // Game.Exit is used to close the application after the popup is accepted.
            Game game = new Game();
            game.Exit();
        }

        private void ShowInvalidDriverScreen()
        {
            // The bar is hidden so no app bar command can be used while the popup is shown.
            if (this.ApplicationBar != null)
            {
                this.ApplicationBar.IsVisible = false;
            }
            this.InvalidDriverPopup.Visibility = Visibility.Visible;
        }
        private void SetReceivedItemsSelectionMode(System.Windows.Controls.SelectionMode mode)
        {
            ApplicationBar.Buttons.Clear();
            ApplicationBar.MenuItems.Clear();

            // Single mode shows only About, in a minimized bar; multiple mode adds Delete and
            // Select All.
            if (SelectionMode.Single == mode)
            {
                this.ApplicationBar.Mode = ApplicationBarMode.Minimized;
            }
            else
            {
                ApplicationBar.Buttons.Add(RcvdPivotItemDeleteButton);
                ApplicationBar.MenuItems.Add(RcvdPivotItemSelectAllMenu);
                this.ApplicationBar.Mode = ApplicationBarMode.Default;
            }
            ApplicationBar.MenuItems.Add(ApplicationBarAboutItem);
        }
    }
}
