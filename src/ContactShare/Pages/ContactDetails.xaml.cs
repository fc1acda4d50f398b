/*
 * Lets the user pick which parts of a contact to share. The page binds to App.con, and every
 * SelectionChanged handler mirrors the items added to or removed from a list into the shared
 * App.cardData. Each handler then calls SetAppBarButtonState, which enables the first app bar
 * button while at least one detail is selected. The Loaded handlers preselect the first name and
 * the first mobile or home number, and the send button moves on to SendByPage. The value
 * converters after the page turn contact kinds, dates, strings and booleans into the labels,
 * visibility, brushes and opacity that the page's bindings display.
 */
namespace ContactShare
{
    using System.Windows;
    using Microsoft.Phone.Controls;
    using System.Windows.Controls;
    using System;
    using Microsoft.Phone.UserData;
    using Microsoft.Phone.Shell;
    using System.Collections.Generic;

    public partial class ContactDetails : PhoneApplicationPage
    {            
        // Constructor
        public ContactDetails()
        {
            InitializeComponent();            

            // Needs an application bar declared for the page whose first button is an
            // ApplicationBarIconButton; if it is not, the as-cast yields null and setting Text
            // throws. SetAppBarButtonState relies on the same button.
            ApplicationBarIconButton button = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            button.Text = Localization.Resource.ZenraviaVcardShareSendButtonText;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // While NonLinearNavigationService reports a recursive back navigation, the method
            // returns before calling the base and before rebinding, so the page keeps its current
            // DataContext during that pass.
            if (WindowsPhoneRecipes.NonLinearNavigationService.Instance.IsRecursiveBackNavigation)
            {
                return;
            }
            
            base.OnNavigatedTo(e);

            // App.con is shared, app-wide state, so this page and the lists bound to it all read
            // the same contact object.
            this.DataContext = App.con;
        }

        private void picBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The loop body ignores which item was added: any addition stores the contact's own
            // picture, and any removal clears it, so the result is the same as running the body
            // once.
            if (e.AddedItems.Count > 0)
            {
                foreach (var addedItem in e.AddedItems)
                {
                    App.cardData.ContactPicture = App.con.Contact.GetPicture();
                }
                SetAppBarButtonState();
            }

            if (e.RemovedItems.Count > 0)
            {                
                foreach (var removedItem in e.RemovedItems)
                {
                    App.cardData.ContactPicture = null;
                }
                SetAppBarButtonState();
            }
        }

        private void nameBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When several names are added at once, the last one wins. The complete name is always
            // taken from App.con, not from the selected item.
            if (e.AddedItems.Count > 0)
            {
                foreach (var addedItem in e.AddedItems)
                {
                    App.cardData.ContactName = (string)addedItem;
                    App.cardData.ContactCompleteName = App.con.CompleteName;
                }                
                SetAppBarButtonState();
            }

            if (e.RemovedItems.Count > 0)
            {                
                foreach (var removedItem in e.RemovedItems)
                {
                    // Removal clears the name to an empty string but the complete name to null;
                    // SetAppBarButtonState treats null and empty alike for ContactName and never
                    // checks ContactCompleteName.
                    App.cardData.ContactName = "";
                    App.cardData.ContactCompleteName = null;
                }                
                SetAppBarButtonState();
            }            
        }

        private void phoneList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {                    
                   ContactPhoneNumber _selectedPhoneNumber = (ContactPhoneNumber)addedItem;                    
                    // Add does not check Contains here, unlike companyList_SelectionChanged and
                    // phoneNum_Loaded, so the list keeps whatever sequence of additions these
                    // handlers make.
                    App.cardData.SelectedPhoneNumbers.Add(_selectedPhoneNumber);                    
                }                
                SetAppBarButtonState();
            }
            if (e.RemovedItems.Count > 0)
            {
                foreach (var removedItem in e.RemovedItems)
                {
                    ContactPhoneNumber _deselectedPhoneNumber = (ContactPhoneNumber)removedItem;                    
                    // Remove drops only the first entry equal to the deselected number, using the
                    // equality that ContactPhoneNumber provides.
                    App.cardData.SelectedPhoneNumbers.Remove(_deselectedPhoneNumber);                                       
                }
                SetAppBarButtonState();
            }
        }

        private void emailList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {                    
                    ContactEmailAddress _selectedEmailId = (ContactEmailAddress)addedItem;
                    App.cardData.SelectedEMailIds.Add(_selectedEmailId);                    
                }
                
                SetAppBarButtonState();
            }
            if (e.RemovedItems.Count > 0)
            {                
                foreach (var removedItem in e.RemovedItems)
                {
                    ContactEmailAddress _deselectedEmailId = (ContactEmailAddress)removedItem;
                    App.cardData.SelectedEMailIds.Remove(_deselectedEmailId);                    
                }
                SetAppBarButtonState();
            }
        }

        private void companyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {                                        
                    ContactCompanyInformation _selectedCompanyName = (ContactCompanyInformation)addedItem;
                    App.cardData.SelectedCompanies.Add(_selectedCompanyName);
                }
                
                // Selecting a company also adds one company phone number: the first number of kind
                // Company in App.con that is not already selected. For example, with numbers
                // [Mobile, Company A, Company B] and Company A already selected, Company B is
                // added. If every company number is already selected, nothing is added.
                foreach (ContactPhoneNumber phoneNumber in App.con.PhoneNumbers)
                {
                    if (PhoneNumberKind.Company == phoneNumber.Kind)
                    {
                        if (!App.cardData.SelectedPhoneNumbers.Contains(phoneNumber))
                        {
                            App.cardData.SelectedPhoneNumbers.Add(phoneNumber);
                            break;
                        }
                    }
                }                
                SetAppBarButtonState();
            }
            if (e.RemovedItems.Count > 0)
            {
                foreach (var removedItem in e.RemovedItems)
                {
                    ContactCompanyInformation _deselectedCompany = (ContactCompanyInformation)removedItem;
                    App.cardData.SelectedCompanies.Remove(_deselectedCompany);
                }

                // Deselecting a company removes only the first number of kind Company from the
                // selection, whether or not the companyList handler added it.
                foreach (ContactPhoneNumber phoneNumber in App.cardData.SelectedPhoneNumbers)
                {
                    if (PhoneNumberKind.Company == phoneNumber.Kind)
                    {
                        // The break right after RemoveAt ends the foreach at once, so enumeration
                        // never continues over the list it has just changed.
                        App.cardData.SelectedPhoneNumbers.RemoveAt(App.cardData.SelectedPhoneNumbers.IndexOf(phoneNumber));
                        break;
                    }
                }
                SetAppBarButtonState();
            }
        }
        
        private void jobtitleBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {                    
                    ContactCompanyInformation _jobTitle = (ContactCompanyInformation)addedItem;
                    // The job title list holds ContactCompanyInformation items, and only their
                    // JobTitle is stored. When several are added, the last one wins, and removal
                    // clears the title to an empty string.
                    App.cardData.ContactJobTitle = _jobTitle.JobTitle;
                }                
                SetAppBarButtonState();
            }
            if (e.RemovedItems.Count > 0)
            {                
                foreach (var removedItem in e.RemovedItems)
                {
                    App.cardData.ContactJobTitle = string.Empty;
                }
                SetAppBarButtonState();
            }
        }
        
        private void addressBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {                    
                    ContactAddress _address = (ContactAddress)addedItem;
                    // Addresses are collected in selection order. Remove drops the first entry
                    // equal to the deselected address.
                    App.cardData.SelectedAddresses.Add(_address);
                }                
                SetAppBarButtonState();
            }
            if (e.RemovedItems.Count > 0)
            {                
                foreach (var removedItem in e.RemovedItems)
                {
                    ContactAddress _removedAddress = (ContactAddress)removedItem;
                    App.cardData.SelectedAddresses.Remove(_removedAddress);
                }
                SetAppBarButtonState();
            }
        }
        
        private void birthdayBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {
                    // Items arrive boxed, so the cast unboxes each one to a DateTime. Remove
                    // deletes the first birthday equal in value, so if the same date was added
                    // twice, each deselection removes one copy.
                    App.cardData.SelectedBirthdays.Add((DateTime)addedItem);
                }         
                SetAppBarButtonState();
            }

            if (e.RemovedItems.Count > 0)
            {
                foreach (var removedItem in e.RemovedItems)
                {
                    DateTime _removedItem = (DateTime)removedItem;
                    App.cardData.SelectedBirthdays.Remove(_removedItem);
                }                
                SetAppBarButtonState();
            }
        }        

        private void websiteBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {                    
                    // Websites are stored as plain strings. Two equal strings give two entries,
                    // and each removal takes out one of them.
                    App.cardData.SelectedWebSites.Add((string)addedItem);
                }                
                SetAppBarButtonState();
            }

            if (e.RemovedItems.Count > 0)
            {                
                foreach (var removedItem in e.RemovedItems)
                {
                    string removedItemValue = (string)removedItem;
                    App.cardData.SelectedWebSites.Remove(removedItemValue);
                }               
                SetAppBarButtonState();
            }
        }

        private void notesBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {                
                foreach (var addedItem in e.AddedItems)
                {                    
                    // Notes follow the same string rules as websites: additions append, and each
                    // removal deletes the first equal string.
                    App.cardData.SelectedNotes.Add((string)addedItem);
                }                
                SetAppBarButtonState();
            }

            if (e.RemovedItems.Count > 0)
            {                
                foreach (var removedItem in e.RemovedItems)
                {
                    string removedItemValue = (string)removedItem;
                    App.cardData.SelectedNotes.Remove(removedItemValue);
                }                
                SetAppBarButtonState();
            }
        }

        private void phoneNum_Loaded(object sender, RoutedEventArgs e)
        {            
            // Only the first number whose kind is Mobile or Home is preselected, because both
            // branches break. For example, with [Work, Home, Mobile], only Home is selected, and
            // it is added to cardData only if it is not already there. A list with neither kind
            // selects nothing, but the button state is still refreshed.
            foreach (ContactPhoneNumber phoneNumber in phoneNumGroup.Items)
            {
                if (phoneNumber.Kind.Equals(PhoneNumberKind.Mobile) || (phoneNumber.Kind.Equals(PhoneNumberKind.Home)))
                {
                    phoneNumGroup.SelectedItems.Add(phoneNumber);
                    if (App.cardData.SelectedPhoneNumbers.Contains(phoneNumber))
                    {
                        break;
                    }
                    else
                    {
                        App.cardData.SelectedPhoneNumbers.Add(phoneNumber);
                        break;
                    }
                }
            }            
            SetAppBarButtonState();
        }

        private void emailId_Loaded(object sender, RoutedEventArgs e)
        {            
        }

        private void picBox_Loaded(object sender, RoutedEventArgs e)
        {
        }       

        private void nameBox_Loaded(object sender, RoutedEventArgs e)
        {            
            // Preselects just the first name, since the loop breaks after one item. An empty list
            // leaves ContactName unchanged.
            foreach (var item in nameBox.Items)
            {
                string _name = (string)item;
                nameBox.SelectedItems.Add(_name);
                App.cardData.ContactName = _name;
                break;
            }            
            SetAppBarButtonState();
        }
        
        private void sendButton_Click(object sender, EventArgs e)
        {
            // Only navigation happens here; the selections gathered in App.cardData stay in place
            // for whatever page reads them next.
            this.NavigationService.Navigate(new Uri("/Pages/SendByPage.xaml", UriKind.Relative));
        }
        private void addressBoxLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Enables the send button when any of ten selections is non-empty and disables it
        /// otherwise. The ten are the name, phone numbers, picture, emails, addresses, companies,
        /// websites, notes, birthdays and job title. Every branch of the else-if chain sets true,
        /// so their order does not matter and the chain acts as one OR. For the name and the job
        /// title, both null and an empty string count as nothing selected.
        /// </summary>
        private void SetAppBarButtonState()
        {
            ApplicationBarIconButton button = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (App.cardData.ContactName != null && string.Empty != App.cardData.ContactName)
            {
                button.IsEnabled = true;
            }
            else if (0 < App.cardData.SelectedPhoneNumbers.Count)
            {
                button.IsEnabled = true;                    
            }
            else if (App.cardData.ContactPicture != null)
            {
                button.IsEnabled = true;                   
            }
            else if (0 < App.cardData.SelectedEMailIds.Count)
            {
                button.IsEnabled = true;                    
            }
            else if (0 < App.cardData.SelectedAddresses.Count)
            {
                button.IsEnabled = true;                    
            }
            else if (0 < App.cardData.SelectedCompanies.Count)
            {
                button.IsEnabled = true;                    
            }
            else if (0 < App.cardData.SelectedWebSites.Count)
            {
                button.IsEnabled = true;                    
            }
            else if (0 < App.cardData.SelectedNotes.Count)
            {
                button.IsEnabled = true;                    
            }
            else if (0 < App.cardData.SelectedBirthdays.Count)
            {
                button.IsEnabled = true;
            }
            else if (App.cardData.ContactJobTitle != null && string.Empty != App.cardData.ContactJobTitle)
            {
                button.IsEnabled = true;                    
            }
            else
            {
                button.IsEnabled = false;
            }                       
            
        }
                
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // Same back handling as the about page: step back explicitly when possible, otherwise
            // keep the key's default effect.
            if (this.NavigationService.CanGoBack)
            {
                e.Cancel = true;
                this.NavigationService.GoBack();
            }
        }
    }

    // Helper Class
    /// <summary>
    /// ValueConvertor Class for Email Address
    /// </summary>
    public class EmailAddressKindConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Maps the three email kinds to localized labels; any other value yields an empty string.
        /// The value must be an EmailAddressKind, or the unboxing cast throws. ConvertBack returns
        /// null, so these converters only support one-way bindings.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _kind = "";
            EmailAddressKind kind = (EmailAddressKind)value;

            switch (kind)
            {
                case EmailAddressKind.Personal :                    
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListEmailText;
                    break;
                case EmailAddressKind.Work :
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListEmail2Text;
                    break;
                case EmailAddressKind.Other :
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListEmail3Text;
                    break;
            }
            return _kind;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    
    /// <summary>
    /// ValueConverter for Address
    /// </summary>
    public class AddressKindConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Maps the home, work and other address kinds to localized labels. Any other value returns
        /// an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _kind = "";
            AddressKind kind = (AddressKind)value;

            switch (kind)
            {
                case AddressKind.Home:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListHomeAddressText;
                    break;
                case AddressKind.Work:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListWorkAddressText;
                    break;
                case AddressKind.Other:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListOtherAddressText;
                    break;
            }
            return _kind;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// ValueConverter for PhoneNumber
    /// </summary>
    public class PhoneNumberKindConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Company numbers reuse the work phone label, so the two kinds look the same on screen.
        /// Kinds without a case fall to the default, which returns a fixed English text instead of
        /// a resource.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _kind = "";
            PhoneNumberKind kind = (PhoneNumberKind)value;

            switch (kind)
            {
                case PhoneNumberKind.Mobile:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListMobilePhoneText;
                    break;
                case PhoneNumberKind.Home:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListhHomePhoneText;
                    break;
                case PhoneNumberKind.Work:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListWorkPhoneText;
                    break;
                case PhoneNumberKind.WorkFax:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListWorkFaxText;
                    break;
                case PhoneNumberKind.HomeFax:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListHomeFaxText;
                    break;
                case PhoneNumberKind.Pager:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListPagerText;
                    break;
                case PhoneNumberKind.Company:
                    _kind = Localization.Resource.ZenraviaVCardSharePickDetailsDialogListWorkPhoneText;
                    break;
                default:
                    _kind = "phone number";
                    break;
            }
            return _kind;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// ValueConvertor for Date
    /// </summary>
    public class DateConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// ToShortDateString formats with the current thread culture, not the culture argument, so
        /// the date order follows the phone's regional settings.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime birthday = (DateTime) value;
            string birthdayString = birthday.ToShortDateString(); 
            return birthdayString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    
    /// <summary>
    /// ValueConvertor for String
    /// </summary>
    public class StringToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Only null or an empty string collapses the element; whitespace still counts as text and
        /// stays visible. A non-string value makes the cast throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _tempString = (string) value;
            if (_tempString == null || _tempString == string.Empty)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class SelectionBooleanToAccentedBrushConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Selected items take the theme's accent brush and unselected ones its foreground brush.
        /// Both are read from the application resources on each call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Boolean _selectionBoolean = (Boolean)value;

            if (_selectionBoolean)
                return (System.Windows.Media.SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
            else
            {
                return (System.Windows.Media.SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"];                
            }
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class SelectionBooleanToPicBoxOpacityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// A selected picture is shown at full opacity (1), while an unselected one is dimmed to
        /// 0.6.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Boolean _selectionBoolean = (Boolean)value;

            if (_selectionBoolean)
                return 1;
            else
            {
                return 0.6;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class BooleanToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// True shows the element and false collapses it, so a hidden element takes up no layout
        /// space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Boolean _boolean = (Boolean)value;

            if (_boolean)
                return Visibility.Visible;
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
