/*
 * Lets the user share the current contact card by email or by SMS. Tapping email saves the card as
 * a UTF-8 attachment file and launches a sharing application through a URI. It also sets a flag,
 * so the next arrival on this page forwards straight to the main page. Any other arrival clears
 * the attachment directory, removing files left from earlier sends. Tapping SMS hands off to a
 * separate page.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using WindowsPhoneRecipes;
using ContactShare;
using contact_com;
using nsh_com;

namespace ContactShare.Pages
{
    public partial class SendByPage : PhoneApplicationPage
    {
        // Constructor
        public SendByPage()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Set just before the external launch; OnNavigatedTo reads and clears it when the user
        /// comes back.
        /// </summary>
        bool NavigationFromEmail = false;

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // During a recursive back navigation the page returns at once and skips even the base
            // call, so the unwinding can continue.
            if (NonLinearNavigationService.Instance.IsRecursiveBackNavigation)
                return;

            // Coming back from the email hand-off skips this page and goes straight to the main
            // page.
            if (NavigationFromEmail == true)
            {
                NavigationFromEmail = false;
                NavigationService.Navigate(new Uri("/Pages/Mainpage.xaml", UriKind.Relative));
            }
            else
            {
                base.OnNavigatedTo(e);
                try
                {
                    // Any failure here is swallowed, so a directory that cannot be cleared does
                    // not stop the page from showing.
                    contact_com_service_t.clear_attachment_dir();
                }
                catch
                {
                }
            }

        }
        private void EmailTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            string sFile = GetFileName();

            try
            {
                // If building or saving the card fails, the outer catch ends the tap silently and
                // nothing is launched.
                string vcardStr = App.cardData.ToEmailString();
                contact_com_service_t.save_attachment_text_as_utf8(sFile, vcardStr);

                try
                {
                    // The fixed directory is written with backslashes and turned into forward
                    // slashes for the URI; the name from GetFileName is appended as it is.
                    string attachment = @"\Application Data\Public\Nokia\Contact\Outgoing\Attachment\".Replace('\\', '/') + sFile;
                    string param = @"app://5B04B775-356B-4AA0-AAF8-6491FFEA5614/ShareContent?ShareMethod=1&Attachments={0}&AttachmentCount=1&Subject={1}";
                    // Only the subject is escaped; for contact "Ann" it becomes "VCARD%3A%20Ann".
                    string uri = string.Format(param, attachment, Uri.EscapeDataString("VCARD: " + App.cardData.ContactName));
                    NavigationFromEmail = true;
                    nsh_com_service_t.launch_application(uri);
                }
                catch
                {
                    // Nothing was launched, so a later visit shows this page again.
                    NavigationFromEmail = false;
                }
            }
            catch
            {
            }
        }

        private string GetFileName()
        {
            string sFile;
            // Example: "Ann Lee" becomes "Ann Lee.vcf", and removing whitespace then gives
            // "AnnLee.vcf".
            if (App.cardData.ContactName != null && App.cardData.ContactName != string.Empty)
            {
                string Name = App.cardData.ContactName + ".vcf";

                // replace special characters;

                string invalidChars = System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidPathChars()));
                string invalidRegStr = string.Format(@"[{0}]+", invalidChars);

                sFile = System.Text.RegularExpressions.Regex.Replace(Name, invalidRegStr, "_");


                sFile = System.Text.RegularExpressions.Regex.Replace(sFile, @"\s+", "");
                sFile = System.Text.RegularExpressions.Regex.Replace(sFile, @"\\", "");
                sFile = System.Text.RegularExpressions.Regex.Replace(sFile, @"/", "");
                sFile = System.Text.RegularExpressions.Regex.Replace(sFile, @"#", "");

                // If any character lies outside printable ASCII 32 to 126, as "é" does, the name
                // falls back to the default "vcard.vcf".
                bool onlyAscii = true;
                for (int i = 0; onlyAscii && i < sFile.Length; i++)
                {
                    int c = sFile[i];
                    if (c < 32 || c > 126)
                    {
                        onlyAscii = false;
                    }
                }

                if (!onlyAscii)
                {
                    sFile = "vcard.vcf";
                }
            }
            else
            {
                sFile = "vcard.vcf";
            }
            return sFile;
        }

        private void SMSTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Pages/SendSmsPage.xaml", UriKind.Relative));
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            if (NavigationService.CanGoBack)
            {
                // When there is an earlier page, the default back action is cancelled and the page
                // goes back in the stack itself; otherwise the default back behaviour runs.
                e.Cancel = true;
                NavigationService.GoBack();
            }
        }
    }
}
