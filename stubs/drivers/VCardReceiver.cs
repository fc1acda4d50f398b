/*
 * Stand-in for the native driver test_com.dll (class VCardReceiver): hands out the records of
 * received cards that the phone stand-in keeps in incoming.xml (PhoneStandIn.IncomingCards), one
 * per call, and deletes files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PhoneStandIn;

namespace Nokia.ContactShare.VCard
{
    public static partial class ReceivedVCardService
    {
        private class VCardReceiver : IReceiveVCardInterface
        {
            // Records handed out since the records file was last cleared
            private int handedOut;

            public void getReceivedVCardInfoCount(out int count)
            {
                count = IncomingCards.Read().Count;
            }

            public void getReceivedVCardInfo(out string pTimeStamp, out string pIncomingPhoneNum, out string pName, out string pVCardUrl, out bool pMore)
            {
                List<string[]> records = IncomingCards.Read();
                if (handedOut >= records.Count)
                {
                    pTimeStamp = pIncomingPhoneNum = pName = pVCardUrl = null;
                    pMore = false;
                    return;
                }
                string[] record = records[handedOut++];
                pTimeStamp = record[0];
                pIncomingPhoneNum = record[1];
                pName = record[2];
                pVCardUrl = record[3];
                pMore = handedOut < records.Count;
            }

            public void deleteFile(string path)
            {
                string file = Handset.MapPath(path);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                // Deleting the records file clears the records
                if (string.Equals(file, Handset.MapPath(IncomingCards.RecordsPath), StringComparison.OrdinalIgnoreCase))
                {
                    handedOut = 0;
                }
            }

            public void getFileInfo(string path, out string Info)
            {
                throw new NotSupportedException();
            }

            public void createFile(string path, string fileName, string fileData)
            {
                throw new NotSupportedException();
            }

            public void readFile(string path, string fileName, int fromIndex, IntPtr byteData, out int size)
            {
                throw new NotSupportedException();
            }

            public void sendMessage(string msg, string phone, out int status, out string statusMessage)
            {
                throw new NotSupportedException();
            }

            public void setLoggingSettings(out int status, bool loggingEnable, uint logLevelRetail, uint logLevelFile)
            {
                throw new NotSupportedException();
            }

            public void getLoggingSettings(out int status, out uint logLevelRetail, out uint logLevelFile)
            {
                throw new NotSupportedException();
            }

            public void getActivationState(out int status)
            {
                throw new NotSupportedException();
            }

            public void setActivationState(out int status, bool driverEnable)
            {
                throw new NotSupportedException();
            }

            public void getAppList(out int status, out string appList)
            {
                throw new NotSupportedException();
            }

            public void registerApp(out int status, string uid)
            {
                throw new NotSupportedException();
            }
        }
    }
}
