/*
 * Stand-in for the native driver nsh_com.dll seen through IMessageInterface (class MessageSender,
 * the same CLSID as nsh_com_t): each call is a line or two on top of the nsh_com_t stand-in.
 */
using System;
using System.IO;
using System.Text;
using PhoneStandIn;

namespace Nokia.ContactShare.VCard
{
    public static partial class VCardService
    {
        private class MessageSender : nsh_com.nsh_com_service_t.nsh_com_t, IMessageInterface
        {
            public void sms_compute(string vcard, out int bytes, out int datagrams)
            {
                bytes = (int)Bytes(vcard);
                datagrams = (int)Datagrams(vcard);
            }

            public void sms_send(string vcard, string phone)
            {
                uint descriptor;
                send_message(vcard, phone, out descriptor);
            }

            public void SendSms(uint Lreceiver, string receiver, uint Lvcard, string vcard)
            {
                uint descriptor;
                send_message(vcard, receiver, out descriptor);
            }

            public void SendEmail(string data, string path, string url, uint size)
            {
                throw new NotSupportedException();
            }

            public void CreateVCFFile(string path, string data)
            {
                string file = Handset.MapPath(path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, data, new UTF8Encoding(false));
            }

            public void DeleteVCFFile(string path)
            {
                string file = Handset.MapPath(path);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }

            public void OpenVCFFile(string path)
            {
                Handset.LaunchApplication("app://5B04B775-356B-4AA0-AAF8-6491FFEA5627/Default?ObexFilePath=" + path);
            }
        }
    }
}
