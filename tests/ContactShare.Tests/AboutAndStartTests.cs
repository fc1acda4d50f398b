/*
 * Runs the app through Host and checks the text it prints: the About page with its version and two
 * links, start-up on a phone without the drivers, and the report of disabled background agents.
 * Each test uses its own Host, so it starts on an empty phone folder that Dispose deletes
 * afterwards.
 */
using Xunit;

namespace ContactShare.Tests
{
    public class AboutAndStartTests
    {
        [Fact]
        public void TheAboutPageShowsTheVersionAndOpensItsLinks()
        {
            using (var host = new Host())
            {
                // The commands go in one per line: open About from the app bar, tap both link
                // texts, then go back.
                string output = host.Run("appbar About\ntap ServiceTermsText\ntap PrivacyPolicyText\nback");

                Assert.Contains("VersionNumberText: \"1.1.0.390\"", output);
                Assert.Contains("phone: browser http://vendor.example/privacy/services/terms/service", output);
                Assert.Contains("phone: browser http://vendor.example/privacy/policy", output);
                // LastScreen keeps the output from the last "screen: " on, so this checks where
                // back leads, not just that the main page appeared at some point.
                Assert.Contains("screen: /Pages/MainPage.xaml", Host.LastScreen(output));
            }
        }

        [Fact]
        public void APhoneWithoutTheDriversShowsThePopupAndExits()
        {
            using (var host = new Host())
            {
                // switchOn sets PHONE_WITHOUT_DRIVERS to "1" in the child process's environment
                // only, so later Hosts start without it.
                string output = host.Run("screen\ntap AcceptButton", switchOn: "PHONE_WITHOUT_DRIVERS");

                // Element [1] is the text after the first "> ", which the test reads as the screen
                // printed by the first command.
                string screen = output.Split("> ")[1];
                Assert.Contains("contactListGroups: grouped list\n  InvalidDriverPopup: shown", screen);
                Assert.Contains("appbar: hidden", screen);
                // Neither before nor after AcceptButton may a scheduled action show up in the
                // output.
                Assert.DoesNotContain("scheduled action", output);
                Assert.Contains("phone: the app exits", output);
            }
        }

        [Fact]
        public void DisabledBackgroundAgentsAreReported()
        {
            using (var host = new Host())
            {
                string output = host.Run("screen", switchOn: "PHONE_AGENTS_DISABLED");

                // Only the message box and the missing scheduled action are checked here; the page
                // shown is not.
                Assert.Contains("phone: message box: Background agents for this application have been disabled by the user.", output);
                Assert.DoesNotContain("scheduled action added", output);
            }
        }
    }
}
