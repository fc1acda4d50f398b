/*
 * Stand-in of the phone's services that the app calls: tasks and choosers, scheduled actions, the
 * vibration, the game framework's exit, the native driver bridge, the settings store and the XAP
 * resolver. What they do outside the app is printed on "phone:" lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Phone.UserData;
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class PhoneNumberResult : TaskEventArgs
    {
        public string PhoneNumber { get; set; }

        public string DisplayName { get; set; }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Handset.Say("browser " + Uri);
        }
    }

    /// <summary>Lists the phone's contacts' numbers; the host's "choose" answers it.</summary>
    public sealed class PhoneNumberChooserTask
    {
        internal static PhoneNumberChooserTask Open;
        internal List<PhoneNumberResult> Choices;

        public event EventHandler<PhoneNumberResult> Completed;

        public void Show()
        {
            if (Open != null) throw new InvalidOperationException("Not allowed to call Show() multiple times before a chooser returns.");
            Choices = ContactStore.Load()
                .SelectMany(c => c.PhoneNumbers.Select(n => new PhoneNumberResult { DisplayName = c.DisplayName, PhoneNumber = n.PhoneNumber, TaskResult = TaskResult.OK }))
                .ToList();
            Open = this;
            Handset.Say("phone number chooser:");
            for (int i = 0; i < Choices.Count; i++) Handset.Say("  " + i + " " + Choices[i].DisplayName + " " + Choices[i].PhoneNumber);
        }

        internal void Complete(PhoneNumberResult result)
        {
            Open = null;
            Completed?.Invoke(this, result);
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public class SchedulerServiceException : Exception
    {
    }

    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    /// <summary>Keeps the scheduled actions; switched off in the settings, Add throws as on the phone.</summary>
    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> actions = new Dictionary<string, ScheduledAction>();

        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            return actions.TryGetValue(name, out action) ? action : null;
        }

        public static void Add(ScheduledAction action)
        {
            if (Handset.AgentsDisabled) throw new InvalidOperationException("BNS Error: The action is disabled\r\n");
            if (actions.ContainsKey(action.Name)) throw new InvalidOperationException("BNS Error: The action already exists\r\n");
            actions.Add(action.Name, action);
            Handset.Say("scheduled action added: " + action.Name);
        }

        public static void Remove(string name)
        {
            if (!actions.Remove(name)) throw new InvalidOperationException("BNS Error: The action does not exist\r\n");
            Handset.Say("scheduled action removed: " + name);
        }

        public static void LaunchForTest(string name, TimeSpan delay)
        {
            if (!actions.ContainsKey(name)) throw new InvalidOperationException("BNS Error: The action does not exist\r\n");
            // This only prints, and no background agent runs. On the phone, the task's agent is
            // started after about the given delay.
            Handset.Say("scheduled action launched for test: " + name + " in " + delay.TotalSeconds + " s");
        }
    }
}

namespace Microsoft.Devices
{
    public sealed class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();

        public void Start(TimeSpan duration)
        {
            // Any duration is printed here, whereas the phone throws ArgumentOutOfRangeException
            // for a duration below zero or above five seconds.
            Handset.Say("vibrate " + duration.TotalMilliseconds + " ms");
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public class Game
    {
        /// <summary>Ends the app.</summary>
        public void Exit()
        {
            Handset.Exit();
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
    }
}

namespace Microsoft.Phone.InteropServices
{
    public static class OEMPublicDirectory
    {
        public static void Initialize()
        {
        }
    }

    public static class Devices
    {
        public static void Initialize()
        {
        }
    }

    /// <summary>On a phone without the native drivers, registering one fails.</summary>
    public static class ComBridge
    {
        public static uint RegisterComDll(string componentDll, Guid clsid)
        {
            if (Handset.WithoutDrivers) throw new FileNotFoundException("The native driver is not on this phone.", componentDll);
            return 0;
        }
    }

    public struct GCHandle
    {
        private System.Runtime.InteropServices.GCHandle handle;

        public static GCHandle Alloc(object value, System.Runtime.InteropServices.GCHandleType type)
        {
            return new GCHandle { handle = System.Runtime.InteropServices.GCHandle.Alloc(value, type) };
        }

        public IntPtr AddrOfPinnedObject()
        {
            return handle.AddrOfPinnedObject();
        }

        public void Free()
        {
            handle.Free();
        }
    }
}

namespace System.Device.Location
{
    public class CivicAddress
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Building { get; set; }
        public string City { get; set; }
        public string CountryRegion { get; set; }
        public string FloorLevel { get; set; }
        public string PostalCode { get; set; }
        public string StateProvince { get; set; }
    }
}

namespace System.Xml
{
    /// <summary>Opens files of the app's package, which lie beside the app's assembly.</summary>
    public class XmlXapResolver : XmlUrlResolver
    {
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return base.ResolveUri(new Uri(AppContext.BaseDirectory), relativeUri);
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The app's settings, kept in its isolated storage as a file of name, type and value lines.</summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            bool found = values.TryGetValue(key, out stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create)))
            {
                // Each value is written as its ToString text and read back through Type.GetType
                // and Convert.ChangeType. Only simple convertible types such as strings, numbers
                // and booleans come back, and a tab or line break in a key or value breaks its
                // line. The phone's settings serialize any data-contract type instead.
                foreach (var pair in values) writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().FullName + "\t" + pair.Value);
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return settings;
                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] parts = line.Split('\t');
                        settings.values[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]));
                    }
                }
            }
            return settings;
        }
    }
}
