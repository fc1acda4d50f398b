/*
 * Stand-in for the native driver contact_com.dll (class contact_com_t): the file calls do their
 * work in the phone folder, each device path mapped with Handset.MapPath.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using PhoneStandIn;

namespace contact_com
{
    public static partial class contact_com_service_t
    {
        private class contact_com_t : contact_com_interface_t
        {
            public void foo()
            {
            }

            public void save_text_as_utf8(string full_path, string text)
            {
                File.WriteAllText(Create(full_path), text, new UTF8Encoding(false));
            }

            public void save_text_as_utf16le(string full_path, string text)
            {
                // Encoding.Unicode writes the byte order mark first
                File.WriteAllText(Create(full_path), text, Encoding.Unicode);
            }

            public void save_bytes(string full_path, IntPtr buffer, uint buffer_length)
            {
                byte[] bytes = new byte[buffer_length];
                Marshal.Copy(buffer, bytes, 0, bytes.Length);
                File.WriteAllBytes(Create(full_path), bytes);
            }

            public void remove_file(string full_path)
            {
                string path = Handset.MapPath(full_path);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }

            public void clear_flat_directory(string directory)
            {
                string path = Handset.MapPath(directory);
                if (Directory.Exists(path))
                {
                    foreach (string file in Directory.GetFiles(path))
                    {
                        File.Delete(file);
                    }
                }
            }

            /// <summary>Maps a device path to be written, creating its folder.</summary>
            private static string Create(string full_path)
            {
                string path = Handset.MapPath(full_path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                return path;
            }
        }
    }
}
