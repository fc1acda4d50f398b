/*
 * Wraps a native COM object, loaded from nsh_com.dll, behind static methods. These methods send
 * messages, count their datagrams, track their status, and control logging, activation and the app
 * list. A static constructor registers the DLL once and keeps a single interface reference that
 * every wrapper shares. Most wrappers convert between managed types and the native uint flags and
 * out parameters. The list and status calls pass pinned managed arrays that the native side fills.
 * A message is tracked in three steps: send_message returns a descriptor, message_status reads
 * per-datagram results for it, and message_close hands it back.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using System.Windows;

namespace nsh_com
{
    #region com_access
    public static partial class nsh_com_service_t
    {

        /// <summary>
        /// These identifiers feed both the RegisterComDll call and the Guid attribute on the
        /// imported interface, so they must match what the native DLL registers.
        /// </summary>
        internal static class ComGuids
        {

            internal const string IID_nsh_com_interface_t = "42B593AD-7934-4237-B47B-063E712ABAF9";
            internal const string CLSID_nsh_com_t = "A4F395FA-5027-48a4-BB23-AC317C77DF87";

        }

        public const uint S_OK = 0;


        /// <summary>
        /// This field stays null when registration fails or throws. Only is_valid checks for that;
        /// every other wrapper dereferences it directly and would throw NullReferenceException.
        /// </summary>
        private static nsh_com_interface_t service;

        /// <summary>
        /// This runs once, before the first access to any member. Both Initialize calls must come
        /// before RegisterComDll.
        /// </summary>
        static nsh_com_service_t()
        {
            // this is a workaround that is necessary before registering
            Microsoft.Phone.InteropServices.OEMPublicDirectory.Initialize();
            Microsoft.Phone.InteropServices.Devices.Initialize();
            // Any exception from registration or construction is swallowed, and the service is
            // left null.
            try {
                uint reg = Microsoft.Phone.InteropServices.ComBridge.RegisterComDll("nsh_com.dll", new Guid(ComGuids.CLSID_nsh_com_t));
                // The object is created only when registration reports zero; any other return code
                // leaves the service null.
                if (reg == S_OK) {
                    service = new nsh_com_t();
                }
            }
            catch (System.Exception e) {
            }
        }

        /// <summary>
        /// Tells the correct operation of the nsh COM service
        /// </summary>
        /// <returns></returns>
        public static bool is_valid()
        {
            if (service == null) return false;
            // A native failure surfaces as a COM exception and maps to false, the same result as a
            // missing service.
            try {
                uint flag;
                service.is_valid(out flag);
                // Any nonzero flag counts as valid. For example, 1 gives true and 0 gives false.
                return (flag != 0);
            }
            catch {
                return false;
            }

        }

        public static uint get_version()
        {
            // Both message boxes block until the user dismisses them. The is_valid result is only
            // displayed and does not stop the native call that follows.
            MessageBox.Show("in get_version(), calling is_valid() first");
            bool v = is_valid();
            MessageBox.Show("in get_version() is_v=" + (v?"true":"false"));
            uint ver;
            service.get_version(out ver);
            return ver;
        }

        public static bool get_activation_state()
        {
            uint state;
            service.get_activation_state(out state);
            // The native state is a uint; any nonzero value reads as active.
            return (state != 0);
        }

        public static void set_acttivation_state(bool state)
        {
            // The native side receives 1 for true and 0 for false.
            service.set_acttivation_state((uint)(state ? 1 : 0));
        }

        public static string get_app_list()
        {
            string uuids;
            // The native side fills in the string, and it is returned unchanged.
            service.get_app_list(out uuids);
            return uuids;
        }

        public static void register_app(string uuid)
        {
            service.register_app(uuid);
        }

        public static void clear_app_list()
        {
            service.clear_app_list();
        }

        public static void launch_application(string uri)
        {
            service.launch_application(uri);
        }

        public static uint count_datagrams(string s)
        {
            uint counter;
            // The native object does the counting for the given text and reports the total through
            // the out parameter.
            service.count_datagrams(s, out counter);
            return counter;
        }

        public static uint send_message(string s, string phone)
        {
            uint descriptor;
            // The returned descriptor is the key to pass to message_status and later to
            // message_close.
            service.send_message(s, phone, out descriptor);
            return descriptor;
        }

        public static void message_list_fake(out uint[] list)
        {
            // Returns three fixed values with no native call.
            uint[] temp = { 30, 239, 45 };
            list = temp;
        }

        public static void message_list(out uint[] list)
        {
            // call with a large enough buffer, i.e. call once and see how many you get back
            // since service is probably down repeated calls are not recommended
            uint[] temp = new uint[1024];
            // The array is pinned so its address stays fixed while native code writes into it, and
            // released once the call returns.
            Microsoft.Phone.InteropServices.GCHandle handle = Microsoft.Phone.InteropServices.GCHandle.Alloc(temp, GCHandleType.Pinned);
            IntPtr buffer_ptr = handle.AddrOfPinnedObject();
            uint real_output_size;
            // Native code writes at most 1024 entries and reports how many it actually wrote.
            service.message_list(buffer_ptr, 1024, out real_output_size);
            handle.Free();
            list = new uint[real_output_size];
            // Only the reported count is copied, so 3 written entries give a 3-element array. A
            // count above 1024 would index past temp and throw.
            for (uint i = 0; i < real_output_size; i++) {
                list[i] = temp[i];
            }
        }

        /// <summary>
        /// The member order matches the numeric codes 0 to 5 that message_status switches on.
        /// </summary>
        public enum datagram_status_t
        {
            not_sent,
            error_sending,
            sending,
            error_callback,
            sent,
            queued
        }

        public static void message_status(uint descriptor, out datagram_status_t[] status, out uint[] error_code)
        {
            // Each of the two parallel buffers holds up to 256 entries: one for status codes and
            // one for error codes, at the same index.
            uint[] s_temp = new uint[256];
            uint[] e_temp = new uint[256];
            Microsoft.Phone.InteropServices.GCHandle s_handle = Microsoft.Phone.InteropServices.GCHandle.Alloc(s_temp, GCHandleType.Pinned);
            IntPtr s_buffer_ptr = s_handle.AddrOfPinnedObject();
            Microsoft.Phone.InteropServices.GCHandle e_handle = Microsoft.Phone.InteropServices.GCHandle.Alloc(e_temp, GCHandleType.Pinned);
            IntPtr e_buffer_ptr = e_handle.AddrOfPinnedObject();
            uint real_output_size;
            // Native code fills both pinned buffers with up to 256 entries and reports how many
            // datagrams it described; then both are released.
            service.message_status(descriptor, s_buffer_ptr, e_buffer_ptr, 256, out real_output_size);
            s_handle.Free();
            e_handle.Free();
            status = new datagram_status_t[real_output_size];
            error_code = new uint[real_output_size];
            for (uint i = 0; i < real_output_size; i++) {
                error_code[i] = e_temp[i];
                // Codes are translated one by one, so code 4 becomes sent. A code outside 0 to 5
                // leaves the array default, which is not_sent.
                switch (s_temp[i]) {
                    case 0: status[i] = datagram_status_t.not_sent; break;
                    case 1: status[i] = datagram_status_t.error_sending; break;
                    case 2: status[i] = datagram_status_t.sending; break;
                    case 3: status[i] = datagram_status_t.error_callback; break;
                    case 4: status[i] = datagram_status_t.sent; break;
                    case 5: status[i] = datagram_status_t.queued; break;
                }
            }
        }

        public static void message_status_fake(uint descriptor, out datagram_status_t[] status, out uint[] error_code)
        {
            // Returns five fixed statuses with all-zero error codes and ignores the descriptor.
            datagram_status_t[] fake_status = { datagram_status_t.sent, datagram_status_t.sent, datagram_status_t.sent, datagram_status_t.queued, datagram_status_t.sending };
            uint[] fake_error_code = { 0, 0, 0, 0, 0 };
            status = fake_status;
            error_code = fake_error_code;
        }

        public static void message_close(uint descriptor)
        {
            // Pass a descriptor obtained from send_message.
            service.message_close(descriptor);
        }


        public static void foo()
        {
            service.foo();
        }

        public static void set_ril_capacity(uint xvalue)
        {
            // The value goes to the native object unchanged, and get_ril_capacity reads it back.
            service.set_ril_capacity(xvalue);
        }

        public static uint get_ril_capacity()
        {
            uint xvalue;
            service.get_ril_capacity(out xvalue);
            return xvalue;
        }

        public static void set_incoming_dir_size(uint xvalue)
        {
            // The value goes to the native object unchanged, and get_incoming_dir_size reads it
            // back.
            service.set_incoming_dir_size(xvalue);
        }

        public static uint get_incoming_dir_size()
        {
            uint xvalue;
            service.get_incoming_dir_size(out xvalue);
            return xvalue;
        }

        public static void set_logging_settings(bool logging_enabled, uint log_level_retail, uint log_level_file)
        {
            // The enable flag is sent as 1 or 0. Both log levels pass through unchanged.
            service.set_logging_settings((uint)(logging_enabled ? 1 : 0), log_level_retail, log_level_file);
        }

        public static bool get_logging_settings(out uint log_level_retail, out uint log_level_file)
        {
            uint logging_enabled;   // really bool in COM
            // The two levels come back through the caller's out parameters, and the enable flag
            // becomes the return value.
            service.get_logging_settings(out logging_enabled, out log_level_retail, out log_level_file);
            return (logging_enabled != 0);
        }


        #region ComObjectInterface
        /// <summary>
        /// The methods are bound by vtable position, so their order and signatures must match the
        /// native interface exactly. IUnknown-based means there is no late-bound dispatch.
        /// </summary>
        [ComImport]
        [Guid(ComGuids.IID_nsh_com_interface_t)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface nsh_com_interface_t
        {
            void is_valid(out uint valid_flag);
            void get_version(out uint version);
            void get_activation_state(out uint activation_state);
            void set_acttivation_state(uint activation_state);
            void get_app_list(out string uuids);
            void register_app(string uuid);
            void clear_app_list();
            void launch_application(string uri);
            void count_datagrams(string s, out uint counter);
            void send_message(string s, string phone, out uint descriptor);
            /// <summary>
            /// buffer_max_size tells the native side how many entries the buffer can hold.
            /// </summary>
            void message_list(IntPtr buffer_ptr, uint buffer_max_size, out uint real_output_size);
            /// <summary>
            /// Both buffers share the single buffer_max_size limit.
            /// </summary>
            void message_status(uint descriptor, IntPtr buffer1_ptr, IntPtr buffer2_ptr, uint buffer_max_size, out uint real_output_size);
            void message_close(uint descriptor);

            void foo();
            void set_ril_capacity(uint xvalue);
            void get_ril_capacity(out uint xvalue);
            void set_incoming_dir_size(uint xvalue);
            void get_incoming_dir_size(out uint xvalue);
            void set_logging_settings(uint logging_enabled, uint log_level_retail, uint log_level_file);
            void get_logging_settings(out uint logging_enabled, out uint log_level_retail, out uint log_level_file);
        }
        #endregion


    }

    #endregion

}
