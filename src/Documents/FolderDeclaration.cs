using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Sage.PL.ElectronicTaxDeclarations.Documents
{
    /// <summary>
    /// A declaration listed in the index file of a folder of the older tool. The files it names
    /// (Plik, Podpis, Upo) lie beside the index; a missing attribute leaves its default.
    /// </summary>
    public class FolderDeclaration : IDeclaration
    {
        public const String IndexFileName = "deklaracje.xml";

        private readonly String _file;
        private readonly String _signFile;
        private readonly String _upoFile;

        private FolderDeclaration(String folder, XmlElement entry)
        {
            Name = Attribute(entry, "Nazwa");
            Module = Attribute(entry, "Modul");
            _file = Path.Combine(folder, Attribute(entry, "Plik") ?? String.Empty);
            SubmittingPurpose = Number(Attribute(entry, "CelZlozenia"));
            TaxOfficeId = Attribute(entry, "KodUrzedu");
            if (entry.HasAttribute("Poprawna"))
                Valid = XmlConvert.ToBoolean(entry.GetAttribute("Poprawna"));
            Signed = entry.HasAttribute("Podpis");
            _signFile = Path.Combine(folder, Attribute(entry, "Podpis") ?? String.Empty);
            StatusGate = Number(Attribute(entry, "Bramka"));
            if (entry.HasAttribute("DataWyslania"))
                SentTime = XmlConvert.ToDateTime(entry.GetAttribute("DataWyslania"), XmlDateTimeSerializationMode.Unspecified);
            ReferenceNumber = Attribute(entry, "NumerReferencyjny");
            Sent = ReferenceNumber != null;
            StatusCode = Number(Attribute(entry, "KodStatusu"));
            StatusDescription = Attribute(entry, "OpisStatusu");
            Confirmed = entry.HasAttribute("Upo");
            _upoFile = Path.Combine(folder, Attribute(entry, "Upo") ?? String.Empty);
        }

        public String Name { get; private set; }
        public String Module { get; private set; }
        public Int32 StatusCode { get; private set; }
        public String StatusDescription { get; private set; }
        public Int32 SubmittingPurpose { get; private set; }
        public String TaxOfficeId { get; private set; }
        public Boolean? Valid { get; private set; }
        public Boolean Signed { get; private set; }
        public Boolean Sent { get; private set; }
        public Int32 StatusGate { get; private set; }
        public DateTime SentTime { get; private set; }
        public String ReferenceNumber { get; private set; }
        public Boolean Confirmed { get; private set; }

        /// <summary>
        /// Reads the declarations listed in the folder's index file.
        /// </summary>
        public static List<IDeclaration> ReadFolder(String folder)
        {
            XmlDocument index = new XmlDocument();
            index.Load(Path.Combine(folder, IndexFileName));

            List<IDeclaration> declarations = new List<IDeclaration>();
            foreach (XmlElement entry in index.DocumentElement.GetElementsByTagName("Deklaracja"))
                declarations.Add(new FolderDeclaration(folder, entry));
            return declarations;
        }

        public IResult GetDeclaration(ref String content)
        {
            CResult result = new CResult("FolderDeclaration.GetDeclaration");

            try
            {
                content = File.ReadAllText(_file);
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        public byte[] GetSign()
        {
            return File.ReadAllBytes(_signFile);
        }

        public String GetUPO()
        {
            return File.ReadAllText(_upoFile);
        }

        private static String Attribute(XmlElement entry, String name)
        {
            return entry.HasAttribute(name) ? entry.GetAttribute(name) : null;
        }

        private static Int32 Number(String value)
        {
            return value == null ? 0 : Int32.Parse(value);
        }
    }
}
