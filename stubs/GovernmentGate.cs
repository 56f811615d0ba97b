// Stand-in for the tax ministry's gate for e-declarations, one per gate type, kept in memory: it
// takes a document and gives its reference number, then answers UPO (receipt) requests for it.
using Sage.PL.ElectronicTaxDeclarations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace GovernmentGate
{
    public class GateService
    {
        private static readonly Dictionary<GateType, GateService> _gates = new Dictionary<GateType, GateService>();
        private readonly Dictionary<String, Tuple<byte[], DateTime>> _received = new Dictionary<String, Tuple<byte[], DateTime>>();

        public static GateService For(GateType gateType)
        {
            if (!_gates.ContainsKey(gateType))
                _gates.Add(gateType, new GateService());
            return _gates[gateType];
        }

        /// <summary>A well-formed XML document is taken with status 300; anything else is refused.</summary>
        public void SendDocument(byte[] document, out String referenceNumber, out Int32 status, out String statusText)
        {
            referenceNumber = null;
            try
            {
                new XmlDocument().Load(new MemoryStream(document));
            }
            catch (XmlException exc)
            {
                status = 400;
                statusText = "Dokument odrzucony: niepoprawny dokument XML. " + exc.Message;
                return;
            }
            referenceNumber = Guid.NewGuid().ToString("N");
            _received.Add(referenceNumber, Tuple.Create(document, DateTime.Now));
            status = 300;
            statusText = "Dokument przyjęty do przetwarzania.";
        }

        public void RequestUPO(String referenceNumber, out String upo, out Int32 status, out String statusText)
        {
            upo = null;
            Tuple<byte[], DateTime> received;
            if (!_received.TryGetValue(referenceNumber, out received))
            {
                status = 404;
                statusText = "Nieznany numer referencyjny dokumentu.";
                return;
            }
            using (SHA256 sha = SHA256.Create())
                upo = String.Format("<Potwierdzenie><NumerReferencyjny>{0}</NumerReferencyjny><DataWplyniecia>{1}</DataWplyniecia><SkrotDokumentu algorytm=\"SHA-256\">{2}</SkrotDokumentu></Potwierdzenie>",
                    referenceNumber, XmlConvert.ToString(received.Item2, XmlDateTimeSerializationMode.Local), Convert.ToBase64String(sha.ComputeHash(received.Item1)));
            status = 200;
            statusText = "Przetwarzanie dokumentu zakończone poprawnie, pobierz UPO.";
        }
    }
}
