/*
 * Lets the user build a semicolon-separated list of recipients in a text box and then sends the
 * shared card as SMS to each distinct number. Recipients come from typing, from a contact search
 * on the unfinished fragment, or from the phone number chooser. SetRecipients keeps the recipients
 * collection in step with the entries in the text, and LastUnfinishedEntry supplies the fragment
 * to search and count. A send runs on a BackgroundWorker: SendSMS resets the shared isError flag
 * and starts bW_DoWork, which submits and polls the messages, and bW_RunWorkerCompleted then
 * either reports failure or clears the page and navigates to the main page. SetVCardText renders
 * the card's selected fields each time the page is navigated to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows.Navigation;
using Microsoft.Phone.UserData;

namespace ContactShare.Pages
{
    public partial class SendSmsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Pairs a display name with a phone number for both search results and chosen recipients.
        /// It has no Equals override, so Contains and IndexOf on its collections compare instances
        /// by reference.
        /// </summary>
        public class NameNumber
        {
            public string Name { get; set; }
            public string Number { get; set; }

            /// <summary>
            /// Both values default to the empty string, so an instance built without arguments
            /// holds empty strings rather than nulls.
            /// </summary>
            public NameNumber(string name = "", string number = "")
            {
                this.Name = name;
                this.Number = number;
            }
        }
        /// <summary>
        /// A new chooser is created on each press of the add button, and its Completed handler is
        /// subscribed on that new instance.
        /// </summary>
        private PhoneNumberChooserTask phoneNumberChooserTask;

        /// <summary>
        /// One Contacts instance serves every search; its results arrive in
        /// contacts_SearchCompleted, subscribed in the constructor.
        /// </summary>
        private Contacts contacts = new Contacts();
        
        /// <summary>
        /// Runs bW_DoWork off the UI thread. IsBusy is checked wherever the send button is
        /// re-enabled, so a send in progress cannot be started a second time from the button.
        /// </summary>
        private BackgroundWorker bW = new BackgroundWorker();

        /// <summary>
        /// Written by bW_DoWork on the worker thread and read by bW_RunWorkerCompleted; SendSMS
        /// sets it back to false before each run.
        /// </summary>
        private bool isError = false;

        /// <summary>
        /// Data context of SearchResultList. Each completed search that finds contacts with numbers
        /// replaces its contents.
        /// </summary>
        public ObservableCollection<NameNumber> ContactSearchResults
                                = new ObservableCollection<NameNumber>();
        
        /// <summary>
        /// Recipients chosen so far, kept in step with the text by SetRecipients. Several entries
        /// may share one number; UniqueRecipients collapses those before counting or sending.
        /// </summary>
        private ObservableCollection<NameNumber> recipients
                                = new ObservableCollection<NameNumber>();

        /// <summary>
        /// Wires the key, focus and search handlers, binds the search list and sets the worker up
        /// without progress reports or cancellation. Buttons[0] of the application bar is the send
        /// button throughout the page.
        /// </summary>
        public SendSmsPage()
        {
            InitializeComponent();

            this.RecipientText.KeyUp += new KeyEventHandler(RecipientText_KeyUp);
            contacts.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(contacts_SearchCompleted);
            RecipientText.GotFocus += new RoutedEventHandler(RecipientText_GotFocus);
            SearchResultList.DataContext = ContactSearchResults;

            // Appends a colon to the label text as it comes from the markup.
            RecipientToText.Text += ":";

            ApplicationBarIconButton appBarButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appBarButton.Text = Localization.Resource.ZenraviaVcardShareSendButtonText;

            bW.WorkerReportsProgress = false;
            bW.WorkerSupportsCancellation = false;
            bW.DoWork += new DoWorkEventHandler(bW_DoWork);
            bW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bW_RunWorkerCompleted);
        }

        /// <summary>
        /// On a recursive back navigation it returns at once, skipping both the base handling and
        /// the refresh. Otherwise it re-renders the card and re-enables send when recipients exist
        /// and no send is running.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (WindowsPhoneRecipes.NonLinearNavigationService.Instance.IsRecursiveBackNavigation)
            {
                return;
            }

            base.OnNavigatedTo(e);
            
            SetVCardText();

            if (0 < recipients.Count && ! bW.IsBusy)
            {
                ApplicationBarIconButton appBarButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                appBarButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Paints both the background and the border with the theme background brush when the box
        /// gains focus.
        /// </summary>
        private void RecipientText_GotFocus(object sender, RoutedEventArgs e)
        {
            RecipientText.Background = (SolidColorBrush) Application.Current.Resources["PhoneBackgroundBrush"];
            RecipientText.BorderBrush = (SolidColorBrush)Application.Current.Resources["PhoneBackgroundBrush"];
        }

        /// <summary>
        /// Runs on the UI thread once bW_DoWork returns. It hides the progress bar first in both
        /// outcomes. On failure it shows the error and re-enables send only if recipients remain.
        /// On success it clears the text, the search results and the recipients before navigating,
        /// so the next visit starts empty.
        /// </summary>
        private void bW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBarGrid.Visibility = System.Windows.Visibility.Collapsed;
            ProgressBar.IsIndeterminate = false;

            if (isError)
            {
                MessageBox.Show(Localization.Resource.ZenraviaVCardShareSendSendingErrorText,
                    Localization.Resource.ZenraviaVCardShareSendSendingErrorTitleText,
                    MessageBoxButton.OK);

                if (0 < recipients.Count)
                {
                    ApplicationBarIconButton appBarButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                    appBarButton.IsEnabled = true;
                }
            }
            else
            {
                RecipientText.Text = string.Empty;
                ContactSearchResults.Clear();
                recipients.Clear();
                base.NavigationService.Navigate(new Uri("/Pages/Mainpage.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Typed text is committed with SetRecipients first, so those entries are recipients before
        /// the chooser takes over the screen.
        /// </summary>
        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(RecipientText.Text))
            {
                this.SetRecipients();
            }

            phoneNumberChooserTask = new PhoneNumberChooserTask();
            phoneNumberChooserTask.Completed += phoneNumberChooserTask_Completed;

            try
            {
                phoneNumberChooserTask.Show();
            }
            catch (System.InvalidOperationException)
            {
                // An InvalidOperationException from Show is caught and reported in a message box
                // instead of escaping the handler.
                MessageBox.Show("SendSmsPage.AddButtonClick: an error showing a number chooser task");
            }
        }

        /// <summary>
        /// Sends only when the box holds text. SetRecipients turns that text into recipients first,
        /// and SendSMS starts only if that leaves at least one.
        /// </summary>
        private void AppBarButtonClick(object sender, EventArgs e)
        {
            if (0 < RecipientText.Text.Length)
            {
                this.SetRecipients();

                if (0 < recipients.Count(r => true))
                {
                    this.SendSMS();
                }
            }
        }

        /// <summary>
        /// On OK it appends the chosen display name and "; ", first adding a separator if the text
        /// does not already end in one, and moves the caret to the end. For example "Ann" becomes
        /// "Ann; Bob; ". Cancel and any other result leave everything unchanged.
        /// </summary>
        private void phoneNumberChooserTask_Completed(object sender, PhoneNumberResult e)
        {
            switch (e.TaskResult)
            {
                case TaskResult.OK:
                    // add separator to previous entry if needed
                    if (RecipientText.Text != String.Empty && ! RecipientText.Text.EndsWith("; "))
                    {
                        RecipientText.Text += "; ";
                    }
                    RecipientText.Text += e.DisplayName + "; ";
                    RecipientText.SelectionStart = RecipientText.Text.Length;

                    // A recipient is added only when the chooser returned a non-empty number; the
                    // name is still written into the text either way.
                    if (string.Empty != e.PhoneNumber)
                    {
                        NameNumber nn = new NameNumber(e.DisplayName, e.PhoneNumber);
                        if (! recipients.Contains(nn))
                        {
                            AddRecipient(nn);
                        }
                    }

                    // The send button is enabled after every OK result, including one that
                    // returned no number.
                    ApplicationBarIconButton appBarButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                    appBarButton.IsEnabled = true;

                    break;
                case TaskResult.Cancel:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles keys by kind: Back edits entries or searches, Enter closes the current entry,
        /// Key.Unknown acts only when the text now ends in ';', and every other key searches
        /// contacts for the unfinished entry.
        /// </summary>
        public void RecipientText_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Back:
                    // in delete situation, assure SelectionStart is at end of text
                    if (0 < RecipientText.Text.Length)
                    {
                        // With the caret at the end, a trailing ';' means a whole entry is
                        // removed; anything else is treated as a fragment to search.
                        if (RecipientText.SelectionStart == RecipientText.Text.Length)
                        {
                            // if has a separator, delete previous entry
                            if (RecipientText.Text.EndsWith(";"))
                            {
                                // remove last separator
                                RecipientText.Text = RecipientText.Text.Remove(RecipientText.Text.Length - 1);
                                // remove back to last separator
                                int cursorPos = RecipientText.Text.LastIndexOf(";");
                                // No separator left means the text held a single entry, so the box
                                // is emptied.
                                if (-1 == cursorPos)
                                {
                                    RecipientText.Text = "";
                                }
                                else
                                {
                                    // Cuts just after the separator and the space that follows it.
                                    // For "Ann; Bob;" the trailing ';' goes first, giving "Ann;
                                    // Bob"; the last ';' is at 3, and Remove(5) leaves "Ann; ".
                                    RecipientText.Text = RecipientText.Text.Remove(cursorPos + 2);
                                    RecipientText.SelectionStart = RecipientText.Text.Length;
                                }

                                RecipientText.SelectionStart = RecipientText.Text.Length;

                                // update list
                                SetRecipients();
                            }
                            else // no separator, so it can be searched
                            {
                                // The fragment after the last separator is searched by display
                                // name; an empty fragment starts no search.
                                string searchText = LastUnfinishedEntry();
                                if (0 < searchText.Length)
                                {
                                    contacts.SearchAsync(searchText,FilterKind.DisplayName, null);
                                }
                            }
                        }
                        else // a selected entry has been deleted, or there might be text left that need to be deleted
                            // in the middle of string deleted
                            if (RecipientText.Text.IndexOf(';') > -1)
                            {
                                // The caret is inside the text. end is the first ';' at or after
                                // the caret; if there is none, nothing is removed.
                                int end = RecipientText.Text.IndexOf(';', RecipientText.SelectionStart);
                                
                                if (end > -1)
                                {
                                    int start = -1;

                                    // Finds the last ';' before the caret. Each pass jumps i to
                                    // the next ';' at or after i, and the loop's i++ then steps
                                    // past it; a ';' at or past the caret, or none at all, ends
                                    // the search. A ';' at index 0 is not taken as start.
                                    for (int i = 0; i < RecipientText.SelectionStart; i++)
                                    {
                                        i = RecipientText.Text.IndexOf(';', i);

                                        if (0 < i && i < RecipientText.SelectionStart)
                                        {
                                            start = i;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    // start == -1 means the caret sits in the first entry. For
                                    // "Ann; Bob; " with the caret at 2, end is 3 and Remove(0, 5)
                                    // leaves "Bob; ".
                                    if (start == -1)
                                    {
                                        RecipientText.Text = RecipientText.Text.Remove(0, end + 2);
                                        RecipientText.SelectionStart = RecipientText.Text.Length;
                                    }
                                    else
                                    {
                                        // Removes from the previous separator up to the next one.
                                        // For "Ann; Bob; Cy; " with the caret at 7, start is 3 and
                                        // end is 8, so Remove(3, 5) drops "; Bob" and leaves "Ann;
                                        // Cy; ".
                                        RecipientText.Text = RecipientText.Text.Remove(start, end - start);
                                        RecipientText.SelectionStart = RecipientText.Text.Length;
                                    }

                                    // The text lost an entry, so the recipients are reconciled
                                    // with it.
                                    SetRecipients();
                                }
                            }

                    }
                    else
                    {
                        // An empty box also clears and hides the search results.
                        ContactSearchResults.Clear();
                        SearchResultList.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    break;
                case Key.Enter:
                    if (0 < RecipientText.Text.Length)
                    {
                        // Enter closes the current entry with a separator and reconciles, so the
                        // typed entry becomes a recipient if SetRecipients accepts it.
                        RecipientText.Text += "; ";
                        RecipientText.SelectionStart = RecipientText.Text.Length;

                        this.SetRecipients();
                    }
                    break;
                // The trailing ';' is removed and then written back in the "; " form the other
                // handlers expect.
                case Key.Unknown:
                    if (0 < RecipientText.Text.Length && RecipientText.Text.EndsWith(";"))
                    {
                        // remove separator
                        RecipientText.Text = RecipientText.Text.Remove(RecipientText.Text.Length - 1);

                        if (0 < RecipientText.Text.Length)
                        {
                            int cursorPos = RecipientText.Text.LastIndexOf(';');

                            // Non-blank text after an earlier ';' is rewritten as " name; ", so
                            // "Ann;Bob;" becomes "Ann; Bob; "; blank text there becomes a single
                            // space. A ';' typed right after another leaves cursorPos at the last
                            // character, and that separator is removed too, so "Ann;;" becomes
                            // "Ann". With no earlier ';', or one at index 0, the text is trimmed
                            // and closed with "; ".
                            if (0 < cursorPos && cursorPos < RecipientText.Text.Length - 1)
                            {
                                // there is text to be added as recipient before the separator
                                string singleRecipient = RecipientText.Text.Substring(cursorPos + 1);
                                RecipientText.Text = RecipientText.Text.Remove(cursorPos + 1);
                                singleRecipient = singleRecipient.Trim();
                                if (string.Empty != singleRecipient)
                                {
                                    RecipientText.Text += " " + singleRecipient + "; ";
                                }
                                else
                                {
                                    RecipientText.Text += " ";
                                }
                            }
                            else if (cursorPos == RecipientText.Text.Length - 1)
                            {
                                // there is nothing to be added
                                RecipientText.Text = RecipientText.Text.Remove(RecipientText.Text.Length - 1);
                            }
                            else
                            {
                                // forget trailing white space and add '; '
                                RecipientText.Text = RecipientText.Text.Trim();
                                if (string.Empty != RecipientText.Text)
                                {
                                    RecipientText.Text += "; ";
                                }
                            }
                            RecipientText.SelectionStart = RecipientText.Text.Length;
                        }

                        // update list
                        SetRecipients();
                    }
                    break;
                case Key.Tab:
                default:
                    // Every other key, Tab included, searches contacts for the unfinished entry
                    // when one exists.
                    string unFinished = LastUnfinishedEntry();
                    if (0 < unFinished.Length)
                    {
                        contacts.SearchAsync(unFinished, FilterKind.DisplayName, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Keeps only contacts with at least one phone number and lists each with its first number.
        /// When none qualify, the list is hidden but the previous results stay in the collection.
        /// Null results change nothing.
        /// </summary>
        private void contacts_SearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            if (null != e.Results)
            {
                List<Contact> contactsWithNumbers = new List<Contact>();

                if (0 < e.Results.Count(r => true))
                {
                    foreach (Contact contact in e.Results)
                    {
                        if (0 < contact.PhoneNumbers.Count(pl => true))
                        {
                            contactsWithNumbers.Add(contact);
                        }
                    }
                }

                if (0 < contactsWithNumbers.Count)
                {
                    ContactSearchResults.Clear();
                    foreach (Contact contact in contactsWithNumbers)
                    {
                        NameNumber result
                            = new NameNumber(
                                    contact.DisplayName,
                                    contact.PhoneNumbers.ElementAt(0).PhoneNumber
                                );

                        ContactSearchResults.Add(result);
                    }

                    SearchResultList.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    SearchResultList.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// IndexOf and ElementAt return the same instance as the added item, since NameNumber
        /// compares by reference. The instance is added as a recipient, and the unfinished fragment
        /// is replaced by its name. For "Ann; Bo" and a pick of "Bob", the text becomes "Ann; Bob;
        /// ". The list is hidden in every case.
        /// </summary>
        private void SearchResultList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (0 < e.AddedItems.Count)
            {
                NameNumber selected
                    = ContactSearchResults.ElementAt(
                            ContactSearchResults.IndexOf(
                                (NameNumber)e.AddedItems[0]
                            )
                        );

                AddRecipient(selected);

                string unfinishedEntry = LastUnfinishedEntry();
                if (0 < unfinishedEntry.Length)
                {
                    // The fragment may be trimmed, so the cut starts where it stands, dropping any
                    // spaces after it too.
                    RecipientText.Text = RecipientText.Text.Remove(
                                            RecipientText.Text.LastIndexOf(unfinishedEntry, StringComparison.Ordinal)
                                        );
                }

                RecipientText.Text += selected.Name + "; ";
            }
            SearchResultList.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Recomputes the message count label and the send button on every edit. Send is enabled
        /// whenever there is text or a recipient and no send is running, even before SetRecipients
        /// has produced any recipients. The search list is hidden once no unfinished entry is left.
        /// </summary>
        private void RecipientText_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplicationBarIconButton appBarButton = (ApplicationBarIconButton) ApplicationBar.Buttons[0];
            if (0 < recipients.Count || 0 < RecipientText.Text.Length)
            {
                if (1 == NumberOfMessages())
                {
                    // NumberOfMessages is recomputed for each test here. For example, 2 datagrams
                    // per card and 3 recipients give 6, so the plural text reads with "%s"
                    // replaced by 6.
                    RecipientAmountText.Text = Localization.Resource.ZenraviaVCardShareSendVcardMessageDialogMessageAmountSingularText;
                }
                else if (1 < NumberOfMessages())
                {
                    RecipientAmountText.Text = Localization.Resource.ZenraviaVCardShareSendVcardMessageDialogMessageAmountText.Replace("%s", NumberOfMessages().ToString());
                }
                else
                {
                    RecipientAmountText.Text = string.Empty;
                }

                if (!bW.IsBusy)
                {
                    appBarButton.IsEnabled = true;
                }
            }
            else
            {
                RecipientAmountText.Text = string.Empty;
                appBarButton.IsEnabled = false;
            }

            if (string.Empty == LastUnfinishedEntry())
            {
                SearchResultList.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With back history, the default handling is cancelled and the page goes back through
        /// NavigationService; without it, the default handling proceeds.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
 
            if (this.NavigationService.CanGoBack)
            {
                e.Cancel = true;
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It sends one message per unique recipient that has a number,
        /// then polls every message's datagram statuses once a second. The loop ends when nothing
        /// is pending, or marks an error once the pass limit is reached.
        /// </summary>
        private void bW_DoWork(object sender, DoWorkEventArgs e)
        {
            if (0 < UniqueRecipients().Count(r => true))
            {
                // The SMS text is built once and reused for every recipient.
                string vcard = App.cardData.ToSmsString();
                List<uint> messageIds = new List<uint>();

                foreach (NameNumber number in UniqueRecipients())
                {
                    // Recipients with an empty number are skipped, so messageIds can hold fewer
                    // ids than there are recipients.
                    if (number.Number != string.Empty)
                    {
                        uint messageId = nsh_com.nsh_com_service_t.send_message(vcard, number.Number);
                        messageIds.Add(messageId);
                    }
                }

                nsh_com.nsh_com_service_t.datagram_status_t[] s;
                uint[] messages;
                bool working = true;
                var datagrams = nsh_com.nsh_com_service_t.count_datagrams(App.cardData.ToSmsString());
                // The limit scales with the work. For 3 recipients and 2 datagrams per message it
                // is 60, so the loop makes at most 61 passes of about a second each.
                var limit = (UniqueRecipients().Count * datagrams) * 10;
                for (int j = 0; j <= limit; j++)
                {
                    // Set again each pass; any datagram still pending clears it.
                    working = true;
                    foreach (uint messageId in messageIds)
                    {
                        // Fills s with one status per datagram of this message.
                        nsh_com.nsh_com_service_t.message_status(messageId, out s, out messages);

                        for (int i = 0; i < s.Count(all => true); i++)
                        {
                            // A status of not_sent or error_sending marks the whole send as
                            // failed. The break leaves only this message's loop; the remaining
                            // messages are still checked.
                            if (nsh_com.nsh_com_service_t.datagram_status_t.not_sent == s[i] ||
                                nsh_com.nsh_com_service_t.datagram_status_t.error_sending == s[i])
                            {
                                isError = true;

                                break;
                            }
                            else if (nsh_com.nsh_com_service_t.datagram_status_t.error_callback == s[i] ||
                                     nsh_com.nsh_com_service_t.datagram_status_t.queued == s[i] ||
                                     nsh_com.nsh_com_service_t.datagram_status_t.sending == s[i])
                            {
                                // error_callback, queued or sending count as still pending, which
                                // clears working for this pass.
                                working = false;
                            }
                        }
                    }

                    // working still true means no datagram is pending, so the handles are closed
                    // and polling ends, whether or not isError was set. If datagrams are still
                    // pending on the last pass, the handles are closed and the send is marked
                    // failed.
                    if (working)
                    {
                        foreach (uint messageId in messageIds)
                        {
                            nsh_com.nsh_com_service_t.message_close(messageId);
                        }

                        break;
                    }
                    else if (j >= limit)
                    {
                        foreach (uint messageId in messageIds)
                        {
                            nsh_com.nsh_com_service_t.message_close(messageId);
                        }

                        isError = true;

                        break;
                    }

                    // Waits a second between passes; the wait blocks only the worker thread.
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Runs only with at least one recipient. It moves focus to the page, shows the
        /// indeterminate progress bar and disables send before starting the worker. The disabled
        /// button keeps a second press from calling RunWorkerAsync while the worker is busy, which
        /// BackgroundWorker rejects with an exception.
        /// </summary>
        private void SendSMS()
        {
            if (0 < recipients.Count(r => true))
            {
                base.Focus();

                ProgressBarGrid.Visibility = System.Windows.Visibility.Visible;
                ProgressBar.IsIndeterminate = true;

                ApplicationBarIconButton appBarButton = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
                appBarButton.IsEnabled = false;

                isError = false;
                bW.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Rebuilds both text blocks from App.cardData. Each non-empty item becomes a line ending
        /// in "\r", prefixed by a localized label. A missing contact name falls back to the unnamed
        /// text.
        /// </summary>
        private void SetVCardText()
        {
            VCardNameText.Text = string.Empty;
            VCardText.Text = string.Empty;
            string lineBreak = "\r";

            if (!string.IsNullOrEmpty(App.cardData.ContactName))
            {
                VCardNameText.Text = App.cardData.ContactName;
            }
            else
            {
                VCardNameText.Text = Localization.Resource.ZenraviaVCardShareReceivedUnnamedText;
            }

            if (0 < App.cardData.SelectedPhoneNumbers.Count(pn => true))
            {
                // The converter maps each number's Kind to its display label; the email and
                // address converters work the same way.
                PhoneNumberKindConverter pnc = new PhoneNumberKindConverter();
                for (int i = 0; i < App.cardData.SelectedPhoneNumbers.Count(pn => true); i++)
                {
                    if (!string.IsNullOrEmpty(App.cardData.SelectedPhoneNumbers.ElementAt(i).PhoneNumber))
                    {
                        VCardText.Text += (string)pnc.Convert(App.cardData.SelectedPhoneNumbers.ElementAt(i).Kind, typeof(string), null, null) + " ";
                        VCardText.Text += App.cardData.SelectedPhoneNumbers.ElementAt(i).PhoneNumber;
                        VCardText.Text += lineBreak;
                    }
                }
            }

            if (0 < App.cardData.SelectedEMailIds.Count(em => true))
            {
                EmailAddressKindConverter emc = new EmailAddressKindConverter();
                for (int i = 0; i < App.cardData.SelectedEMailIds.Count(em => true); i++)
                {
                    if (null != App.cardData.SelectedEMailIds.ElementAt(i).EmailAddress && string.Empty != App.cardData.SelectedEMailIds.ElementAt(i).EmailAddress)
                    {
                        VCardText.Text += (string)emc.Convert(App.cardData.SelectedEMailIds.ElementAt(i).Kind, typeof(string), null, null) + " ";
                        VCardText.Text += App.cardData.SelectedEMailIds.ElementAt(i).EmailAddress + lineBreak;
                    }
                }
            }

            // Every selected address gets a label and a line, even when all its parts are empty.
            // Parts are joined with spaces, except after Building and CountryRegion.
            if (0 < App.cardData.SelectedAddresses.Count(adr => true))
            {
                for (int i = 0; i < App.cardData.SelectedAddresses.Count(adr => true); i++)
                {
                    AddressKindConverter adrc = new AddressKindConverter();
                    VCardText.Text += (string)adrc.Convert(App.cardData.SelectedAddresses.ElementAt(i).Kind, typeof(string), null, null) + " ";
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.AddressLine1 && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.AddressLine1)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.AddressLine1 + " ";
                    }
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.AddressLine2 && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.AddressLine2)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.AddressLine2 + " ";
                    }
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.Building && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.Building)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.Building;
                    }
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.FloorLevel && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.FloorLevel)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.FloorLevel + " ";
                    }
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.City && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.City)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.City + " ";
                    }
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.PostalCode && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.PostalCode)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.PostalCode + " ";
                    }
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.StateProvince && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.StateProvince)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.StateProvince + " ";
                    }
                    if (null != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.CountryRegion && string.Empty != App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.CountryRegion)
                    {
                        VCardText.Text += App.cardData.SelectedAddresses.ElementAt(i).PhysicalAddress.CountryRegion;
                    }
                    VCardText.Text += lineBreak;
                }
            }

            // The company lines are written only when App.con has at least one company; the loop
            // itself walks the selected companies of App.cardData.
            if (0 < App.con.Companies.Count(co => true))
            {
                for (int i = 0; i < App.cardData.SelectedCompanies.Count(com => true); i++)
                {
                    if (null != App.cardData.SelectedCompanies.ElementAt(i).CompanyName && string.Empty != App.cardData.SelectedCompanies.ElementAt(i).CompanyName)
                    {
                        VCardText.Text += Localization.Resource.ZenraviaVCardSharePickDetailsDialogListCompanyText + " ";
                        VCardText.Text += App.cardData.SelectedCompanies.ElementAt(i).CompanyName + lineBreak;
                    }
                    if (null != App.cardData.SelectedCompanies.ElementAt(i).JobTitle && string.Empty != App.cardData.SelectedCompanies.ElementAt(i).JobTitle)
                    {
                        VCardText.Text += Localization.Resource.ZenraviaVCardSharePickDetailsDialogListJobTitleText + " ";
                        VCardText.Text += App.cardData.SelectedCompanies.ElementAt(i).JobTitle + lineBreak;
                    }
                    if (null != App.cardData.SelectedCompanies.ElementAt(i).OfficeLocation && string.Empty != App.cardData.SelectedCompanies.ElementAt(i).OfficeLocation)
                    {
                        VCardText.Text += Localization.Resource.ZenraviaVCardSharePickDetailsDialogListWorkAddressText + " ";
                        VCardText.Text += App.cardData.SelectedCompanies.ElementAt(i).OfficeLocation + lineBreak;
                    }
                }
            }

            if (0 < App.cardData.SelectedWebSites.Count(ws => true))
            {
                for (int i = 0; i < App.cardData.SelectedWebSites.Count(ws => true); i++)
                {
                    if (null != App.cardData.SelectedWebSites.ElementAt(i) && string.Empty != App.cardData.SelectedWebSites.ElementAt(i))
                    {
                        VCardText.Text += Localization.Resource.ZenraviaVCardSharePickDetailsDialogListWebsiteText + " ";
                        VCardText.Text += App.cardData.SelectedWebSites.ElementAt(i) + lineBreak;
                    }
                }
            }

            if (0 < App.cardData.SelectedBirthdays.Count(bd => true))
            {
                for (int i = 0; i < App.cardData.SelectedBirthdays.Count(bd => true); i++)
                {
                    // Each selected birthday's Value is formatted as a short date in the current
                    // culture.
                    DateTime bd = App.cardData.SelectedBirthdays.ElementAt(i).Value;
                    VCardText.Text += Localization.Resource.ZenraviaVCardSharePickDetailsDialogListBirthdayText + " ";
                    VCardText.Text += bd.ToShortDateString() + lineBreak;
                }
            }

            if (0 < App.cardData.SelectedNotes.Count(nt => true))
            {
                for (int i = 0; i < App.cardData.SelectedNotes.Count(nt => true); i++)
                {
                    if (string.Empty != App.cardData.SelectedNotes.ElementAt(i) && App.cardData.SelectedNotes.ElementAt(i) != null)
                    {
                        VCardText.Text += Localization.Resource.ZenraviaVCardSharePickDetailsDialogListNotesText + " ";
                        VCardText.Text += App.cardData.SelectedNotes.ElementAt(i) + lineBreak;
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the recipients with the entries in the text. It closes the last entry, splits
        /// on ';', trims and drops blank entries. An entry matching no recipient's name or number
        /// is added with that text as both name and number, unless it is letters only. A recipient
        /// whose name and number both match no entry is removed.
        /// </summary>
        private void SetRecipients()
        {
            if (0 < RecipientText.Text.Length)
            {
                // Closing the last entry makes a fragment still being typed count as an entry.
                if (!RecipientText.Text.EndsWith("; "))
                {
                    RecipientText.Text += "; ";
                }

                List<string> list = new List<string>(RecipientText.Text.Split(';'));
                if (0 < list.Count(l => true))
                {
                    for (int i = 0; i < list.Count(l => true); i++)
                    {
                        list[i] = list[i].Trim();

                        if (list[i] == string.Empty)
                        {
                            // After RemoveAt the next item moves into index i, so i steps back to
                            // check it too.
                            list.RemoveAt(i);
                            i--;
                        }
                    }

                    if (0 < list.Count(l => true))
                    {
                        for (int li = 0; li < list.Count(l => true); li++)
                        {
                            bool found = false;
                            for (int ri = 0; ri < recipients.Count(r => true); ri++)
                            {
                                if (list[li] == recipients[ri].Name ||
                                    list[li] == recipients[ri].Number)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                // An entry with any character that is not a letter, such as a
                                // digit, '+' or a space, is added; an unmatched entry of letters
                                // only is left out.
                                if (!list[li].All(c => char.IsLetter(c)))
                                {
                                    // it probably is a phone number
                                    AddRecipient(new NameNumber(list[li], list[li]));
                                }
                            }
                        }

                        for (int ri = 0; ri < recipients.Count(r => true); ri++)
                        {
                            bool found = false;
                            int foundCount = 0;
                            int foundIndex = -1;
                            for (int li = 0; li < list.Count(l => true); li++)
                            {
                                if (recipients.ElementAt(ri).Name == list.ElementAt(li) ||
                                    recipients.ElementAt(ri).Number == list.ElementAt(li))
                                {
                                    found = true;
                                    foundCount++;
                                    foundIndex = ri;
                                }
                            }
                            if (!found)
                            {
                                // After RemoveAt the following recipient moves into index ri, so
                                // ri steps back to check it too.
                                recipients.RemoveAt(ri);
                                ri--;
                            }
                            else
                            {
                                string rn = recipients.ElementAt(foundIndex).Name;
                                int rc = 0;
                                foreach (NameNumber nn in recipients)
                                {
                                    if (rn == nn.Name)
                                    {
                                        rc ++;
                                    }
                                }
                                // More recipients share this name than entries match it, so one of
                                // them is removed. For recipients [Ann, Ann] and the text "Ann; ",
                                // foundCount is 1 and rc is 2, so one Ann is removed and the index
                                // is checked again.
                                if (foundCount < rc)
                                {
                                    recipients.RemoveAt(foundIndex);
                                    ri--;
                                }
                            }
                        }
                    }
                }
                else
                {
                    recipients.Clear();
                    RecipientAmountText.Text = string.Empty;
                }
            }
            else
            {
                // Empty text clears every recipient along with the count label.
                recipients.Clear();
                RecipientAmountText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Multiplies the datagrams per card by the unique recipients, counting an unfinished entry
        /// as one more. For example, 3 datagrams, 2 unique recipients and a typed "Car" give 3 × 3
        /// = 9.
        /// </summary>
        private int NumberOfMessages()
        {
            int datagramNumber = (int)nsh_com.nsh_com_service_t.count_datagrams(App.cardData.ToSmsString());

            int recipientsNumber = this.UniqueRecipients().Count;

            // count the unfinished entry too
            if (0 < LastUnfinishedEntry().Length)
            {
                recipientsNumber++;
            }

            return datagramNumber * recipientsNumber;
        }

        /// <summary>
        /// Returns the trimmed text after the last ';'. With no ';' it returns the whole text
        /// untrimmed, and a text ending in ';' yields empty. For example, "Ann; Bo" gives "Bo" and
        /// "Ann; " gives "".
        /// </summary>
        private string LastUnfinishedEntry()
        {
            string unfinished = string.Empty;

            if (0 < RecipientText.Text.Length)
            {
                int lastListIndex = RecipientText.Text.LastIndexOf(';');
                if (-1 == lastListIndex)
                {
                    unfinished = RecipientText.Text;
                }
                else if (lastListIndex < RecipientText.Text.Length - 1)
                {
                    unfinished = RecipientText.Text.Substring(lastListIndex + 1);
                    unfinished = unfinished.Trim();
                }
            }

            return unfinished;
        }

        /// <summary>
        /// Adds the recipient unless that same instance is already present, then refreshes the
        /// count label: the singular text for exactly one message, the plural text with "%s"
        /// replaced by the count for more than one, and empty for zero.
        /// </summary>
        private void AddRecipient(NameNumber recipient)
        {
            if (! recipients.Contains(recipient))
            {
                this.recipients.Add(recipient);

                if (1 == NumberOfMessages())
                {
                    RecipientAmountText.Text = Localization.Resource.ZenraviaVCardShareSendVcardMessageDialogMessageAmountSingularText;
                }
                else if (1 < NumberOfMessages())
                {
                    RecipientAmountText.Text = Localization.Resource.ZenraviaVCardShareSendVcardMessageDialogMessageAmountText.Replace("%s", NumberOfMessages().ToString());
                }
                else
                {
                    RecipientAmountText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Keeps the first recipient for each Number in list order, comparing the strings exactly.
        /// [Ann 111, Ann 111, Bob 222] gives [Ann 111, Bob 222], while "+1 555" and "+1555" count
        /// as two numbers.
        /// </summary>
        private List<NameNumber> UniqueRecipients()
        {
            List<NameNumber> uniqueRecipients = new List<NameNumber>();

            bool found = false;
            foreach (NameNumber r in this.recipients)
            {
                foreach (NameNumber u in uniqueRecipients)
                {
                    if (u.Number == r.Number)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    uniqueRecipients.Add(r);
                }
                else
                {
                    // found is reset after a duplicate so the next recipient starts unmatched.
                    found = false;
                }
            }
            return uniqueRecipients;
        }


    }
}
