/*
 * Stand-in for the native driver nsh_com.dll (class nsh_com_t): the app list, activation state and
 * settings are kept in memory; messages are written to the phone's NSH\OUTGOING folder.
 *
 * Datagram rule of this stand-in: the text is sent as UTF-16 with a byte order mark, so it takes
 * 2 + 2 * length bytes. A message that fits in 133 bytes is one datagram; a longer one is split
 * into parts of 128 bytes each (rounded up).
 *
 * The state is static, as it lives in the driver: VCardService's MessageSender is the same native
 * class and shares it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PhoneStandIn;

namespace nsh_com
{
    public static partial class nsh_com_service_t
    {
        internal class nsh_com_t : nsh_com_interface_t
        {
            public const uint Version = 1;

            public const string OutgoingFolder = @"\Application Data\Public\nokia\NSH\OUTGOING";

            private static readonly List<string> apps = new List<string>();
            private static uint activationState;
            private static uint rilCapacity;
            private static uint incomingDirSize;
            private static uint loggingEnabled;
            private static uint logLevelRetail;
            private static uint logLevelFile;

            // Open messages: descriptor -> (datagram count, sent to a phone number)
            private static readonly Dictionary<uint, Tuple<uint, bool>> messages = new Dictionary<uint, Tuple<uint, bool>>();

            /// <summary>Bytes the text takes: UTF-16 with a byte order mark.</summary>
            public static uint Bytes(string s)
            {
                return 2 + 2 * (uint)s.Length;
            }

            /// <summary>One datagram up to 133 bytes, else parts of 128 bytes.</summary>
            public static uint Datagrams(string s)
            {
                uint bytes = Bytes(s);
                if (bytes <= 133)
                {
                    return 1;
                }
                return (bytes + 127) / 128;
            }

            /// <summary>Digits and spaces only, an optional leading '+', at least one digit.</summary>
            public static bool IsPhoneNumber(string number)
            {
                if (number == null)
                {
                    return false;
                }
                string rest = number.StartsWith("+") ? number.Substring(1) : number;
                return rest.Any(char.IsAsciiDigit) && rest.All(c => char.IsAsciiDigit(c) || c == ' ');
            }

            public void is_valid(out uint valid_flag)
            {
                valid_flag = 1;
            }

            public void get_version(out uint version)
            {
                version = Version;
            }

            public void get_activation_state(out uint activation_state)
            {
                activation_state = activationState;
            }

            public void set_acttivation_state(uint activation_state)
            {
                activationState = activation_state;
            }

            public void get_app_list(out string uuids)
            {
                lock (apps)
                {
                    uuids = string.Join(";", apps);
                }
            }

            public void register_app(string uuid)
            {
                lock (apps)
                {
                    if (!apps.Contains(uuid))
                    {
                        apps.Add(uuid);
                    }
                }
            }

            public void clear_app_list()
            {
                lock (apps)
                {
                    apps.Clear();
                }
            }

            public void launch_application(string uri)
            {
                Handset.LaunchApplication(uri);
            }

            public void count_datagrams(string s, out uint counter)
            {
                counter = Datagrams(s);
            }

            public void send_message(string s, string phone, out uint descriptor)
            {
                bool ok = IsPhoneNumber(phone);
                lock (messages)
                {
                    string folder = Handset.MapPath(OutgoingFolder);
                    descriptor = NewDescriptor(folder);
                    if (ok)
                    {
                        Directory.CreateDirectory(folder);
                        string file = Path.Combine(folder, descriptor + "-" + phone.Replace(" ", "") + ".vcf");
                        File.WriteAllText(file, s, new UTF8Encoding(false));
                    }
                    messages[descriptor] = Tuple.Create(Datagrams(s), ok);
                }
            }

            /// <summary>The count of files + 1, skipping numbers that a file or an open message holds.</summary>
            private static uint NewDescriptor(string folder)
            {
                bool exists = Directory.Exists(folder);
                uint d = exists ? (uint)Directory.GetFiles(folder).Length + 1 : 1;
                while (messages.ContainsKey(d) || (exists && Directory.EnumerateFiles(folder, d + "-*").Any()))
                {
                    d++;
                }
                return d;
            }

            public void message_list(IntPtr buffer_ptr, uint buffer_max_size, out uint real_output_size)
            {
                lock (messages)
                {
                    uint[] open = messages.Keys.OrderBy(d => d).Take((int)buffer_max_size).ToArray();
                    for (int i = 0; i < open.Length; i++)
                    {
                        Marshal.WriteInt32(buffer_ptr, 4 * i, (int)open[i]);
                    }
                    real_output_size = (uint)open.Length;
                }
            }

            public void message_status(uint descriptor, IntPtr buffer1_ptr, IntPtr buffer2_ptr, uint buffer_max_size, out uint real_output_size)
            {
                Tuple<uint, bool> message;
                lock (messages)
                {
                    if (!messages.TryGetValue(descriptor, out message))
                    {
                        real_output_size = 0;
                        return;
                    }
                }
                // Every datagram is sent (4), or error_sending (1) with error code 1 for a number
                // that is not a phone number. Never more than the buffers hold.
                real_output_size = Math.Min(message.Item1, buffer_max_size);
                for (int i = 0; i < real_output_size; i++)
                {
                    Marshal.WriteInt32(buffer1_ptr, 4 * i, message.Item2 ? 4 : 1);
                    Marshal.WriteInt32(buffer2_ptr, 4 * i, message.Item2 ? 0 : 1);
                }
            }

            public void message_close(uint descriptor)
            {
                lock (messages)
                {
                    messages.Remove(descriptor);
                }
            }

            public void foo()
            {
            }

            public void set_ril_capacity(uint xvalue)
            {
                rilCapacity = xvalue;
            }

            public void get_ril_capacity(out uint xvalue)
            {
                xvalue = rilCapacity;
            }

            public void set_incoming_dir_size(uint xvalue)
            {
                incomingDirSize = xvalue;
            }

            public void get_incoming_dir_size(out uint xvalue)
            {
                xvalue = incomingDirSize;
            }

            public void set_logging_settings(uint logging_enabled, uint log_level_retail, uint log_level_file)
            {
                loggingEnabled = logging_enabled;
                logLevelRetail = log_level_retail;
                logLevelFile = log_level_file;
            }

            public void get_logging_settings(out uint logging_enabled, out uint log_level_retail, out uint log_level_file)
            {
                logging_enabled = loggingEnabled;
                log_level_retail = logLevelRetail;
                log_level_file = logLevelFile;
            }
        }
    }
}
