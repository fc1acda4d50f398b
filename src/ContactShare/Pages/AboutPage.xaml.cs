/*
 * Shows the app's about page. The constructor underlines the two link texts and fills the version
 * text with the executing assembly's version. Tapping either link opens its fixed address in the
 * phone's web browser. The back key is handled by stepping back in the page stack.
 */
namespace ContactShare.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Reflection;
    using System.Device.Location;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Tasks;

    public partial class AboutPage : PhoneApplicationPage
    {
        private const string PrivacyPolicy = "http://vendor.example/privacy/policy";
        private const string ServiceTerms = "http://vendor.example/privacy/services/terms/service";

        public AboutPage()
        {
            InitializeComponent();

            ServiceTermsText.TextDecorations = TextDecorations.Underline;
            PrivacyPolicyText.TextDecorations = TextDecorations.Underline;           

            AssemblyName asmName = new AssemblyName( Assembly.GetExecutingAssembly().FullName );
            this.VersionNumberText.Text = string.Format(VersionNumberText.Text, asmName.Version.ToString());           
        }

        private void ServiceTermsLink_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri(ServiceTerms, UriKind.Absolute);
            webBrowserTask.Show();
        }

        private void PrivacyPolicyLink_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri(PrivacyPolicy, UriKind.Absolute);
            webBrowserTask.Show();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // The default back action is cancelled and replaced by an explicit GoBack only when an
            // earlier page exists; with an empty back stack the key keeps its default effect.
            if (this.NavigationService.CanGoBack)
            {
                e.Cancel = true;
                this.NavigationService.GoBack();
            }
        }
    }
}
