/*
 * Saves, removes and clears outgoing attachment files through a native COM object loaded from
 * contact_com.dll. A static constructor registers it once into a shared field. Every file wrapper
 * builds a full path by appending the caller's file name to one fixed attachment directory.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;

namespace contact_com
{
    #region com_access
    public static partial class contact_com_service_t
    {

        internal static class ComGuids
        {

            internal const string IID_contact_com_interface_t = "50A8F508-2DF4-4A1E-860B-501E43AB13A4";
            internal const string CLSID_contact_com_t = "65F40A30-E1CE-4EA4-802A-08CB7B4E28D5";

        }

        public const uint S_OK = 0;

        /// <summary>
        /// The trailing backslash lets a bare file name be appended directly. For example, "a.vcf"
        /// becomes this directory followed by a.vcf.
        /// </summary>
        public const string attachment_directory = "\\Application Data\\Public\\Nokia\\Contact\\Outgoing\\Attachment\\";


        /// <summary>
        /// This field is null when registration failed. The wrappers below call it without
        /// checking.
        /// </summary>
        private static contact_com_interface_t service;

        static contact_com_service_t()
        {
            // this is a workaround that is necessary before registering
            Microsoft.Phone.InteropServices.OEMPublicDirectory.Initialize();
            Microsoft.Phone.InteropServices.Devices.Initialize();
            // Any exception here is swallowed and leaves the service null.
            try {
                uint reg = Microsoft.Phone.InteropServices.ComBridge.RegisterComDll("contact_com.dll", new Guid(ComGuids.CLSID_contact_com_t));
                if (reg == S_OK) {
                    service = new contact_com_t();
                }
            }
            catch (System.Exception e) {
            }
        }

        /// <summary>
        /// Tells the correct operation of the contact COM service
        /// </summary>
        public static bool is_valid()
        {
            // Validity only means the object was created; unlike the other services, no native
            // call is made.
            return (service != null);
        }

        public static void foo()
        {
            service.foo();
        }

        public static void save_attachment_text_as_utf8(string file_name, string text)
        {
            string dir = attachment_directory + file_name;
            // The native side writes the text encoded as UTF-8.
            service.save_text_as_utf8(dir, text);
        }

        public static void save_attachment_text_as_utf16le(string file_name, string text)
        {
            string dir = attachment_directory + file_name;
            // The native side writes the same text encoded as UTF-16 little-endian.
            service.save_text_as_utf16le(dir, text);
        }

        public static void save_attachment_bytes(string file_name, byte[] bytes)
        {
            string dir = attachment_directory + file_name;
            // The array is pinned so native code can read it in place through the address, and
            // released once the call returns.
            Microsoft.Phone.InteropServices.GCHandle handle = Microsoft.Phone.InteropServices.GCHandle.Alloc(bytes, GCHandleType.Pinned);
            IntPtr buffer = handle.AddrOfPinnedObject();
            // The length is passed in bytes, taken from the array.
            service.save_bytes(dir, buffer, (uint)bytes.Length);
            handle.Free();
        }

        public static void remove_saved_attachment(string file_name)
        {
            string dir = attachment_directory + file_name;
            service.remove_file(dir);
        }

        public static void clear_attachment_dir()
        {
            string dir = attachment_directory;
            // The whole directory path is passed, so everything in it is cleared.
            service.clear_flat_directory(dir);
        }

        #region ComObjectInterface
        [ComImport]
        [Guid(ComGuids.IID_contact_com_interface_t)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface contact_com_interface_t
        {
            void foo();
            void save_text_as_utf8(string full_path, string text);
            void save_text_as_utf16le(string full_path, string text);
            void save_bytes(string full_path, IntPtr buffer, uint buffer_length);
            void remove_file(string full_path);
            void clear_flat_directory(string directory);
        }
        #endregion


    }

    #endregion
}
