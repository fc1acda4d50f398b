/*
 * Sends vCards by e-mail or SMS and creates, opens and deletes VCF files through a native COM
 * object registered from nsh_com.dll. A static constructor sets up one shared interface reference.
 * The e-mail and file wrappers swallow native exceptions. The SMS paths do not, so native failures
 * reach the caller. After each SMS send, the code builds a prefixed copy of the vCard and runs it
 * through sms_compute for byte and datagram counts.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;

namespace Nokia.ContactShare.VCard
{
    #region com_access
    public static partial class VCardService
    {

        internal static class ComGuids
        {

            internal const string IID_IMessageInterface = "42B593AD-7934-4237-B47B-063E712ABAF9";
            internal const string CLSID_MessageSender = "A4F395FA-5027-48a4-BB23-AC317C77DF87";
        }
        public const uint S_OK = 0;


        /// <summary>
        /// This field is null when registration failed; each wrapper checks it first.
        /// </summary>
        private static IMessageInterface service;

        static VCardService()
        {
            // this is a workaround that is necessary before registering
            Microsoft.Phone.InteropServices.OEMPublicDirectory.Initialize();
            Microsoft.Phone.InteropServices.Devices.Initialize();
            try
            {
                // Only a zero result leads to creating the sender object.
                uint reg = Microsoft.Phone.InteropServices.ComBridge.RegisterComDll("nsh_com.dll", new Guid(ComGuids.CLSID_MessageSender));
                if (reg == S_OK)
                {
                    service = new MessageSender();
                }
            }
            catch (System.Exception e)
            {
            }
        }

        public static void SendEmail(string data, string path, string url, uint size)
        {
            if (service != null)
            {
                try
                {
                    // All four arguments pass through unchanged, and any native exception is
                    // swallowed.
                    service.SendEmail(data, path, url, size);
                }
                catch
                {
                }
            }
        }


        public static void SendSms(string receiver, string vcard)
        {
            if (service != null) {
                // Both lengths are string.Length values, so they count UTF-16 characters, not
                // bytes. A null receiver or vcard throws here.
                service.SendSms((uint)receiver.Length, receiver, (uint)vcard.Length, vcard);
            }

            // new statistics, adding a useless beginning for prefixing UTF16 BOM and making 100% UTF16
            vcard = "ሴ5" + "\0" + vcard;

            int bytes, datagrams;
            // This runs even when the service is null; the counts are then both -1.
            sms_compute(vcard, out bytes, out datagrams);
        }

        public static void sms_compute(string vcard, out int bytes, out int datagrams)
        {
            if (service != null) {
                // This call is not wrapped in try, so native errors propagate to the caller.
                service.sms_compute(vcard, out bytes, out datagrams);
            }
            else {
                // The value -1 for both counts tells callers there was no service, since a real
                // count cannot be negative.
                bytes = datagrams = -1;
            }
        }

        public static void sms_send(string vcard, string phone)
        {
            if (service != null) {
                // This call is not wrapped in try, so native errors propagate, unlike the e-mail
                // and file wrappers.
                service.sms_send(vcard, phone);
            }

            // new statistics, adding a useless beginning for prefixing UTF16 BOM and making 100% UTF16
            vcard = "ሴ5" + "\0" + vcard;

            int bytes, datagrams;
            sms_compute(vcard, out bytes, out datagrams);
        }

        public static void CreateVCFFile(string path, string data)
        {
            if (service != null)
            {
                try
                {
                    // The path and the data go to the native object unchanged, and any failure is
                    // silently ignored.
                    service.CreateVCFFile(path, data);
                }
                catch
                {
                }
            }
        }

        public static void DeleteVCFFile(string path)
        {
            if (service != null)
            {
                try
                {
                    // A failed delete is silently ignored, just like create.
                    service.DeleteVCFFile(path);
                }
                catch
                {
                }
            }
        }

        public static void OpenVCFFile(string path)
        {
            if (service != null)
            {
                try
                {
                    // An open failure is likewise swallowed.
                    service.OpenVCFFile(path);
                }
                catch
                {
                }
            }
        }

        #region ComObjectInterface
        /// <summary>
        /// Binding is by vtable position, so this order and these signatures must match the native
        /// interface exactly.
        /// </summary>
        [ComImport]
        [Guid(ComGuids.IID_IMessageInterface)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IMessageInterface
        {
            void sms_compute(string vcard, out int bytes, out int datagrams);
            void sms_send(string vcard, string phone);
            /// <summary>
            /// Each string is preceded by its character count.
            /// </summary>
            void SendSms(uint Lreceiver, string receiver, uint Lvcard, string vcard);
            void SendEmail(string data, string path, string url, uint size);
            void CreateVCFFile(string path, string data);
            void DeleteVCFFile(string path);
            void OpenVCFFile(string path);
        }

        #endregion
    }
    #endregion
}
