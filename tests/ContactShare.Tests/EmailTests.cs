/*
 * Checks sharing by email: which picked details reach the vCard attachment, how the Send button
 * follows the selection, the URI that opens the mail app, the field formats of the card and the
 * rule for its file name. Each test drives the app with a command script through Host, then reads
 * the written .vcf back from the phone folder with FilesIn("Attachment").
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ContactShare.Tests
{
    public class EmailTests
    {
        [Fact]
        public void PickedDetailsAreSentAsAnEmailAttachment()
        {
            using (var host = new Host())
            {
                string output = host.Run(string.Join("\n",
                    "select contactListGroups 1",
                    "select nameBox 0", "select phoneNumGroup 0",
                    "select nameBox 0", "select phoneNumGroup 0",
                    "select picBox 0", "select emailBox 0",
                    "appbar Send", "tap EmailBlock", "back"));

                // The output is split on the "> " printed before each command, so screens[n] is
                // taken as the output of the n-th command. For example, screens[3] follows the
                // first "select phoneNumGroup 0".
                string[] screens = output.Split("> ");
                // The "*" marks the mobile number as already picked when the contact opens.
                Assert.Contains("[0] * Phone (mobile) | +358 40 111 2233", screens[0 + 1]);
                // The test expects each select to toggle an item. After the name and the number
                // are both taken off, Send is disabled.
                Assert.Contains("buttons: Send (disabled)", screens[3]);
                // Picking the name again is enough to enable Send.
                Assert.Contains("buttons: Send;", screens[4]);
                // %3A and %20 are the percent-encoded ':' and space, so the subject reads "VCARD:
                // Anna Berg".
                Assert.Contains("phone: launch app://5B04B775-356B-4AA0-AAF8-6491FFEA5614/ShareContent?ShareMethod=1"
                    + "&Attachments=/Application Data/Public/Nokia/Contact/Outgoing/Attachment/AnnaBerg.vcf&AttachmentCount=1&Subject=VCARD%3A%20Anna%20Berg", output);
                Assert.Contains("screen: /Pages/MainPage.xaml", Host.LastScreen(output));

                // The send-by page passed on the way back did nothing, so the attachment is still there.
                string card = File.ReadAllText(host.FilesIn("Attachment").Single(f => f.EndsWith("/AnnaBerg.vcf")));
                // Lines end in "\n" and the name fields carry ENCODING=8BIT;CHARSET=UTF-8. The
                // photo header is checked but its data is not.
                Assert.StartsWith("BEGIN:VCARD\nVERSION:2.1\nFN;ENCODING=8BIT;CHARSET=UTF-8:Anna Berg\nN;ENCODING=8BIT;CHARSET=UTF-8:Berg;Anna;;;\n"
                    + "TEL;CELL;VOICE:+358 40 111 2233\nEMAIL;INTERNET;HOME:anna.berg@example.com\nPHOTO;TYPE=JPEG;ENCODING=BASE64:\n", card);
                Assert.EndsWith("\n\nEND:VCARD\n", card);
            }
        }

        [Fact]
        public void TheVCardFollowsItsFieldRulesAndTheFileNameRule()
        {
            using (var host = new Host())
            {
                // The 300 bytes count 0 to 255 and then 0 to 43, as each value is cut to a byte.
                File.WriteAllBytes(Path.Combine(host.Root, "pic.bin"), Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
                // The first contact has ' ', '/', '#' and '\' in its names, all seven phone kinds,
                // two addresses, a company, a birthday and a note with a carriage return (&#13;).
                // The second contact's name is two CJK characters.
                File.WriteAllText(Path.Combine(host.Root, "contacts.xml"),
                    "<contacts><contact first=\"Jo hn\" last=\"Doe/#X\" display=\"Jo hn Doe\\/#X\" picture=\"pic.bin\">"
                    + "<phone kind=\"Mobile\">1</phone><phone kind=\"Home\">2</phone><phone kind=\"Work\">3</phone><phone kind=\"Company\">4</phone>"
                    + "<phone kind=\"Pager\">5</phone><phone kind=\"HomeFax\">6</phone><phone kind=\"WorkFax\">7</phone>"
                    + "<address kind=\"Work\" line1=\"Main St 1\" line2=\"Suite 5\" building=\"Tower\" floor=\"3\" city=\"Oulu\" state=\"PP\" postal=\"90100\" country=\"Finland\"/>"
                    + "<address kind=\"Other\" line1=\"PO Road\" city=\"Espoo\"/>"
                    + "<company name=\"Doe Ltd\"/><birthday>2001-02-03</birthday><note>first&#13;second</note></contact>"
                    + "<contact first=\"伟\" last=\"张\" display=\"张伟\"><phone kind=\"Mobile\">8</phone></contact></contacts>");

                // phoneNumGroup 0 and 3 are never tapped, yet the card is expected to list all
                // seven numbers. The mobile number is picked on entry, and number 4 comes with
                // companyList 0.
                host.Run(string.Join("\n", "select contactListGroups 0",
                    "select phoneNumGroup 1", "select phoneNumGroup 2", "select companyList 0", "select phoneNumGroup 4",
                    "select phoneNumGroup 5", "select phoneNumGroup 6", "select addressBox 0", "select addressBox 1",
                    "select birthdayBox 0", "select notesBox 0", "select picBox 0", "appbar Send", "tap EmailBlock"));

                // Spaces, '\', '/' and '#' are dropped from the file name; the company brings its phone number.
                string card = File.ReadAllText(host.FilesIn("Attachment").Single(f => f.EndsWith("/JohnDoeX.vcf")));
                // Work and Company both become TEL;WORK;VOICE. The faxes get HOME;FAX and
                // WORK;FAX, and Pager gets TEL;PAGER with no VOICE.
                Assert.Contains("TEL;CELL;VOICE:1\nTEL;HOME;VOICE:2\nTEL;WORK;VOICE:3\nTEL;WORK;VOICE:4\nTEL;PAGER:5\nTEL;HOME;FAX:6\nTEL;WORK;FAX:7\n", card);
                // The post office box field is left empty. Building and floor are joined with a
                // space into the second field, and line1 and line2 into the street.
                Assert.Contains("ADR;WORK;ENCODING=8BIT;CHARSET=UTF-8:;Tower 3;Main St 1 Suite 5;Oulu;PP;90100;Finland\n", card);
                // The address of kind Other comes out as POSTAL. Its missing parts stay empty, but
                // all seven fields remain.
                Assert.Contains("ADR;POSTAL;ENCODING=8BIT;CHARSET=UTF-8:;;PO Road;Espoo;;;\n", card);
                // The date 2001-02-03 is written without dashes.
                Assert.Contains("BDAY:20010203\n", card);
                // The carriage return in the note becomes U+2028, so the note stays on one line.
                Assert.Contains("NOTE;ENCODING=8BIT;CHARSET=UTF-8:first\u2028second\n", card);
                // Keeps the text between the photo header and the blank line that ends it, one
                // element per line.
                string[] photo = card.Split("PHOTO;TYPE=JPEG;ENCODING=BASE64:\n")[1].Split("\n\n")[0].Split("\n");
                // 300 bytes make 100 groups of three, so 400 base64 characters without padding. At
                // 76 a line that is five full lines (380) and one of 20.
                Assert.Equal(400, photo.Sum(l => l.Length));
                // Every line but the last must be exactly 76 characters long.
                Assert.All(photo.Take(photo.Length - 1), l => Assert.Equal(76, l.Length));

                // A name outside printable ASCII gives vcard.vcf; the send-by page emptied the folder first.
                host.Run(string.Join("\n", "select contactListGroups 1", "appbar Send", "tap EmailBlock"));
                // The expected list has a single element, so any file left over from the first run
                // would fail this check.
                Assert.Equal(new[] { "vcard.vcf" }, host.FilesIn("Attachment").Select(Path.GetFileName));
            }
        }
    }
}
