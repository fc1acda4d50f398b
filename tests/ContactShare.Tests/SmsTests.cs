/*
 * Checks sending a card by text message. ToSmsPage selects contact 1 (Anna Berg), presses Send and
 * taps the SMS option, then each test edits RecipientText and sends. The shown count is the card's
 * datagrams times the distinct numbers. Each distinct number becomes one OUTGOING file, numbered
 * in order.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ContactShare.Tests
{
    public class SmsTests
    {
        private const string ToSmsPage = "select contactListGroups 1\nappbar Send\ntap SMSBlock\n";

        /// <summary>
        /// The exact text every OUTGOING file must hold. It is a vCard 2.1 with UTF-8 names and one
        /// mobile number, and its lines end in \n only.
        /// </summary>
        private const string AnnasCard = "BEGIN:VCARD\nVERSION:2.1\nFN;ENCODING=8BIT;CHARSET=UTF-8:Anna Berg\nN;ENCODING=8BIT;CHARSET=UTF-8:Berg;Anna;;;\n"
            + "TEL;CELL;VOICE:+358 40 111 2233\nEND:VCARD\n";

        [Fact]
        public void TheCardIsSentByMessageToEachRecipient()
        {
            using (var host = new Host())
            {
                // "Zo x" followed by Back leaves "Zo " as the fragment that the picked suggestion
                // replaces.
                string output = host.Run(ToSmsPage + "type RecipientText Bo\nselect SearchResultList 0\ntype RecipientText 0401234567;\n"
                    + "type RecipientText Zo x\nkey RecipientText Back\nselect SearchResultList 0\nappbar Send");

                string[] screens = output.Split("> ");
                Assert.Contains("VCardNameText: \"Anna Berg\"\n  VCardText: \"Phone (mobile) +358 40 111 2233\r\"", screens[3]);
                Assert.Contains("SearchResultList: list\n    [0]   Bob Carter | +1 555 0142\n", screens[4]);
                Assert.Contains("RecipientText: [Bob Carter; ]", screens[5]);
                // three datagrams for the card, two recipients
                Assert.Contains("RecipientAmountText: \"You have selected 6 contacts", screens[6]);
                // a suggestion picked after a space replaces the whole fragment
                Assert.Contains("RecipientText: [Bob Carter; 0401234567; Zoe Adams; ]", screens[9]);
                Assert.Contains("screen: /Pages/MainPage.xaml", Host.LastScreen(output));
                string[] sent = host.FilesIn("OUTGOING");
                // Each file is named by its position and the number with spaces removed, so Bob
                // Carter's +1 555 0142 becomes 1-+15550142.vcf.
                Assert.Equal(new[] { "1-+15550142.vcf", "2-0401234567.vcf", "3-+447700900123.vcf" }, sent.Select(Path.GetFileName));
                Assert.All(sent, f => Assert.Equal(AnnasCard, File.ReadAllText(f)));
            }
        }

        [Fact]
        public void ARecipientThatIsNoPhoneNumberStopsTheSending()
        {
            using (var host = new Host())
            {
                // "12ab" mixes letters into digits, so it is not a phone number.
                string output = host.Run(ToSmsPage + "type RecipientText 12ab;\nappbar Send");

                // Sending stops with a message box, and the page, its text and its Send button all
                // stay as they were.
                Assert.Contains("phone: message box: Sending not possible: Please make sure you have a proper accounts configured", output);
                string screen = Host.LastScreen(output);
                Assert.Contains("screen: /Pages/SendSmsPage.xaml", screen);
                Assert.Contains("RecipientText: [12ab; ]", screen);
                Assert.Contains("buttons: Send;", screen);
                Assert.Empty(host.FilesIn("OUTGOING"));
            }
        }

        [Fact]
        public void RecipientsFollowTheEntriesOfTheText()
        {
            using (var host = new Host())
            {
                // button1 opens a chooser: cancel leaves the text unchanged, and choice 2 appends
                // Bob Carter. One Back then removes that whole entry, not a letter. The first
                // Enter closes 0402 into its own entry, and the second adds an empty entry.
                string output = host.Run(ToSmsPage + string.Join("\n",
                    "type RecipientText 0401;", "type RecipientText abc;", "type RecipientText 0401;",
                    "tap button1", "choose cancel", "tap button1", "choose 2", "key RecipientText Back",
                    "type RecipientText 0402", "key RecipientText Enter", "key RecipientText Enter", "appbar Send"));

                string[] screens = output.Split("> ");
                Assert.Contains("RecipientText: [0401; abc; 0401; ]", screens[6]);
                // letters only name no recipient, and the same number counts once: 3 datagrams, 1 number
                Assert.Contains("RecipientAmountText: \"You have selected 3 contacts", screens[6]);
                Assert.Contains("RecipientText: [0401; abc; 0401; ]", screens[8]);
                Assert.Contains("RecipientText: [0401; abc; 0401; Bob Carter; ]", screens[10]);
                Assert.Contains("RecipientText: [0401; abc; 0401; ]", screens[11]);
                Assert.Contains("RecipientText: [0401; abc; 0401; 0402; ]", screens[13]);
                // an empty entry names no recipient
                Assert.Contains("screen: /Pages/MainPage.xaml", Host.LastScreen(output));
                // Only the two distinct numbers get files. abc and the removed Bob Carter add
                // none.
                Assert.Equal(new[] { "1-0401.vcf", "2-0402.vcf" }, host.FilesIn("OUTGOING").Select(Path.GetFileName));
            }
        }
    }
}
