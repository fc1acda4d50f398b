/*
 * Stand-in of the phone's contact store (Microsoft.Phone.UserData). The contacts are read from
 * contacts.xml in the phone folder, a plain format of the stand-in's own; a new phone gets the
 * sample contacts shipped beside this library:
 *   <contacts><contact first=".." last=".." middle=".." title=".." suffix=".." display=".." picture="file">
 *     <phone kind="Mobile">..</phone> <email kind="Personal">..</email>
 *     <address kind="Home" line1=".." line2=".." building=".." floor=".." city=".." state=".." postal=".." country=".."/>
 *     <company name=".." title=".." office=".."/> <website>..</website> <birthday>1985-03-07</birthday> <note>..</note>
 *   </contact></contacts>
 * The display name is "display", else the first and last names; a contact with neither name part has
 * no CompleteName.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PhoneStandIn;

namespace Microsoft.Phone.UserData
{
    public enum FilterKind { None, PinnedToStart, EmailAddress, PhoneNumber, DisplayName, Identifier }

    public enum PhoneNumberKind { Mobile, Home, Work, Company, Pager, HomeFax, WorkFax }

    public enum EmailAddressKind { Personal, Work, Other }

    public enum AddressKind { Home, Work, Other }

    public class CompleteName
    {
        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }
        public string MiddleName { get; internal set; }
        public string Title { get; internal set; }
        public string Suffix { get; internal set; }
    }

    public class ContactPhoneNumber
    {
        public string PhoneNumber { get; internal set; }
        public PhoneNumberKind Kind { get; internal set; }
    }

    public class ContactEmailAddress
    {
        public string EmailAddress { get; internal set; }
        public EmailAddressKind Kind { get; internal set; }
    }

    public class ContactAddress
    {
        public CivicAddress PhysicalAddress { get; internal set; }
        public AddressKind Kind { get; internal set; }
    }

    public class ContactCompanyInformation
    {
        public string CompanyName { get; internal set; }
        public string JobTitle { get; internal set; }
        public string OfficeLocation { get; internal set; }
    }

    public sealed class Contact
    {
        internal string PictureFile;

        public string DisplayName { get; internal set; }
        public CompleteName CompleteName { get; internal set; }
        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; internal set; }
        public IEnumerable<ContactEmailAddress> EmailAddresses { get; internal set; }
        public IEnumerable<ContactAddress> Addresses { get; internal set; }
        public IEnumerable<ContactCompanyInformation> Companies { get; internal set; }
        public IEnumerable<string> Websites { get; internal set; }
        public IEnumerable<DateTime> Birthdays { get; internal set; }
        public IEnumerable<string> Notes { get; internal set; }

        /// <summary>A new stream on the contact's picture, or null when it has none.</summary>
        public Stream GetPicture()
        {
            return PictureFile == null ? null : File.OpenRead(PictureFile);
        }
    }

    public class ContactsSearchEventArgs : EventArgs
    {
        public IEnumerable<Contact> Results { get; internal set; }
        public string Filter { get; internal set; }
        public FilterKind FilterKind { get; internal set; }
        public object State { get; internal set; }
    }

    /// <summary>Searches the contact store; the results arrive on the UI thread.</summary>
    public class Contacts
    {
        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        public void SearchAsync(string filter, FilterKind filterKind, object state)
        {
            // The store is read from disk on each call before the method returns, and only the
            // SearchCompleted event is deferred to the UI queue. So the search itself does not run
            // in the background as it does on the phone.
            List<Contact> results = ContactStore.Load();
            // Only DisplayName narrows the results. Every other filter kind returns all stored
            // contacts, EmailAddress and PhoneNumber included. On the phone, those kinds are
            // matched against the contacts' addresses and numbers, and PinnedToStart returns only
            // pinned contacts.
            if (filterKind == FilterKind.DisplayName)
            {
                results = results.Where(c => (c.DisplayName ?? "").Split(' ').Prepend(c.DisplayName ?? "")
                    .Any(word => word.StartsWith(filter, StringComparison.CurrentCultureIgnoreCase))).ToList();
            }
            var args = new ContactsSearchEventArgs { Results = results, Filter = filter, FilterKind = filterKind, State = state };
            Handset.Ui.Enqueue(() => SearchCompleted?.Invoke(this, args));
        }
    }

    internal static class ContactStore
    {
        public static string FilePath { get { return Path.Combine(Handset.Root, "contacts.xml"); } }

        /// <summary>A phone without a contact store gets the sample contacts.</summary>
        public static void EnsureSamples()
        {
            if (File.Exists(FilePath)) return;
            Directory.CreateDirectory(Handset.Root);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "SampleContacts")))
            {
                File.Copy(file, Path.Combine(Handset.Root, Path.GetFileName(file)));
            }
        }

        public static List<Contact> Load()
        {
            if (!File.Exists(FilePath)) return new List<Contact>();
            return XDocument.Load(FilePath).Root.Elements("contact").Select(Read).ToList();
        }

        private static string A(XElement e, string name)
        {
            return (string)e.Attribute(name);
        }

        private static T Kind<T>(XElement e) where T : struct
        {
            return (T)Enum.Parse(typeof(T), A(e, "kind"), true);
        }

        private static Contact Read(XElement c)
        {
            string first = A(c, "first"), last = A(c, "last");
            return new Contact
            {
                DisplayName = A(c, "display") ?? string.Join(" ", new[] { first, last }.Where(s => !string.IsNullOrEmpty(s))),
                CompleteName = first == null && last == null ? null : new CompleteName
                {
                    FirstName = first ?? "", LastName = last ?? "", MiddleName = A(c, "middle") ?? "", Title = A(c, "title") ?? "", Suffix = A(c, "suffix") ?? ""
                },
                PhoneNumbers = c.Elements("phone").Select(e => new ContactPhoneNumber { PhoneNumber = e.Value, Kind = Kind<PhoneNumberKind>(e) }).ToList(),
                EmailAddresses = c.Elements("email").Select(e => new ContactEmailAddress { EmailAddress = e.Value, Kind = Kind<EmailAddressKind>(e) }).ToList(),
                Addresses = c.Elements("address").Select(e => new ContactAddress
                {
                    Kind = Kind<AddressKind>(e),
                    PhysicalAddress = new CivicAddress
                    {
                        AddressLine1 = A(e, "line1"), AddressLine2 = A(e, "line2"), Building = A(e, "building"), FloorLevel = A(e, "floor"),
                        City = A(e, "city"), StateProvince = A(e, "state"), PostalCode = A(e, "postal"), CountryRegion = A(e, "country")
                    }
                }).ToList(),
                Companies = c.Elements("company").Select(e => new ContactCompanyInformation { CompanyName = A(e, "name"), JobTitle = A(e, "title"), OfficeLocation = A(e, "office") }).ToList(),
                Websites = c.Elements("website").Select(e => e.Value).ToList(),
                Birthdays = c.Elements("birthday").Select(e => DateTime.Parse(e.Value, CultureInfo.InvariantCulture)).ToList(),
                Notes = c.Elements("note").Select(e => e.Value).ToList(),
                PictureFile = A(c, "picture") == null ? null : Path.Combine(Handset.Root, A(c, "picture")),
            };
        }
    }
}
