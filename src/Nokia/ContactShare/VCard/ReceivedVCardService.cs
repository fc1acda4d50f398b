/*
 * Reads information about vCards the device has received, deletes their files, and signals
 * arrivals with a short vibration. A native COM object from test_com.dll is registered once in the
 * static constructor and kept in a shared field. Every wrapper checks that field and swallows
 * native exceptions. On failure, callers get default out values instead of errors.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Devices;

namespace Nokia.ContactShare.VCard
{
    #region com_access
    public static partial class ReceivedVCardService
    {

        internal static class ComGuids
        {

            internal const string IID_IReceiveVCardInterface = "C3587E73-C023-44e0-BE22-F0C154628F11";
            internal const string CLSID_VCardReceiver = "A49BB3AB-4040-49a0-BFC2-8CEA5AECBCF6";

        }

        public const uint S_OK = 0;


        /// <summary>
        /// This field is null when registration failed; every wrapper checks it before use.
        /// </summary>
        private static IReceiveVCardInterface receiveService;

        static ReceivedVCardService()
        {
            // this is a workaround that is necessary before registering
            Microsoft.Phone.InteropServices.OEMPublicDirectory.Initialize();
            Microsoft.Phone.InteropServices.Devices.Initialize();
            try
            {
                // Registration returns zero on success; only then is the receiver object created.
                uint reg = Microsoft.Phone.InteropServices.ComBridge.RegisterComDll("test_com.dll", new Guid(ComGuids.CLSID_VCardReceiver));
                if (reg == S_OK)
                {
                    receiveService = new VCardReceiver();
                }
            }
            catch (System.Exception e)
            {
            }
        }

        public static void GetReceivedVCardInfo(bool showToast, out int count)
        {
            // The count stays 0 when there is no service or the native call throws.
            count = 0;
            if (receiveService != null)
            {
                try
                {
                    // The native object fills in the count directly.
                    receiveService.getReceivedVCardInfoCount(out count);
                }
                catch
                {
                }
            }
        }

        public static void GetReceivedVCardInfo(bool showToast, out String pTimeStamp, out String pIncomingPhoneNum, out String pName,
                                         out String pVCardUrl, out bool pMore)
        {
            // All out values are preset to null or false, so a missing service or a throwing call
            // leaves them at these defaults.
            pTimeStamp = null;
            pIncomingPhoneNum = null;
            pName = null;
            pVCardUrl = null;
            pMore = false;
            if (receiveService != null)
            {
                try
                {
                    // One call returns one record's time stamp, phone number, name and vCard URL,
                    // plus the pMore flag set by the native side.
                    receiveService.getReceivedVCardInfo(out pTimeStamp, out pIncomingPhoneNum, out pName, out pVCardUrl, out pMore);
                }
                catch
                {
                }
            }
        }

        public static void DeleteFile(string path)
        {
            if (receiveService != null)
            {
                try
                {
                    // Native failures are swallowed, so the caller gets no sign of whether the
                    // file was deleted.
                    receiveService.deleteFile(path);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Vibrates the phone briefly to signal a message
        /// </summary>
        public static void PostMessageToast()
        {
            VibrateController vc = VibrateController.Default;
            // The platform's default vibration controller runs for 200 milliseconds and stops on
            // its own.
            vc.Start(TimeSpan.FromMilliseconds(200));
        }

        #region ComObjectInterface
        /// <summary>
        /// Binding is by vtable position, so the method order must match the native interface,
        /// including methods that are never wrapped here.
        /// </summary>
        [ComImport]
        [Guid(ComGuids.IID_IReceiveVCardInterface)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IReceiveVCardInterface
        {
            void getFileInfo(string path, out string Info);
            void createFile(string path, string fileName, string fileData);
            void readFile(string path, string fileName, int fromIndex, IntPtr byteData, out int size);
            void sendMessage(string msg, string phone, out int status, out string statusMessage);
            /// <summary>
            /// I1 marshals the bool as a single byte rather than the default four-byte value.
            /// </summary>
            void setLoggingSettings(out int status, [MarshalAs(UnmanagedType.I1)] bool loggingEnable, uint logLevelRetail, uint logLevelFile);
            void getLoggingSettings(out int status, out uint logLevelRetail, out uint logLevelFile);
            void getActivationState(out int status);
            void setActivationState(out int status, [MarshalAs(UnmanagedType.I1)] bool driverEnable);
            void getAppList(out int status, out string appList);
            void registerApp(out int status, string uid);
            void getReceivedVCardInfoCount(out int count);
            /// <summary>
            /// Only getReceivedVCardInfoCount and getReceivedVCardInfo, together with deleteFile,
            /// are used by the wrappers above.
            /// </summary>
            void getReceivedVCardInfo(out string pTimeStamp, out string pIncomingPhoneNum, out string pName, out string pVCardUrl, out bool pMore);
            void deleteFile(string path);
        }

        #endregion
    }
    #endregion
}
