/*
 * Sets up the application: it builds the transition frame, registers with the nsh_com service
 * using the ProductID read from the app manifest, and gives the frame to the non-linear navigation
 * service. Static members hold state that pages share, including the received-card model, which is
 * created on first access and saved whenever the app is deactivated or closed. The constructor's
 * order matters: RootFrame only exists after InitializePhoneApplication, so the navigation service
 * must be initialized after it. The root visual is set only once the first navigation completes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using System.Xml.Serialization;
using WindowsPhoneRecipes;
using System.Xml;




namespace ContactShare
{
    public partial class App : Application
    {
        public static VCardContact con = null;
        public static VCardData cardData=null;//用于处理分享
        private static ReceivedVCardItemModel receivedVCardViewModel = null;
        /// <summary>
        /// Built on first read with no locking, so all access must stay on the UI thread.
        /// Deactivated and Closing read this property, so a model is created there and saved even
        /// if no page ever touched it.
        /// </summary>
        public static ReceivedVCardItemModel ReceivedVCardViewModel
        {
            get
            {
                if (receivedVCardViewModel == null)
                {
                    receivedVCardViewModel = new ReceivedVCardItemModel();
                }

                return receivedVCardViewModel;
            }
        }

        public static bool OnSaveMode = false;
        public static bool RegistrationSuccess = false;


        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
           


            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                
                
                
            }


            // RegistrationSuccess becomes true only when both calls return without throwing; any
            // exception from either call is swallowed, so start-up never fails because of
            // registration.
            try
            {
                // The service is given the ProductID without braces. If AppGuid could not read the
                // manifest, it passes whatever AppGuid returned.
                nsh_com.nsh_com_service_t.register_app(AppGuid());
                nsh_com.nsh_com_service_t.set_acttivation_state(true);
                RegistrationSuccess = true;
                
            }
            catch
            {
                RegistrationSuccess = false;
            }
            
            // Needs RootFrame, which InitializePhoneApplication created above; called earlier, it
            // would receive null.
            WindowsPhoneRecipes.NonLinearNavigationService.Instance.Initialize(RootFrame);

        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
           
            

        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
       
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {

            // Ensure that required application state is persisted here.
            ReceivedVCardViewModel.SaveAll();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
           // The platform raises either Closing or Deactivated, not both, so each must save on its
           // own.
           ReceivedVCardViewModel.SaveAll();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            

           // Only breaks under a debugger. e.Handled is never set, so the exception stays
           // unhandled in every case.
           if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }


        /// <summary>
        /// Reads the ProductID attribute of the first App element in WMAppManifest.xml and strips
        /// its first and last characters. For example, "{1234-AB}" becomes "1234-AB".
        /// </summary>
        private string AppGuid()
        {
            string result = string.Empty;
            XmlReaderSettings settings = new XmlReaderSettings();
            // The XAP resolver lets XmlReader open the manifest packaged inside the app by its
            // relative name.
            settings.XmlResolver = new XmlXapResolver();
            try
            {
                using (var reader = XmlReader.Create("WMAppManifest.xml", settings))
                {
                    reader.ReadToDescendant("App");
                    // GetAttribute returns null if App has no ProductID. The Substring call below
                    // then throws, and the catch returns that null.
                    result = reader.GetAttribute("ProductID");
                    // This assumes the braces are present; a one-character value makes Substring
                    // throw, and the catch returns it unstripped.
                    result = result.Substring(1, result.Length - 2); // Remove the prefixing '{' and the suffixing '}'.

                }
                return result;
            }
            catch
            {
                // Returns what result held when the failure happened: empty if the manifest could
                // not be read, otherwise the raw or null attribute value.
                return result;
            }
        }



        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor is the only caller shown, but the flag keeps a second call from
            // adding duplicate event handlers.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // This handler runs once, after the first page has been navigated to, and then
            // unsubscribes itself.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;

            // The frame uses the current UI culture so that bound dates and numbers are formatted
            // in the user's language.
            RootFrame.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name);

        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
            {
                // Until this point the splash screen stays visible, because the frame has not yet
                // been set as RootVisual.
                RootVisual = RootFrame;
            }

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion




    }

   
   

    
}
