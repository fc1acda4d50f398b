/*
 * The host: plays the phone's part for the app. It starts the app on the stand-in phone, reads one
 * command a line from standard input, runs the UI queue until it is quiet after each, and prints
 * the screen as text. The commands are listed in README.md.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.UserData;
using PhoneStandIn;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Directory.CreateDirectory(Handset.Root);
            // The app's isolated storage lies below the phone folder, so one folder is one phone.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Handset.Root, "IsolatedStorage"));
            ContactStore.EnsureSamples();
            SynchronizationContext.SetSynchronizationContext(Handset.Ui);

            string start = args.Length > 0 ? args[0] : "/" + (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"))
                .Descendants("DefaultTask").First().Attribute("NavigationPage");
            new ContactShare.App();
            PhoneApplicationService.Current?.RaiseLaunching();
            Handset.Frame.Navigate(new Uri(start, UriKind.Relative));
            Handset.Ui.RunUntilQuiet();
            Print();

            string line;
            while (!Handset.Exited && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line);
                try
                {
                    Execute(line.Trim());
                }
                catch (HostException e)
                {
                    Console.WriteLine("host: " + e.Message);
                }
                Handset.Ui.RunUntilQuiet();
                if (!Handset.Exited) Print();
            }
            if (!Handset.Exited)
            {
                Handset.Close();
                Handset.Ui.RunUntilQuiet();
            }
            Console.WriteLine("phone: the app is closed");
            return 0;
        }

        private sealed class HostException : Exception
        {
            public HostException(string message) : base(message) { }
        }

        private static void Execute(string line)
        {
            string[] words = line.Split(' ');
            string rest(int from) => string.Join(" ", words.Skip(from));
            int index(int at) => words.Length > at && int.TryParse(words[at], out int i) ? i : throw new HostException("a number is missing: " + line);
            if (Handset.InBackground && words[0] != "back" && words[0] != "activate" && words[0] != "wait" && words[0] != "screen"
                && words[0] != "quit" && words[0] != "receive" && words[0] != "choose")
            {
                throw new HostException("the app is in the background");
            }
            switch (words[0])
            {
                case "tap":
                    if (words.Length > 2) Descendants(ItemContainer(words[1], index(2))).OfType<Button>().First().RaiseTap();
                    else Named(words[1]).RaiseTap();
                    break;
                case "select": Select(Named(words[1]), index(2)); break;
                case "hold": Hold(ItemContainer(words[1], index(2)), rest(3)); break;
                case "appbar": AppBar(rest(1)); break;
                case "type": Type((TextBox)Named(words[1]), rest(2)); break;
                case "key": Key((TextBox)Named(words[1]), words[2]); break;
                case "choose": Choose(words[1]); break;
                case "receive":
                    IncomingCards.Receive(words[1], rest(2));
                    Handset.Say("card received from " + words[1]);
                    break;
                case "back":
                    if (Handset.InBackground) Handset.Activate();
                    else Handset.Frame.BackKey();
                    break;
                case "deactivate": Handset.Deactivate(); break;
                case "activate": Handset.Activate(); break;
                case "wait": Handset.Ui.Wait(TimeSpan.FromSeconds(double.Parse(words[1]))); break;
                case "screen": break;
                case "quit": Handset.Close(); break;
                default: throw new HostException("unknown command: " + words[0]);
            }
        }

        private static IEnumerable<FrameworkElement> Descendants(FrameworkElement e)
        {
            yield return e;
            foreach (FrameworkElement child in e.Below)
            {
                foreach (FrameworkElement d in Descendants(child)) yield return d;
            }
        }

        private static FrameworkElement Named(string name)
        {
            return Descendants(Handset.Frame.CurrentPage).FirstOrDefault(e => e.Name == name)
                ?? throw new HostException("no element named " + name + " on this page");
        }

        private static FrameworkElement ItemContainer(string list, int index)
        {
            FrameworkElement e = Named(list);
            List<FrameworkElement> containers = e is LongListSelector lls ? lls.Containers : ((ItemsControl)e).Containers;
            if (index < 0 || index >= containers.Count) throw new HostException(list + " has no item " + index);
            return containers[index];
        }

        /// <summary>A finger on an item: it is selected (toggled in multiple mode), then the list is tapped.</summary>
        private static void Select(FrameworkElement list, int index)
        {
            switch (list)
            {
                case ListBox box:
                    if (index < 0 || index >= box.Items.Count) throw new HostException(list.Name + " has no item " + index);
                    object item = box.Items[index];
                    if (box.SelectionMode != SelectionMode.Single && box.SelectedItems.Contains(item)) box.SelectedItems.Remove(item);
                    else if (!box.SelectedItems.Contains(item)) box.SelectedItems.Add(item);
                    break;
                case LongListSelector lls:
                    if (index < 0 || index >= lls.FlatItems.Count) throw new HostException(list.Name + " has no item " + index);
                    lls.SelectedItem = lls.FlatItems[index];
                    break;
                case Pivot pivot:
                    pivot.SelectedIndex = index;
                    break;
                default:
                    throw new HostException(list.Name + " is not a list");
            }
            list.RaiseTap();
        }

        private static void Hold(FrameworkElement container, string header)
        {
            ContextMenu menu = Descendants(container).Select(ContextMenuService.GetContextMenu).FirstOrDefault(m => m != null)
                ?? throw new HostException("the item has no context menu");
            MenuItem entry = menu.Items.OfType<MenuItem>().FirstOrDefault(m => string.Equals(Convert.ToString(m.Header), header, StringComparison.OrdinalIgnoreCase))
                ?? throw new HostException("the context menu has no entry " + header);
            entry.RaiseClick();
        }

        private static void AppBar(string text)
        {
            IApplicationBar bar = Handset.Frame.CurrentPage.ApplicationBar;
            if (bar == null || !bar.IsVisible) throw new HostException("no app bar");
            IEnumerable<object> entries = bar.Buttons.Cast<object>().Concat(bar.IsMenuEnabled ? bar.MenuItems.Cast<object>() : new object[0]);
            var item = entries.OfType<ApplicationBarMenuItem>().FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase))
                ?? throw new HostException("the app bar has no " + text);
            if (!item.IsEnabled) throw new HostException(text + " is disabled");
            item.RaiseClick();
        }

        private static void Type(TextBox box, string text)
        {
            box.RaiseGotFocus();
            foreach (char c in text)
            {
                int caret = Math.Min(box.SelectionStart, box.Text.Length);
                box.Text = box.Text.Insert(caret, c.ToString());
                box.SelectionStart = caret + 1;
                Key key = c == ';' ? System.Windows.Input.Key.Unknown
                    : c == ' ' ? System.Windows.Input.Key.Space
                    : char.IsDigit(c) ? System.Windows.Input.Key.D0 + (c - '0')
                    : c >= 'a' && c <= 'z' ? System.Windows.Input.Key.A + (c - 'a')
                    : c >= 'A' && c <= 'Z' ? System.Windows.Input.Key.A + (c - 'A')
                    : System.Windows.Input.Key.Unknown;
                box.RaiseKeyUp(key);
                Handset.Ui.RunUntilQuiet();
            }
        }

        private static void Key(TextBox box, string key)
        {
            box.RaiseGotFocus();
            switch (key)
            {
                case "Back":
                    int caret = Math.Min(box.SelectionStart, box.Text.Length);
                    if (caret > 0)
                    {
                        box.Text = box.Text.Remove(caret - 1, 1);
                        box.SelectionStart = caret - 1;
                    }
                    box.RaiseKeyUp(System.Windows.Input.Key.Back);
                    break;
                case "Enter":
                    box.RaiseKeyUp(System.Windows.Input.Key.Enter);
                    break;
                default:
                    throw new HostException("unknown key " + key);
            }
        }

        private static void Choose(string answer)
        {
            PhoneNumberChooserTask chooser = PhoneNumberChooserTask.Open ?? throw new HostException("no phone number chooser is open");
            if (answer == "cancel")
            {
                chooser.Complete(new PhoneNumberResult { TaskResult = TaskResult.Cancel });
                return;
            }
            int i = int.Parse(answer);
            if (i < 0 || i >= chooser.Choices.Count) throw new HostException("the chooser has no choice " + i);
            chooser.Complete(chooser.Choices[i]);
        }

        private static void Print()
        {
            PhoneApplicationPage page = Handset.Frame.CurrentPage;
            Console.WriteLine("screen: " + Handset.Frame.CurrentSource + (Handset.InBackground ? " (in the background)" : ""));
            if (page != null) Print(page);
            IApplicationBar bar = page?.ApplicationBar;
            if (bar != null)
            {
                string Entry(object o) { var b = (ApplicationBarMenuItem)o; return b.Text + (b.IsEnabled ? "" : " (disabled)"); }
                Console.WriteLine("  appbar: " + (bar.IsVisible ? bar.Mode.ToString().ToLowerInvariant() : "hidden")
                    + "; buttons: " + string.Join(", ", bar.Buttons.Cast<object>().Select(Entry))
                    + "; menu: " + string.Join(", ", bar.MenuItems.Cast<object>().Select(Entry)));
            }
            ProgressIndicator progress = SystemTray.ProgressIndicator;
            Console.WriteLine("  progress: " + (progress != null && progress.IsVisible ? "on" : "off"));
        }

        private static void Print(FrameworkElement e)
        {
            bool named = !string.IsNullOrEmpty(e.Name);
            if (e.Visibility == Visibility.Collapsed)
            {
                if (named) Console.WriteLine("  " + e.Name + ": collapsed");
                return;
            }
            switch (e)
            {
                case TextBlock text:
                    if (named) Console.WriteLine("  " + e.Name + ": \"" + text.Text + "\"");
                    return;
                case TextBox box:
                    if (named) Console.WriteLine("  " + e.Name + ": [" + box.Text + "]");
                    return;
                case Button button:
                    if (named) Console.WriteLine("  " + e.Name + ": button \"" + button.Content + "\"" + (button.IsEnabled ? "" : " (disabled)"));
                    return;
                case Pivot pivot:
                    Console.WriteLine("  " + e.Name + ": pivot item " + pivot.SelectedIndex);
                    if (pivot.SelectedItem is FrameworkElement current) Print(current);
                    return;
                case ListBox box:
                    Console.WriteLine("  " + e.Name + ": list" + (box.SelectionMode == SelectionMode.Single ? "" : ", multiple selection"));
                    for (int i = 0; i < box.Containers.Count; i++)
                    {
                        Console.WriteLine("    [" + i + "]" + (box.SelectedItems.Contains(box.Items[i]) ? " * " : "   ") + ItemText(box.Containers[i]));
                    }
                    return;
                case LongListSelector lls:
                    Console.WriteLine("  " + e.Name + ": grouped list");
                    int n = 0, g = 0;
                    foreach (object group in lls.ItemsSource ?? new object[0])
                    {
                        Console.WriteLine("    " + ItemText(lls.Headers[g++]));
                        foreach (object item in (System.Collections.IEnumerable)group)
                        {
                            Console.WriteLine("      [" + n + "]" + (item == lls.SelectedItem ? " * " : "   ") + ItemText(lls.Containers[n]));
                            n++;
                        }
                    }
                    return;
            }
            if (named && e is UserControl) Console.WriteLine("  " + e.Name + ": shown");
            foreach (FrameworkElement child in e.Below) Print(child);
        }

        /// <summary>The texts that an item shows, joined.</summary>
        private static string ItemText(FrameworkElement container)
        {
            var texts = new List<string>();
            void Collect(FrameworkElement e)
            {
                if (e.Visibility == Visibility.Collapsed) return;
                if (e is TextBlock t && !string.IsNullOrEmpty(t.Text)) texts.Add(t.Text);
                if (e is Image) texts.Add("(picture)");
                if (e is ContentControl c && c.Content is string s) texts.Add(s);
                foreach (FrameworkElement child in e.Below) Collect(child);
            }
            Collect(container);
            return string.Join(" | ", texts);
        }
    }
}
