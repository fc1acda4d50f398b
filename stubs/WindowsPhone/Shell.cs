/*
 * Stand-in of the phone's shell (Microsoft.Phone.Shell): the application bar, the system tray's
 * progress indicator, the app's tile and the application service with its lifetime events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }

    public interface IApplicationBarMenuItem
    {
        string Text { get; set; }

        bool IsEnabled { get; set; }

        event EventHandler Click;
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        bool IsMenuEnabled { get; set; }

        ApplicationBarMode Mode { get; set; }

        IList Buttons { get; }

        IList MenuItems { get; }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
        }

        public ApplicationBarMenuItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;

        public bool IsMenuEnabled { get; set; } = true;

        public ApplicationBarMode Mode { get; set; }

        public IList Buttons { get; } = new List<object>();

        public IList MenuItems { get; } = new List<object>();
    }

    public class ProgressIndicator
    {
        public bool IsVisible { get; set; }

        public bool IsIndeterminate { get; set; }
    }

    public static class SystemTray
    {
        /// <summary>The indicator of the page the frame shows.</summary>
        public static ProgressIndicator ProgressIndicator
        {
            get { return Handset.Frame?.CurrentPage?.ProgressIndicator; }
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator value)
        {
            ((PhoneApplicationPage)element).ProgressIndicator = value;
        }

        /// <summary>
        /// This does nothing, so the flag is dropped, whereas on the phone it shows or hides the
        /// system tray for that page.
        /// </summary>
        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
        }
    }

    public abstract class ShellTileData
    {
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
    }

    /// <summary>The app's one tile on the start screen; an update is printed.</summary>
    public sealed class ShellTile
    {
        private static readonly ShellTile appTile = new ShellTile();

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { yield return appTile; }
        }

        public void Update(ShellTileData data)
        {
            var standard = data as StandardTileData;
            Handset.Say("tile updated" + (standard?.BackgroundImage != null ? ": background " + standard.BackgroundImage : ""));
        }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }

        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }

        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }

        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
    }
}
