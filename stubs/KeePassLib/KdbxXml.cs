// Stand-in for KeePassLib (not served on NuGet), written for this project: the KDBX 4 (and 3.1) XML document.
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using KeePassLib.Collections;
using KeePassLib.Cryptography.Cipher;
using KeePassLib.Interfaces;
using KeePassLib.Security;

namespace KeePassLib.Serialization
{
    public sealed partial class KdbxFile
    {
        // Protected values are marked with this attribute while in plain text (and in plain XML files);
        // "Protected" marks them once XOR'ed with the inner stream. Both passes walk in document order.
        private const string InMemory = "ProtectInMemory", Protected = "Protected";

        /// <summary>Reads the XML into the database; <paramref name="headerHash"/> (KDBX 3) must match Meta's HeaderHash where it has one.</summary>
        private void ReadXml(byte[] xml, XorStream? xor, List<ProtectedBinary> binaries, byte[]? headerHash = null)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XDocument doc;
            using (var reader = XmlReader.Create(new MemoryStream(xml), settings))
                doc = XDocument.Load(reader, LoadOptions.PreserveWhitespace);

            foreach (var v in doc.Descendants().Where(e => IsTrue(e.Attribute(Protected)?.Value)).ToList())
            {
                if (xor is null) throw new KdbxFormatException("A protected value has no inner stream to decrypt it.");
                v.Value = Encoding.UTF8.GetString(xor.Process(Convert.FromBase64String(v.Value)));
                v.SetAttributeValue(Protected, null);
                v.SetAttributeValue(InMemory, "True");
            }

            var file = doc.Root is { Name.LocalName: "KeePassFile" } r ? r : throw new KdbxFormatException("The XML is not a KeePass document.");
            // Only these Meta fields are read in this stub; KeePassLib also reads others, such as
            // MemoryProtection, Color and the master key change times, which are lost here.
            foreach (var c in file.Element("Meta")?.Elements() ?? [])
                switch (c.Name.LocalName)
                {
                    case "DatabaseName": db.Name = c.Value; break;
                    case "DatabaseDescription": db.Description = c.Value; break;
                    case "RecycleBinEnabled": db.RecycleBinEnabled = IsTrue(c.Value); break;
                    case "RecycleBinUUID": db.RecycleBinUuid = Uuid(c); break;
                    case "HistoryMaxItems": db.HistoryMaxItems = int.Parse(c.Value, CultureInfo.InvariantCulture); break;
                    case "HistoryMaxSize": db.HistoryMaxSize = long.Parse(c.Value, CultureInfo.InvariantCulture); break;
                    case "HeaderHash" when headerHash is not null:
                        if (!Convert.FromBase64String(c.Value).AsSpan().SequenceEqual(headerHash))
                            throw new KdbxFormatException("The header's checksum does not match; the file is damaged.");
                        break;
                    case "CustomData": db.CustomData = Custom(c); break;
                    case "Binaries": // plain XML and KDBX 3; KDBX 4 keeps attachments in the inner header
                        foreach (var b in c.Elements("Binary"))
                        {
                            var data = Convert.FromBase64String(b.Value);
                            if (IsTrue(b.Attribute("Compressed")?.Value)) data = Gunzip(data);
                            binaries.Add(new ProtectedBinary(false, data));
                        }
                        break;
                }
            var root = file.Element("Root")?.Element("Group") ?? throw new KdbxFormatException("The XML has no root group.");
            db.RootGroup = ReadGroup(root, binaries);
        }

        private static PwGroup ReadGroup(XElement x, List<ProtectedBinary> binaries)
        {
            var g = new PwGroup(false, false);
            foreach (var c in x.Elements())
                switch (c.Name.LocalName)
                {
                    case "UUID": g.Uuid = Uuid(c); break;
                    case "Name": g.Name = c.Value; break;
                    case "Notes": g.Notes = c.Value; break;
                    case "IconID": g.IconId = (PwIcon)int.Parse(c.Value, CultureInfo.InvariantCulture); break;
                    case "Times": ReadTimes(c, g); break;
                    case "IsExpanded": g.IsExpanded = IsTrue(c.Value); break;
                    case "CustomData": g.CustomData = Custom(c); break;
                    case "Group": g.AddGroup(ReadGroup(c, binaries), true); break;
                    case "Entry": g.AddEntry(ReadEntry(c, binaries), true); break;
                }
            return g;
        }

        private static PwEntry ReadEntry(XElement x, List<ProtectedBinary> binaries)
        {
            var e = new PwEntry(false, false);
            // Entry children other than these, such as AutoType and the colours, are skipped in
            // this stub, unlike KeePassLib, which keeps them on the entry.
            foreach (var c in x.Elements())
                switch (c.Name.LocalName)
                {
                    case "UUID": e.Uuid = Uuid(c); break;
                    case "IconID": e.IconId = (PwIcon)int.Parse(c.Value, CultureInfo.InvariantCulture); break;
                    case "Tags": e.Tags = [.. c.Value.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)]; break;
                    case "Times": ReadTimes(c, e); break;
                    case "CustomData": e.CustomData = Custom(c); break;
                    case "String":
                        var value = c.Element("Value");
                        e.Strings.Set(Key(c), new ProtectedString(IsTrue(value?.Attribute(InMemory)?.Value), value?.Value ?? ""));
                        break;
                    case "Binary":
                        var reference = c.Element("Value")?.Attribute("Ref")?.Value ?? throw new KdbxFormatException("An attachment has no reference.");
                        var index = int.Parse(reference, CultureInfo.InvariantCulture);
                        if (index < 0 || index >= binaries.Count) throw new KdbxFormatException($"Attachment reference {index} points to no attachment.");
                        e.Binaries.Set(Key(c), binaries[index]);
                        break;
                    case "History":
                        foreach (var h in c.Elements("Entry")) e.History.Add(ReadEntry(h, binaries));
                        break;
                }
            return e;
        }

        private static void ReadTimes(XElement x, ITimeLogger t)
        {
            foreach (var c in x.Elements())
                switch (c.Name.LocalName)
                {
                    case "CreationTime": t.CreationTime = Time(c.Value); break;
                    case "LastModificationTime": t.LastModificationTime = Time(c.Value); break;
                    case "LastAccessTime": t.LastAccessTime = Time(c.Value); break;
                    case "ExpiryTime": t.ExpiryTime = Time(c.Value); break;
                    case "Expires": t.Expires = IsTrue(c.Value); break;
                    case "UsageCount": t.UsageCount = ulong.Parse(c.Value, CultureInfo.InvariantCulture); break;
                    case "LocationChanged": t.LocationChanged = Time(c.Value); break;
                }
        }

        private static StringDictionaryEx Custom(XElement x)
        {
            var d = new StringDictionaryEx();
            foreach (var item in x.Elements("Item")) d.Set(Key(item), item.Element("Value")?.Value ?? "");
            return d;
        }

        private static string Key(XElement x) => x.Element("Key")?.Value ?? throw new KdbxFormatException($"A {x.Name.LocalName} element has no key.");

        private static PwUuid Uuid(XElement x) => x.Value.Trim() is { Length: > 0 } s ? new PwUuid(Convert.FromBase64String(s)) : PwUuid.Zero;

        private static bool IsTrue(string? s) => string.Equals(s?.Trim(), "True", StringComparison.OrdinalIgnoreCase);

        /// <summary>KDBX 4 stores base64 of little-endian seconds since 0001-01-01 UTC; older files an ISO 8601 string.</summary>
        private static DateTime Time(string s)
        {
            s = s.Trim();
            if (s.Length == 12 && s.EndsWith('='))
                return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc).AddSeconds(BinaryPrimitives.ReadInt64LittleEndian(Convert.FromBase64String(s)));
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        private static string Time(DateTime t)
        {
            var bytes = new byte[8];
            BinaryPrimitives.WriteInt64LittleEndian(bytes, (t.Kind == DateTimeKind.Local ? t.ToUniversalTime() : t).Ticks / TimeSpan.TicksPerSecond);
            return Convert.ToBase64String(bytes);
        }

        private static bool IsXmlText(string s)
        {
            try { XmlConvert.VerifyXmlChars(s); return true; }
            catch (XmlException) { return false; }
        }

        private static byte[] Gunzip(byte[] data)
        {
            using var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            using var ms = new MemoryStream();
            gz.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>The UTF-8 XML of the database with <paramref name="root"/> as its root; attachments go to <paramref name="binaries"/>
        /// (or, without an inner stream, into Meta/Binaries, with protected values left in plain text).</summary>
        private byte[] WriteXml(PwGroup root, XorStream? xor, List<ProtectedBinary> binaries)
        {
            var pool = new Dictionary<string, int>();
            int Ref(ProtectedBinary b)
            {
                var id = Convert.ToBase64String(SHA256.HashData(b.Span)) + b.IsProtected;
                if (!pool.TryGetValue(id, out var index))
                {
                    pool[id] = index = binaries.Count;
                    binaries.Add(b);
                }
                return index;
            }
            static XElement E(string name, object content) => new(name, content);
            static string B(bool b) => b ? "True" : "False";
            static string U(PwUuid u) => Convert.ToBase64String(u.UuidBytes);
            static XElement Times(ITimeLogger t) => new("Times",
                E("CreationTime", Time(t.CreationTime)), E("LastModificationTime", Time(t.LastModificationTime)),
                E("LastAccessTime", Time(t.LastAccessTime)), E("ExpiryTime", Time(t.ExpiryTime)), E("Expires", B(t.Expires)),
                E("UsageCount", t.UsageCount), E("LocationChanged", Time(t.LocationChanged)));
            static XElement? CustomXml(StringDictionaryEx d) => d.Count == 0 ? null :
                new("CustomData", d.Select(kv => new XElement("Item", E("Key", kv.Key), E("Value", kv.Value))));
            // Auto-type is always written as enabled with no associations, and the colours and URL
            // override as empty, whereas KeePassLib writes the entry's own settings.
            XElement Entry(PwEntry e, bool inHistory) => new("Entry",
                E("UUID", U(e.Uuid)), E("IconID", (int)e.IconId), E("ForegroundColor", ""), E("BackgroundColor", ""), E("OverrideURL", ""),
                E("Tags", string.Join(';', e.Tags)), Times(e),
                e.Strings.Select(kv => new XElement("String", E("Key", kv.Key),
                    new XElement("Value", kv.Value.IsProtected ? new XAttribute(InMemory, "True") : null, kv.Value.ReadString()))),
                e.Binaries.Select(kv => new XElement("Binary", E("Key", kv.Key), new XElement("Value", new XAttribute("Ref", Ref(kv.Value))))),
                new XElement("AutoType", E("Enabled", "True"), E("DataTransferObfuscation", 0)),
                CustomXml(e.CustomData),
                inHistory ? null : new XElement("History", e.History.Select(h => Entry(h, true))));
            XElement Group(PwGroup g) => new("Group",
                E("UUID", U(g.Uuid)), E("Name", g.Name), E("Notes", g.Notes), E("IconID", (int)g.IconId), Times(g),
                E("IsExpanded", B(g.IsExpanded)), CustomXml(g.CustomData),
                g.Entries.Select(e => Entry(e, false)), g.Groups.Select(Group));

            // The generator name and MemoryProtection are fixed in this stub, whereas KeePassLib
            // writes its own generator name and the database's memory protection settings.
            var meta = new XElement("Meta",
                E("Generator", "Qualelia"), E("DatabaseName", db.Name), E("DatabaseDescription", db.Description),
                new XElement("MemoryProtection", E("ProtectTitle", "False"), E("ProtectUserName", "False"), E("ProtectPassword", "True"),
                    E("ProtectURL", "False"), E("ProtectNotes", "False")),
                E("RecycleBinEnabled", B(db.RecycleBinEnabled)), E("RecycleBinUUID", U(db.RecycleBinUuid)),
                E("HistoryMaxItems", db.HistoryMaxItems), E("HistoryMaxSize", db.HistoryMaxSize));
            // DeletedObjects is always written empty here, whereas KeePassLib writes the
            // database's list of deleted objects.
            var rootXml = new XElement("Root", Group(root), new XElement("DeletedObjects"));
            if (xor is null && binaries.Count > 0)
                meta.Add(new XElement("Binaries", binaries.Select((b, i) => new XElement("Binary", new XAttribute("ID", i), Convert.ToBase64String(b.Span)))));
            meta.Add(CustomXml(db.CustomData));
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("KeePassFile", meta, rootXml));

            if (xor is not null)
                foreach (var v in doc.Descendants().Where(e => e.Attribute(InMemory) is not null).ToList())
                {
                    v.Value = Convert.ToBase64String(xor.Process(Encoding.UTF8.GetBytes(v.Value)));
                    v.SetAttributeValue(InMemory, null);
                    v.SetAttributeValue(Protected, "True");
                }

            // Characters that XML cannot carry (control characters, lone surrogates) are dropped from plain text.
            foreach (var t in doc.DescendantNodes().OfType<XText>().ToList())
                if (!IsXmlText(t.Value))
                    t.Value = string.Concat(t.Value.Where((c, i) => XmlConvert.IsXmlChar(c)
                        || char.IsHighSurrogate(c) && i + 1 < t.Value.Length && char.IsLowSurrogate(t.Value[i + 1])
                        || char.IsLowSurrogate(c) && i > 0 && char.IsHighSurrogate(t.Value[i - 1])));

            using var ms = new MemoryStream();
            using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, IndentChars = "\t" }))
                doc.Save(w);
            return ms.ToArray();
        }
    }
}
