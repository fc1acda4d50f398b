/*
 * Holds a contact's selected details and writes them out as vCard 2.1 text. Callers fill the name,
 * picture and selection lists through the properties, then call ToEmailString or ToSmsString. Both
 * of those call CreateCommonData, which writes BEGIN, VERSION and the shared properties, and then
 * they append END:VCARD. The email form also inserts a base64 JPEG PHOTO block before the end
 * line. Names, addresses, companies and notes pass through AppendInUTF8, which skips null or empty
 * text and turns carriage returns into U+2028, while phone numbers, email addresses and URLs are
 * written as given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Phone.UserData;
using System.Text;

namespace ContactShare
{
    /// <summary>
    /// Class to represent a Contact data. 
    /// This object can create a vCard from the data.
    /// </summary>
    public class VCardData
    {
        #region private members

        private Contact contact;

        /// <summary>
        /// Contact name
        /// </summary>
        private string contactName = "";
        /// <summary>
        /// When null, no N line is written; when set, its five parts are written in last, first,
        /// middle, title, suffix order.
        /// </summary>
        private CompleteName contactCompleteName;
        /// <summary>
        /// Read only by ToEmailString, which rewinds it and reads it to the end, so the caller's
        /// position in the stream changes.
        /// </summary>
        private Stream contactPicture;
        private string contactJobTitle;

        /// <summary>
        /// List of selected Contact Phone Numbers
        /// </summary>
        private IList<ContactPhoneNumber> selectedPhoneNumbers = new List<ContactPhoneNumber>();

        /// <summary>
        /// List of selected Contact EMail Ids
        /// </summary>
        private IList<ContactEmailAddress> selectedEMailIds = new List<ContactEmailAddress>();

        /// <summary>
        /// List of selected Contact Companies
        /// </summary>
        private IList<ContactCompanyInformation> selectedCompanies = new List<ContactCompanyInformation>();

        /// <summary>
        /// List of selected Contact Addresses
        /// </summary>
        private IList<ContactAddress> selectedAddresses = new List<ContactAddress>();

        /// <summary>
        /// List of selected Contact WebSites
        /// </summary>
        private IList<string> selectedWebSites = new List<string>();

        /// <summary>
        /// Notes about the contact
        /// </summary>
        private IList<string> selectedNotes = new List<string>();

        /// <summary>
        /// List of contact birthdays
        /// </summary>
        private IList<DateTime?> selectedBirthdays = new List<DateTime?>();

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contact">Contact object</param>
        public VCardData(Contact contact)
        {
            this.contact = contact;
        }

        /// <summary>
        /// The list of selected phone numbers for the contact.
        /// </summary>
        public IList<ContactPhoneNumber> SelectedPhoneNumbers
        {
            get { return selectedPhoneNumbers; }
            // A null list is accepted; CreateCommonData then writes no TEL lines.
            set { selectedPhoneNumbers = value; }
        }

        /// <summary>
        /// The list of selected email addresses for the contact.
        /// </summary>
        public IList<ContactEmailAddress> SelectedEMailIds
        {
            get { return selectedEMailIds; }
            // A null list is accepted; CreateCommonData then writes no EMAIL lines.
            set { selectedEMailIds = value; }
        }

        /// <summary>
        /// The list of selected companies for the contact.
        /// </summary>
        public IList<ContactCompanyInformation> SelectedCompanies
        {
            get { return selectedCompanies; }
            set { selectedCompanies = value; }
        }

        /// <summary>
        /// The list of selected postal addresses for the contact.
        /// </summary>
        public IList<ContactAddress> SelectedAddresses
        {
            get { return selectedAddresses; }
            set { selectedAddresses = value; }
        }

        /// <summary>
        /// Name of the contact
        /// </summary>
        public string ContactName
        {
            get { return contactName; }
            // A null or empty name suppresses the FN line.
            set { contactName = value; }
        }

        /// <summary>
        /// Complete name of contact
        /// </summary>
        public CompleteName ContactCompleteName
        {
            get { return contactCompleteName; }
            set { contactCompleteName = value; }
        }

        /// <summary>
        /// Picture of contact
        /// </summary>
        public Stream ContactPicture
        {
            get { return contactPicture; }
            // ToEmailString sets Position and reads Length, so the stream must support seeking.
            set { contactPicture = value; }
        }

        /// <summary>
        /// List of selected Contact WebSites
        /// </summary>
        public IList<string> SelectedWebSites
        {
            get { return selectedWebSites; }
            // Each entry is written after URL: as it stands, with no carriage-return replacement.
            set { selectedWebSites = value; }
        }

        /// <summary>
        /// Contact job title
        /// </summary>
        public string ContactJobTitle
        {
            get { return contactJobTitle; }
            set { contactJobTitle = value; }
        }

        /// <summary>
        /// Notes about the contact
        /// </summary>
        public IList<string> SelectedNotes
        {
            get { return selectedNotes; }
            set { selectedNotes = value; }
        }

        /// <summary>
        /// Contact birthday
        /// </summary>
        public IList<DateTime?> SelectedBirthdays
        {
            get { return selectedBirthdays; }
            // Null entries in the list are skipped when BDAY lines are written.
            set { selectedBirthdays = value; }
        }

        /// <summary>
        /// Retrieves a string representation for the contact details
        /// </summary>
        public string ToEmailString()
        {
            StringBuilder builder = new StringBuilder();
            // CreateCommonData opens the card and leaves it open, so the PHOTO block added below
            // still falls inside it.
            CreateCommonData(builder);

            #region Picture

            Stream photoStream = this.ContactPicture;
            // A null or zero-length picture leaves out the PHOTO block altogether.
            if (photoStream != null && photoStream.Length > 0)
            {
                // The whole stream is read from its start into one array, however many reads that
                // takes. Its length must fit in an int.
                byte[] bytes = new byte[photoStream.Length];
                // Without rewinding, a stream already read elsewhere would be copied from the
                // middle and the end of the array would stay zero.
                photoStream.Position = 0;
                int read = 0;
                int n;
                while (read < bytes.Length && 0 < (n = photoStream.Read(bytes, read, bytes.Length - read)))
                {
                    read += n;
                }

                // The header line ends right after the colon; the encoded data follows on its own
                // lines.
                builder.AppendLine("PHOTO;TYPE=JPEG;ENCODING=BASE64:");
                string base64photo = Convert.ToBase64String(bytes);
                StringBuilder converted = new StringBuilder();
                // Splits the base64 text into lines of at most 76 characters. For example, 200
                // characters give chunks at i = 0 (76), 76 (76) and 152 (48), each followed by a
                // line break.
                for (int i = 0; i < base64photo.Length; i += 76)
                {
                    int partLength = (((base64photo.Length - i) > 76) ? 76 : (base64photo.Length - i));

                    // Both branches append the chunk and a line break; only the length differs.
                    if (partLength >= 76)
                    {
                        converted.Append(base64photo, i, 76);
                        converted.AppendLine();
                    }
                    else
                    {
                        converted.Append(base64photo, i, partLength);
                        converted.AppendLine();
                    }
                }
                // The converted text already ends with a line break, so AppendLine leaves a blank
                // line between the data and END:VCARD.
                builder.AppendLine(converted.ToString());
            }
            #endregion
            builder.AppendLine("END:VCARD");
            return builder.ToString();
        }

        /// <summary>
        /// Retrieves a string representation for the contact details - without the picture
        /// </summary>
        public string ToSmsString()
        {
            StringBuilder builder = new StringBuilder();
            // Writes the same properties as ToEmailString, with no PHOTO block.
            CreateCommonData(builder);
            builder.AppendLine("END:VCARD");
            return builder.ToString();
        }

        /// <summary>
        /// builds the basic string that represents a contact record
        /// </summary>
        private void CreateCommonData(StringBuilder builder)
        {
            #region VCard header
            // Writes only the opening lines and properties; every caller must append END:VCARD
            // itself.
            builder.AppendLine("BEGIN:VCARD");
            builder.AppendLine("VERSION:2.1");
            #endregion

            #region Name

            if (!String.IsNullOrEmpty(contactName))
            {
                builder.Append("FN;ENCODING=8BIT;CHARSET=UTF-8:");
                AppendInUTF8(builder,contactName);
                builder.AppendLine();
            }

            // AppendInUTF8 writes nothing for null or empty parts, so they leave nothing between
            // the semicolons. For example, a first name of Ann alone gives
            // N;ENCODING=8BIT;CHARSET=UTF-8:;Ann;;;
            if (null != contactCompleteName)
            {
                builder.Append("N;ENCODING=8BIT;CHARSET=UTF-8:");
                AppendInUTF8(builder, contactCompleteName.LastName);
                builder.Append(";");
                AppendInUTF8(builder, contactCompleteName.FirstName);
                builder.Append(";");
                AppendInUTF8(builder, contactCompleteName.MiddleName);
                builder.Append(";");
                AppendInUTF8(builder, contactCompleteName.Title);
                builder.Append(";");
                AppendInUTF8(builder, contactCompleteName.Suffix);
                builder.AppendLine();
            }
            #endregion

            #region Phone numbers

            if (null != SelectedPhoneNumbers)
            {
                foreach (ContactPhoneNumber selectedPhoneNumber in SelectedPhoneNumbers)
                {
                    string numberType = "";
                    // Company maps to WORK;VOICE just as Work does; any kind not listed keeps the
                    // empty type, so the line starts with TEL;: before the number.
                    switch (selectedPhoneNumber.Kind)
                    {
                        case PhoneNumberKind.Mobile: numberType = "CELL;VOICE";
                            break;
                        case PhoneNumberKind.Home: numberType = "HOME;VOICE";
                            break;
                        case PhoneNumberKind.HomeFax: numberType = "HOME;FAX";
                            break;
                        case PhoneNumberKind.Work: numberType = "WORK;VOICE";
                            break;
                        case PhoneNumberKind.WorkFax: numberType = "WORK;FAX";
                            break;
                        case PhoneNumberKind.Pager: numberType = "PAGER";
                            break;
                        case PhoneNumberKind.Company: numberType = "WORK;VOICE";
                            break;
                    }
                    // The number is appended as is, without AppendInUTF8.
                    builder.AppendLine("TEL;" + numberType + ":" + selectedPhoneNumber.PhoneNumber);
                }
            }

            #endregion

            #region Email addresses

            if (null != selectedEMailIds)
            {
                foreach (ContactEmailAddress selectedEmailId in selectedEMailIds)
                {
                    string emailIdType = string.Empty;
                    // Kinds other than Personal and Work keep the empty type and take the first
                    // form, EMAIL;INTERNET: followed by the address.
                    switch (selectedEmailId.Kind)
                    {
                        case EmailAddressKind.Personal: emailIdType = "HOME";
                            break;
                        case EmailAddressKind.Work: emailIdType = "WORK";
                            break;
                    }
                    // An empty type picks the shorter form, so no empty parameter is written.
                    if (string.Empty == emailIdType)
                    {
                        builder.AppendLine("EMAIL;" + "INTERNET:" + selectedEmailId.EmailAddress);
                    }
                    else
                    {
                        builder.AppendLine("EMAIL;" + "INTERNET;" + emailIdType + ":" + selectedEmailId.EmailAddress);
                    }
                }
            }

            #endregion

            #region Addresses

            if (null != selectedAddresses)
            {
                foreach (ContactAddress address in selectedAddresses)
                {
                    string addressType = "";
                    // Other maps to POSTAL; a kind not listed leaves the type empty, giving
                    // ADR;;ENCODING=8BIT and so on.
                    switch (address.Kind)
                    {
                        case AddressKind.Home: addressType = "HOME";
                            break;
                        case AddressKind.Work: addressType = "WORK";
                            break;
                        case AddressKind.Other: addressType = "POSTAL";
                            break;
                    }

                    // The components follow in vCard ADR order: post office box (left empty by the
                    // next semicolon), extended address, street, city, region, postal code and
                    // country.
                    builder.Append("ADR;" + addressType + ";ENCODING=8BIT;CHARSET=UTF-8:");
                    builder.Append(";");
                    AppendInUTF8(builder, address.PhysicalAddress.Building);

                    // The space is added only when both the building and the floor are non-empty,
                    // so a missing part leaves no stray space; building B and floor 3 give "B 3".
                    if (!String.IsNullOrEmpty(address.PhysicalAddress.Building) && !String.IsNullOrEmpty(address.PhysicalAddress.FloorLevel)) builder.Append(" ");

                    AppendInUTF8(builder, address.PhysicalAddress.FloorLevel);
                    builder.Append(";");
                    AppendInUTF8(builder, address.PhysicalAddress.AddressLine1);

                    // Joins the two address lines into the street component in the same way, with
                    // a space only when both are present.
                    if (!String.IsNullOrEmpty(address.PhysicalAddress.AddressLine1) && !String.IsNullOrEmpty(address.PhysicalAddress.AddressLine2)) builder.Append(" ");

                    AppendInUTF8(builder, address.PhysicalAddress.AddressLine2);
                    builder.Append(";");
                    AppendInUTF8(builder, address.PhysicalAddress.City);
                    builder.Append(";");
                    AppendInUTF8(builder, address.PhysicalAddress.StateProvince);
                    builder.Append(";");
                    AppendInUTF8(builder, address.PhysicalAddress.PostalCode);
                    builder.Append(";");
                    AppendInUTF8(builder, address.PhysicalAddress.CountryRegion);
                    builder.AppendLine();
                }
            }
            #endregion

            #region Companies

            if (null != selectedCompanies)
            {
                // Each company can give up to three lines (ORG, TITLE and a work ADR), and each is
                // written only when its field is non-empty.
                foreach (ContactCompanyInformation company in selectedCompanies)
                {
                    if (!String.IsNullOrEmpty(company.CompanyName))
                    {
                        builder.Append("ORG;ENCODING=8BIT;CHARSET=UTF-8:");
                        AppendInUTF8(builder, company.CompanyName);
                        builder.AppendLine();
                    }

                    if (!String.IsNullOrEmpty(company.JobTitle))
                    {
                        builder.Append("TITLE;ENCODING=8BIT;CHARSET=UTF-8:");
                        AppendInUTF8(builder, company.JobTitle);
                        builder.AppendLine();
                    }

                    if (!String.IsNullOrEmpty(company.OfficeLocation))
                    {
                        // The office location goes in the street component. The two semicolons
                        // before it leave the post office box and extended address empty, and the
                        // four after it leave city, region, postal code and country empty.
                        builder.Append("ADR;WORK;ENCODING=8BIT;CHARSET=UTF-8:;;");
                        AppendInUTF8(builder, company.OfficeLocation);
                        builder.Append(";;;;");
                        builder.AppendLine();
                    }
                }
            }
            #endregion

            #region WebSites
            if (null != selectedWebSites)
            {
                foreach (String selectedWebSite in SelectedWebSites)
                {
                    // URLs are not passed through AppendInUTF8, so a carriage return inside one
                    // stays as it is.
                    builder.AppendLine("URL:" + selectedWebSite);
                }
            }
            #endregion

            #region Birthdays
            if (null != selectedBirthdays)
            {
                foreach (DateTime? selectedBirthday in selectedBirthdays)
                {
                    if (selectedBirthday.HasValue)
                    {
                        // Writes the date as year, then month and day padded to two digits. For
                        // example, 5 March 1990 gives BDAY:19900305. The year is not padded, so
                        // years below 1000 give fewer than four digits.
                        builder.AppendLine("BDAY:" + selectedBirthday.Value.Year.ToString() + ((10 > selectedBirthday.Value.Month) ? ("0" + selectedBirthday.Value.Month.ToString()) : selectedBirthday.Value.Month.ToString()) + ((10 > selectedBirthday.Value.Day) ? ("0" + selectedBirthday.Value.Day.ToString()) : selectedBirthday.Value.Day.ToString()));
                    }
                }
            }

            #endregion

            #region Notes
            if (null != selectedNotes)
            {
                foreach (string selectedNote in selectedNotes)
                {
                    // Every note, even a null or empty one, gets a NOTE line; an empty note leaves
                    // only the header.
                    builder.Append("NOTE;ENCODING=8BIT;CHARSET=UTF-8:");
                    AppendInUTF8(builder, selectedNote);
                    builder.AppendLine();
                }
            }
            #endregion

        }

        /// <summary>
        /// Writes nothing for null or empty input. The text is encoded to UTF-16 bytes, converted
        /// to UTF-8 and decoded back. For well-formed strings this gives the same characters as the
        /// input, so the visible change is the carriage-return replacement below.
        /// </summary>
        private void AppendInUTF8(StringBuilder builder,string stringToAppend)
        {
            if ((null != stringToAppend) && (string.Empty != stringToAppend))
            {
                byte[] bytesInUnicode = Encoding.Unicode.GetBytes(stringToAppend);
                byte[] bytesInUTF8 = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, bytesInUnicode);

                char[] charInUTF8 = new char[Encoding.UTF8.GetCharCount(bytesInUTF8, 0, bytesInUTF8.Length)];
                Encoding.UTF8.GetChars(bytesInUTF8, 0, bytesInUTF8.Length, charInUTF8, 0);
                for (int index = 0; index < charInUTF8.Length; index++)
                {
                    // Each carriage return becomes U+2028, the line separator; line feeds are left
                    // unchanged.
                    if (charInUTF8[index]=='\r')
                        charInUTF8[index] = '\u2028';
                }

                string attachLineSeparator = new string(charInUTF8);
                builder.Append(attachLineSeparator); 
            }
        }
    }
}
