/*
 * Keeps the back stack free of loops: when a new navigation targets a page that is already in the
 * back stack, the navigation is cancelled and the frame goes back to that page one page at a time
 * instead. While it does, IsRecursiveBackNavigation is true, so the pages in between do nothing.
 * Uris are compared by their path, without case.
 */
using System;
using System.Linq;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace WindowsPhoneRecipes
{
    public class NonLinearNavigationService
    {
        private static NonLinearNavigationService instance;
        private PhoneApplicationFrame frame;
        private NavigationHelper navigation;

        public static NonLinearNavigationService Instance
        {
            get { return instance ?? (instance = new NonLinearNavigationService()); }
        }

        public bool IsRecursiveBackNavigation { get; private set; }

        public void Initialize(PhoneApplicationFrame rootFrame)
        {
            frame = rootFrame;
            frame.Navigating += Frame_Navigating;
            frame.Navigated += Frame_Navigated;
        }

        private static bool SamePage(Uri a, Uri b)
        {
            return string.Equals(a.OriginalString.Split('?')[0], b.OriginalString.Split('?')[0], StringComparison.OrdinalIgnoreCase);
        }

        private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.New && frame.BackStack.Any(entry => SamePage(entry.Source, e.Uri)))
            {
                e.Cancel = true;
                navigation = new NavigationHelper { TargetUri = e.Uri, CurrentUri = frame.CurrentSource, NavMode = e.NavigationMode };
                IsRecursiveBackNavigation = true;
                frame.Dispatcher.BeginInvoke(() => frame.GoBack());
            }
        }

        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            if (!IsRecursiveBackNavigation)
            {
                return;
            }

            // The target page ends the walk before its OnNavigatedTo runs, so it acts as usual.
            if (SamePage(e.Uri, navigation.TargetUri))
            {
                IsRecursiveBackNavigation = false;
            }
            else
            {
                frame.Dispatcher.BeginInvoke(() => frame.GoBack());
            }
        }
    }
}
