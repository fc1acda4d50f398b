/*
 * A popup control whose background follows the phone's light or dark theme, and which passes its
 * accept button's tap on through the AcceptButtonTap event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ContactShare
{
    public partial class InvalidDriverPopup : UserControl
    {
        public InvalidDriverPopup()
        {
            InitializeComponent();

            var tmpVisibility = Visibility.Visible;
            // The theme key lives in the application's resources. When the key is absent, the
            // background keeps whatever the XAML gives it.
            if (Application.Current.Resources != null && Application.Current.Resources["PhoneDarkThemeVisibility"] != null)
            {
                tmpVisibility = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"];

                // Visible means the dark theme is active, so the popup gets a near-black
                // background; otherwise it gets a light grey one.
                if (tmpVisibility == Visibility.Visible)
                {
                    Popup.Background = new SolidColorBrush(Color.FromArgb(255, 31, 31, 31));
                }
                else
                {
                    Popup.Background = new SolidColorBrush(Color.FromArgb(255, 222, 222, 222));
                }
            }
        }

        public event EventHandler AcceptButtonTap;
        private void AcceptButton_Tap(object sender, GestureEventArgs e)
        {
            // Nothing happens when no handler is attached. The tap's GestureEventArgs are passed
            // on as the event's arguments.
            if (AcceptButtonTap != null)
            {
                AcceptButtonTap(this, e);
            }
        }
    }
}
