/*
 * Checks the first screen of a fresh start: contacts grouped under lower-case letters, an app bar
 * holding only About, no progress, the empty tile and the periodic agent scheduled.
 */
using Xunit;

namespace ContactShare.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheContactsUnderTheirGroupLetters()
        {
            using (var host = new Host())
            {
                string output = host.Run("screen");
                string screen = Host.LastScreen(output);
                Assert.Contains("screen: /Pages/MainPage.xaml", screen);
                // Names starting with a digit fall under #, and 张伟 sorts under z after Zoe Adams,
                // with one running index across groups.
                Assert.Matches(@"    #\n      \[0\]   24 Hour Taxi\n    a\n      \[1\]   Anna Berg\n    b\n      \[2\]   Bob Carter\n    z\n      \[3\]   Zoe Adams\n      \[4\]   张伟\n", screen);
                Assert.Contains("appbar: minimized; buttons: ; menu: About", screen);
                Assert.Contains("progress: off", screen);
                Assert.Contains("phone: tile updated: background TileEmpty.png", output);
                Assert.Contains("phone: scheduled action added: contactsSharePeriodicAgent", output);
                Assert.Contains("phone: scheduled action launched for test: contactsSharePeriodicAgent in 60 s", output);
            }
        }
    }
}
