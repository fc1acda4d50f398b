/*
 * Holds one received vCard entry as a bindable item. Each setter raises PropertyChanging, stores
 * the value, then raises PropertyChanged, and does so only when the new value differs, so
 * listeners see one before/after pair per real change. The selection-mode constructor decides
 * which of two controls is shown. The parameterless constructor serves XML deserialization, which
 * rebuilds items through the public setters. The secondary text getter adds a localized prefix
 * except while App.OnSaveMode is set, so saved files hold only the raw value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;

namespace ContactShare
{
    public class ReceivedVCardItem : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Single mode shows the toggle button and collapses the checkbox, and multi mode does the
        /// reverse, so exactly one of the two is visible. Fields are written directly, so no change
        /// events fire during construction.
        /// </summary>
        public ReceivedVCardItem(bool bModeSingle)
        {
            this._isitemselectionmodesingle = bModeSingle;

            if (bModeSingle)
            {
                this._istogglebuttonvisible = Visibility.Visible;
                this._ischecboxvisible = Visibility.Collapsed;
            }
            else
            {
                this._istogglebuttonvisible = Visibility.Collapsed;
                this._ischecboxvisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// Leaves every field at its default: false, zero, null, and Visibility.Visible for both
        /// controls. The model therefore resets the visibility pair after deserializing saved
        /// items.
        /// </summary>
        public ReceivedVCardItem()
        {

        }

        /// <summary>
        /// Filled from the record time string that the model parses with Int32.Parse.
        /// </summary>
        public int TimeStamp
        {
            get { return _timestamp; }
            set
            {
                if (value != _timestamp)
                {
                    NotifyPropertyChanging("TimeStamp");
                    _timestamp = value;
                    NotifyPropertyChanged("TimeStamp");
                }
            }
        }

        public string ReceivedCardDisplayName
        {
            get { return _receivedcarddisplayname; }
            set
            {
                // Handle "Unnamed" text that gets changed to whatever the device language is
                if (0 >= value.Length)
                {
                    // The empty-to-localized swap happens before the comparison. If the field
                    // already holds the unnamed text, an empty input raises no events. Loading a
                    // saved file runs this setter too.
                    value = Localization.Resource.ZenraviaVCardShareReceivedUnnamedText;
                }

                if (value != _receivedcarddisplayname)
                {
                    NotifyPropertyChanging("ReceivedCardDisplayName");
                    _receivedcarddisplayname = value;
                    NotifyPropertyChanged("ReceivedCardDisplayName");
                }
            }
        }

        public string ReceivedCardSecondaryText
        {
            get 
            {
                // SaveAll sets App.OnSaveMode while serializing, so the XML receives the bare
                // field. Without that, every save-and-load cycle would store the prefix and the
                // getter would then add it a second time.
                if (!App.OnSaveMode)
                {
                    return (Localization.Resource.ZenraviaVcardShareReceivedCardsFromText + _receivedcardsecondaryText); 
                }
                
                return _receivedcardsecondaryText;
            }

            set
            {
                // Compares against the bare field, not the prefixed getter result. Assigning the
                // getter's own output back would therefore count as a change.
                if (value != _receivedcardsecondaryText)
                {
                    NotifyPropertyChanging("ReceivedCardSecondaryText");
                    _receivedcardsecondaryText = value;
                    NotifyPropertyChanged("ReceivedCardSecondaryText");
                }
            }
        }

        public string FilePath
        {
            get { return _filepath; }
            set
            {
                if (value != _filepath)
                {
                    NotifyPropertyChanging("FilePath");
                    _filepath = value;
                    NotifyPropertyChanged("FilePath");
                }
            }
        }

        public bool IsRead
        {
            get { return _isread; }
            set
            {
                if (value != _isread)
                {
                    NotifyPropertyChanging("IsRead");
                    _isread = value;
                    NotifyPropertyChanged("IsRead");
                }
            }
        }

        /// <summary>
        /// Stores only the flag. The two visibility properties are not updated from it and must be
        /// set separately, as the model does.
        /// </summary>
        public bool IsItemSelectionModeSingle
        {
            get { return _isitemselectionmodesingle; }
            set
            {
                if (value != _isitemselectionmodesingle)
                {
                    NotifyPropertyChanging("IsItemSelectionModeSingle");
                    _isitemselectionmodesingle = value;
                    NotifyPropertyChanged("IsItemSelectionModeSingle");
                }
            }
        }

        public Visibility IsCheckBoxVisible
        {
            get { return _ischecboxvisible; }
            set
            {
                if (value != _ischecboxvisible)
                {
                    NotifyPropertyChanging("IsCheckBoxVisible");
                    _ischecboxvisible = value;
                    NotifyPropertyChanged("IsCheckBoxVisible");
                }
            }
        }

        public Visibility IsToggleButtonVisible
        {
            get { return _istogglebuttonvisible; }
            set
            {
                if (value != _istogglebuttonvisible)
                {
                    NotifyPropertyChanging("IsToggleButtonVisible");
                    _istogglebuttonvisible = value;
                    NotifyPropertyChanged("IsToggleButtonVisible");
                }
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate into a local first, so a handler removed between the null check and
        /// the call cannot lead to invoking null.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging;

        // Used to notify the app that a property is about to change
        private void NotifyPropertyChanging(string propertyName)
        {
            // Raised before the field is assigned, so listeners still read the old value through
            // the getter.
            if (null != PropertyChanging)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Backing fields. The two Visibility fields are always set as a pair by the constructor
        /// and by the model, so one control is hidden whenever the other is shown.
        /// </summary>
        private int _timestamp;
        private string _receivedcarddisplayname;
        private string _receivedcardsecondaryText;
        private string _filepath;
        private bool _isread;

        private bool _isitemselectionmodesingle;
        private Visibility _ischecboxvisible;
        private Visibility _istogglebuttonvisible;
    }
}
