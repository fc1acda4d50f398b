/*
 * Drives the app through Host command scripts to check the received-cards list on pivot item 1.
 * The tests cover how cards left from an earlier run are listed and saved, how a card opens in the
 * viewer, deletion through multiple selection, and cards that arrive while the app runs.
 * ReceiveBeforeStart does its receiving in a run that ends with quit, so each test's next Run is a
 * fresh start that finds those cards waiting. Assertions read the rendered screen text, the phone
 * event lines and the saved NSH.xml.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ContactShare.Tests
{
    public class ReceivedTests
    {
        /// <summary>Cards arrive while the app is closed: they are left for the next start.</summary>
        private static void ReceiveBeforeStart(Host host, params string[] names)
        {
            // One receive line is added per name, separated by newlines, and quit is appended only
            // after all of them.
            string commands = "";
            foreach (string name in names)
            {
                string file = Path.Combine(host.Root, name + ".card");
                // The name "nameless" gets a card with no FN line, which the list later shows as
                // (unnamed).
                File.WriteAllText(file, "BEGIN:VCARD\r\nVERSION:2.1\r\n" + (name == "nameless" ? "" : "FN:" + name + "\r\n") + "END:VCARD\r\n");
                // The sender is +3584011 followed by the name's index, so "Carl", "nameless" come
                // from +35840110 and +35840111. IndexOf finds the first match, so a repeated name
                // would reuse the first sender number.
                commands += "receive +3584011" + names.ToList().IndexOf(name) + " " + file + "\n";
            }
            host.Run(commands + "quit");
        }

        [Fact]
        public void ReceivedCardsAreListedAndKeptAcrossARestart()
        {
            using (var host = new Host())
            {
                ReceiveBeforeStart(host, "Carl", "nameless");

                string output = host.Run("select PivotItem 1");
                Assert.Contains("RcvdPivotItemListBox: list\n    [0]   Carl | cards from +35840110\n    [1]   (unnamed) | cards from +35840111\n", Host.LastScreen(output));
                // Two pending cards still produce just one vibrate on this start.
                Assert.Single(Regex.Matches(output, "phone: vibrate"));
                Assert.Null(host.Find("incoming.xml"));
                // The saved list holds the raw from-text, without the localized prefix.
                Assert.Contains("<ReceivedCardSecondaryText> +35840110</ReceivedCardSecondaryText>", File.ReadAllText(host.Find("NSH.xml")));

                // A third run opens the main page straight at pivot=1 and shows the same list from
                // saved state without vibrating, so waiting cards are signalled once, not on every
                // start.
                output = host.Run("screen", "/Pages/MainPage.xaml?pivot=1");
                Assert.Contains("PivotItem: pivot item 1\n  RcvdPivotItemListBox: list\n    [0]   Carl | cards from +35840110\n    [1]   (unnamed) | cards from +35840111\n", Host.LastScreen(output));
                Assert.DoesNotContain("phone: vibrate", output);
            }
        }

        [Fact]
        public void ACardOpensInTheViewerAndIsMarkedRead()
        {
            using (var host = new Host())
            {
                ReceiveBeforeStart(host, "Carl", "Dora");

                // Index 1 is Dora, and back returns to the list.
                string output = host.Run("select PivotItem 1\nselect RcvdPivotItemListBox 1\nback");
                // The viewer receives the card's path under the INCOMING folder as ObexFilePath.
                Assert.Contains(@"phone: launch app://5B04B775-356B-4AA0-AAF8-6491FFEA5627/Default?ObexFilePath=\Application Data\Public\nokia\NSH\INCOMING\Dora.card", output);
                Assert.Contains("RcvdPivotItemListBox: list\n    [0]   Carl", Host.LastScreen(output));
                string saved = File.ReadAllText(host.Find("NSH.xml"));
                Assert.Single(Regex.Matches(saved, "<IsRead>true</IsRead>"));
                // The pattern ties the single true IsRead to Dora's entry by requiring it to
                // follow her display name, secondary text and file path.
                Assert.Matches("Dora</ReceivedCardDisplayName>\\s*<ReceivedCardSecondaryText>[^<]*</ReceivedCardSecondaryText>\\s*<FilePath>[^<]*</FilePath>\\s*<IsRead>true", saved);
            }
        }

        [Fact]
        public void SelectedCardsAreDeleted()
        {
            using (var host = new Host())
            {
                ReceiveBeforeStart(host, "A", "B", "C", "D");

                string output = host.Run(string.Join("\n", "select PivotItem 1",
                    "tap RcvdPivotItemListBox 0", "back",
                    "tap RcvdPivotItemListBox 0", "appbar select", "select RcvdPivotItemListBox 3", "appbar Menu",
                    "hold RcvdPivotItemListBox 0 Menu"));

                // screens[n] is the output after the nth command. Tap enters multiple selection
                // with A checked, and appbar select (screens[5]) checks all four. Selecting index
                // 3 unchecks D, so the Menu button (screens[7]) removes A to C, and holding D and
                // choosing Menu empties the list and INCOMING.
                string[] screens = output.Split("> ");
                Assert.Contains("RcvdPivotItemListBox: list, multiple selection\n    [0] * A", screens[2]);
                Assert.Contains("buttons: Menu; menu: select, About", screens[2]);
                // Back in multiple selection returns to single selection on the same page.
                Assert.Contains("RcvdPivotItemListBox: list\n    [0]   A", screens[3]);
                Assert.Contains("[0] * A | cards from +35840110\n    [1] * B | cards from +35840111\n    [2] * C | cards from +35840112\n    [3] * D", screens[5]);
                Assert.Contains("RcvdPivotItemListBox: list\n    [0]   D | cards from +35840113\n  ", screens[7]);
                Assert.Contains("RcvdPivotItemListBox: list\n  ", screens[8]);
                Assert.Empty(host.FilesIn("INCOMING"));
            }
        }

        [Fact]
        public void ACardReceivedWhileTheAppRunsComesOnTop()
        {
            using (var host = new Host())
            {
                ReceiveBeforeStart(host, "Old");
                File.WriteAllText(Path.Combine(host.Root, "new.vcf"), "BEGIN:VCARD\r\nFN:New\r\nEND:VCARD\r\n");
                File.WriteAllText(Path.Combine(host.Root, "newer.vcf"), "BEGIN:VCARD\r\nFN:Newer\r\nEND:VCARD\r\n");

                File.WriteAllText(Path.Combine(host.Root, "newest.vcf"), "BEGIN:VCARD\r\nFN:Newest\r\nEND:VCARD\r\n");

                // Coming back from the details page keeps the one 30 second refresh.
                string output = host.Run(string.Join("\n", "wait 20", "select contactListGroups 1", "back", "select PivotItem 1",
                    "receive +44 " + Path.Combine(host.Root, "new.vcf"), "receive +45 " + Path.Combine(host.Root, "newer.vcf"), "wait 11",
                    "receive +46 " + Path.Combine(host.Root, "newest.vcf"), "wait 25", "wait 5"));

                // The waits add up from the start. 20 + 11 puts screens[7] at 31 s, just past the
                // 30 s refresh, so New and Newer show, newest first. Newest arrives at 31 s, is
                // still absent at 56 s in screens[9], and appears at 61 s.
                string[] screens = output.Split("> ");
                Assert.Contains("RcvdPivotItemListBox: list\n    [0]   Newer | cards from +45\n    [1]   New | cards from +44\n    [2]   Old", screens[7]);
                Assert.Contains("RcvdPivotItemListBox: list\n    [0]   Newer", screens[9]);
                Assert.Contains("RcvdPivotItemListBox: list\n    [0]   Newest | cards from +46\n    [1]   Newer", Host.LastScreen(output));
                Assert.Equal(3, Regex.Matches(output, "phone: vibrate").Count);
            }
        }
    }
}
