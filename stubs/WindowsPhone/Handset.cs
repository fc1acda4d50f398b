/*
 * Stand-in of the phone itself: its storage folder (PHONE_ROOT), the UI thread's queue and timers,
 * the app going to the background and back, and the "phone:" lines that tell what the phone does
 * outside the app. The host program and the driver stand-ins use it; the app's own code does not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    public static class Handset
    {
        public static readonly string Root = Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_ROOT") ?? "phone");

        public static bool WithoutDrivers { get { return Environment.GetEnvironmentVariable("PHONE_WITHOUT_DRIVERS") == "1"; } }

        public static bool AgentsDisabled { get { return Environment.GetEnvironmentVariable("PHONE_AGENTS_DISABLED") == "1"; } }

        /// <summary>Prints what the phone does outside the app.</summary>
        public static void Say(string text)
        {
            Console.WriteLine("phone: " + text);
        }

        /// <summary>Maps a device path such as \Application Data\Public\x below PHONE_ROOT, folders matched without case.</summary>
        public static string MapPath(string devicePath)
        {
            string path = Root;
            foreach (string part in devicePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string match = Directory.Exists(path)
                    ? Directory.EnumerateFileSystemEntries(path).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase))
                    : null;
                path = match ?? Path.Combine(path, part);
            }
            return path;
        }

        internal static readonly UiThread Ui = new UiThread();

        internal static PhoneApplicationFrame Frame { get; set; }

        public static bool InBackground { get; private set; }

        public static bool Exited { get; private set; }

        /// <summary>Another app is launched: it is printed, and this app goes to the background.</summary>
        public static void LaunchApplication(string uri)
        {
            Say("launch " + uri);
            Ui.Enqueue(Deactivate);
        }

        public static void Deactivate()
        {
            if (InBackground || Exited) return;
            InBackground = true;
            Frame?.LeaveForBackground();
            PhoneApplicationService.Current?.RaiseDeactivated();
        }

        public static void Activate()
        {
            if (!InBackground) return;
            InBackground = false;
            PhoneApplicationService.Current?.RaiseActivated();
            Frame?.ReturnFromBackground();
        }

        /// <summary>The app closes: Closing is raised and nothing more runs.</summary>
        public static void Close()
        {
            if (Exited) return;
            PhoneApplicationService.Current?.RaiseClosing();
            Exited = true;
        }

        internal static void Exit()
        {
            Say("the app exits");
            Exited = true;
        }

        /// <summary>Lets the app's UnhandledException handlers see the exception; unhandled, it is printed.</summary>
        internal static void ReportUnhandled(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            Application.Current?.RaiseUnhandledException(args);
            if (!args.Handled)
            {
                Console.WriteLine("error: unhandled exception: " + e);
            }
        }
    }

    /// <summary>
    /// The UI thread: a queue that the host runs until it is quiet. Posts from other threads land in
    /// the queue; the operations that a BackgroundWorker starts count as pending until they post back.
    /// Timers run on a clock of their own that only moves when the host waits.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        private int pending;

        public TimeSpan Now { get; private set; }

        public void Enqueue(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref pending);
        }

        public override void OperationCompleted()
        {
            lock (queue)
            {
                pending--;
                Monitor.PulseAll(queue);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void RunUntilQuiet()
        {
            while (!Handset.Exited)
            {
                Action action;
                lock (queue)
                {
                    while (queue.Count == 0 && Volatile.Read(ref pending) > 0)
                    {
                        Monitor.Wait(queue, 50);
                    }
                    if (queue.Count == 0) return;
                    action = queue.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Handset.ReportUnhandled(e);
                }
            }
        }

        public void AddTimer(DispatcherTimer timer)
        {
            timer.Due = Now + timer.Interval;
            if (!timers.Contains(timer)) timers.Add(timer);
        }

        /// <summary>Runs the queue and the timers that fall due in the given span of the timers' clock.</summary>
        public void Wait(TimeSpan span)
        {
            TimeSpan end = Now + span;
            RunUntilQuiet();
            while (!Handset.Exited)
            {
                DispatcherTimer next = timers.Where(t => t.Due <= end).OrderBy(t => t.Due).FirstOrDefault();
                if (next == null) break;
                Now = next.Due;
                next.Due = Now + next.Interval;
                Enqueue(next.RaiseTick);
                RunUntilQuiet();
            }
            Now = end;
        }
    }
}
