/*
 * Stand-in of the phone's page navigation: the frame with its back stack, the pages' navigation
 * service and context, and the navigation events, in the order the phone raises them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class JournalEntry
    {
        internal Page Page;

        public Uri Source { get; internal set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack { get { return frame.CanGoBack; } }

        public IEnumerable<JournalEntry> BackStack { get { return frame.BackStack; } }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return frame.RemoveBackEntry();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The app's root frame. A navigation runs later from the UI queue; a newer request replaces one
    /// that has not run yet. A page comes from the XAML resource named by the uri's path.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();
        private readonly NavigationService service;
        private Uri pendingUri;
        private NavigationMode pendingMode;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
            Handset.Frame = this;
        }

        public event NavigatingCancelEventHandler Navigating;

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack { get { return backStack.Count > 0; } }

        public IEnumerable<JournalEntry> BackStack { get { return backStack.ToList(); } }

        internal PhoneApplicationPage CurrentPage { get { return Content as PhoneApplicationPage; } }

        public bool Navigate(Uri source)
        {
            Schedule(source, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("There is no page to go back to.");
            Schedule(backStack[0].Source, NavigationMode.Back);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (!CanGoBack) throw new InvalidOperationException("The back stack is empty.");
            JournalEntry entry = backStack[0];
            backStack.RemoveAt(0);
            return entry;
        }

        private void Schedule(Uri uri, NavigationMode mode)
        {
            bool queued = pendingUri != null;
            pendingUri = uri;
            pendingMode = mode;
            if (!queued) Handset.Ui.Enqueue(RunPending);
        }

        private void RunPending()
        {
            Uri uri = pendingUri;
            NavigationMode mode = pendingMode;
            pendingUri = null;

            var navigating = new NavigatingCancelEventArgs(uri, mode);
            // Only the frame's Navigating event can cancel here. On the phone, the current page's
            // OnNavigatingFrom is also called first and can cancel too.
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel) return;

            Page page;
            if (mode == NavigationMode.Back)
            {
                page = backStack[0].Page;
                backStack.RemoveAt(0);
            }
            else
            {
                page = XamlLoader.CreatePage(uri);
                if (page == null)
                {
                    var failed = new NavigationFailedEventArgs(uri, new InvalidOperationException("No XAML was found at the location '" + uri + "'."));
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled) throw failed.Exception;
                    return;
                }
                page.NavigationService = service;
                page.NavigationContext = new NavigationContext(ParseQuery(uri));
            }

            var args = new NavigationEventArgs(page, uri, mode);
            Page old = Content as Page;
            if (old != null)
            {
                old.NavigatedFrom(args);
                if (mode == NavigationMode.New) backStack.Insert(0, new JournalEntry { Source = CurrentSource, Page = old });
            }
            Content = page;
            CurrentSource = uri;
            Navigated?.Invoke(this, args);
            page.NavigatedTo(args);
            page.RaiseLoaded();
        }

        private static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            string text = uri.OriginalString;
            int mark = text.IndexOf('?');
            if (mark < 0) return query;
            foreach (string pair in text.Substring(mark + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            return query;
        }

        internal void LeaveForBackground()
        {
            CurrentPage?.NavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New));
        }

        internal void ReturnFromBackground()
        {
            CurrentPage?.NavigatedTo(new NavigationEventArgs(CurrentPage, CurrentSource, NavigationMode.Back));
        }

        /// <summary>The hardware Back key: the page may cancel; else back, or the app closes.</summary>
        internal void BackKey()
        {
            var e = new CancelEventArgs();
            CurrentPage?.BackKeyPress(e);
            if (e.Cancel) return;
            if (CanGoBack) GoBack();
            else Handset.Close();
        }
    }

    /// <summary>The toolkit's frame with page transitions; the stand-in shows no transitions.</summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    /// <summary>
    /// This enum lacks PortraitDown and LandscapeRight, which the phone's PageOrientation has.
    /// </summary>
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, LandscapeLeft = 18 }

    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }

        /// <summary>
        /// Unset, this holds 0, which names no member, whereas a phone page defaults to Portrait.
        /// </summary>
        public SupportedPageOrientation SupportedOrientations { get; set; }

        public PageOrientation Orientation { get; set; }

        internal ProgressIndicator ProgressIndicator;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void BackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }
}

namespace System.Windows.Navigation
{
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
