/*
 * Wraps a phone Contact and exposes its fields as read-only properties, most of which pass the
 * contact's own collections straight through. The picture properties open the contact's picture
 * stream and decode it into a new BitmapImage on every read. They return null or an empty list
 * when the contact has no picture. DisplayNames builds a new one-element list on each access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Phone.UserData;

namespace ContactShare
{
    public class VCardContact
    {
        /// <summary>
        /// Keeps the contact as given. Every property reads from it on access instead of copying
        /// values here.
        /// </summary>
        public VCardContact(Contact contact)
        {
            Contact = contact;
        }

        public Contact Contact { get; private set; }

        public string Name
        {
            get { return Contact.DisplayName; }
        }

        public CompleteName CompleteName
        {
            get { return Contact.CompleteName; }
        }

        public BitmapImage Image
        {
            // Each access opens a new picture stream, decodes a new bitmap and closes the stream;
            // callers should cache the result.
            get
            {
                // Created before the null check, so a contact without a picture still allocates a
                // bitmap that is then dropped.
                var bitmapImage = new BitmapImage();

                Stream stream = Contact.GetPicture();
                if (null == stream)
                {
                    return null;
                }

                try
                {
                    // A decode failure returns null. The finally block disposes the stream on both
                    // the success and failure paths.
                    bitmapImage.SetSource(stream);

                    return bitmapImage;
                }
                catch
                {
                    return null;
                }
                finally
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Always holds exactly one entry, the contact's display name, and may hold null if that
        /// name is null.
        /// </summary>
        public IList<string> DisplayNames
        {
            get
            {
                IList<string> displayNames = new List<string>();
                displayNames.Add(Contact.DisplayName);
                return displayNames;
            }
        }

        public IList<BitmapImage> Pictures
        {
            get
            {
                IList<BitmapImage> pictures = new List<BitmapImage>();

                // One stream is opened, tested, loaded and closed. Unlike Image, a decode failure
                // here is not caught.
                Stream picture = Contact.GetPicture();
                // A contact with no picture yields an empty list, not null.
                if (null != picture)
                {
                    var bitmapImage = new BitmapImage();

                    bitmapImage.SetSource(picture);
                    picture.Dispose();

                    pictures.Add(bitmapImage);
                }

                return pictures;
            }
        }

        /// <summary>
        /// These pass-through properties return the contact's own collection objects unchanged.
        /// </summary>
        public IEnumerable<ContactPhoneNumber> PhoneNumbers
        {
            get { return Contact.PhoneNumbers; }
        }

        public IEnumerable<ContactEmailAddress> EmailAddresses
        {
            get { return Contact.EmailAddresses; }
        }

        public IEnumerable<ContactCompanyInformation> Companies
        {
            get { return Contact.Companies; }
        }

        public IEnumerable<string> Websites
        {
            get { return Contact.Websites; }
        }

        public IEnumerable<ContactAddress> Addresses
        {
            get { return Contact.Addresses; }
        }

        public IEnumerable<DateTime> Birthdays
        {
            get { return Contact.Birthdays; }
        }

        public IEnumerable<string> Notes
        {
            get { return Contact.Notes; }
        }
    }
}
