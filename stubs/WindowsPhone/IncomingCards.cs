/*
 * Part of the phone stand-in: the SMS receiver's store of received cards. A received card file is
 * kept in the INCOMING folder, and a record of it is appended to incoming.xml:
 * <incoming><card time="..." number="..." name="..." file="..."/></incoming>
 * The driver stand-in of test_com.dll (VCardReceiver) reads the records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PhoneStandIn
{
    public static class IncomingCards
    {
        public const string RecordsPath = @"\Application Data\Public\nokia\NSH\contact\incoming.xml";
        public const string Folder = @"\Application Data\Public\nokia\NSH\INCOMING";

        /// <summary>
        /// A card arrives from a number: the file is stored in the INCOMING folder under its own
        /// name (a.vcf, then a-2.vcf, ...) and a record is appended (time now, name from its FN line).
        /// The record holds the number as the message carries it, without a leading '+' (the app
        /// shows one before it).
        /// </summary>
        public static void Receive(string number, string cardFile)
        {
            string folder = Handset.MapPath(Folder);
            Directory.CreateDirectory(folder);
            string name = Path.GetFileName(cardFile);
            string stem = Path.GetFileNameWithoutExtension(name);
            string extension = Path.GetExtension(name);
            for (int i = 2; Taken(folder, name); i++)
            {
                name = stem + "-" + i + extension;
            }
            File.Copy(cardFile, Path.Combine(folder, name));

            // The text after the first ':' of the first FN line
            string fn = File.ReadLines(cardFile).FirstOrDefault(l => l.StartsWith("FN", StringComparison.Ordinal));
            string cardName = (fn != null && fn.Contains(':')) ? fn.Substring(fn.IndexOf(':') + 1) : "";

            string time = ((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds()).ToString(CultureInfo.InvariantCulture);
            string records = Handset.MapPath(RecordsPath);
            XDocument doc = File.Exists(records) ? XDocument.Load(records) : new XDocument(new XElement("incoming"));
            doc.Root.Add(new XElement("card",
                new XAttribute("time", time),
                new XAttribute("number", number.TrimStart('+')),
                new XAttribute("name", cardName),
                new XAttribute("file", Folder + "\\" + name)));
            Directory.CreateDirectory(Path.GetDirectoryName(records));
            doc.Save(records);
        }

        /// <summary>The records in file order, each { time, number, name, file }; none when the file is missing.</summary>
        public static List<string[]> Read()
        {
            string records = Handset.MapPath(RecordsPath);
            if (!File.Exists(records))
            {
                return new List<string[]>();
            }
            return XDocument.Load(records).Root.Elements("card")
                .Select(c => new[] { Value(c, "time"), Value(c, "number"), Value(c, "name"), Value(c, "file") })
                .ToList();
        }

        private static string Value(XElement card, string name)
        {
            return (string)card.Attribute(name) ?? "";
        }

        /// <summary>File names on the phone ignore case.</summary>
        private static bool Taken(string folder, string name)
        {
            return Directory.EnumerateFiles(folder).Any(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
