/*
 * Reads header values and the two party sections from an electronic declaration's XML.
 * GetTaxDeclarationData resets every output, then scans the children of the first Naglowek element
 * and silently skips values that fail to convert. It then builds a period description and, for a
 * month or a quarter, an exact date range. Podmiot1 and then Podmiot2 are each passed to
 * GetXmlDeclarationEntity, which builds a NaturalPerson or a LegalEntity that is routed to
 * taxPayer or taxRemitter by its role.
 */
using System;
using System.Xml;
using Decl = Sage.PL.ElectronicTaxDeclarations;

namespace Sage.PL.ElectronicTaxDeclarations.Service
{
    public static class EtdXmlParser
    {
        /// <summary>
        /// All outputs are reset first, so any element that is missing or fails to convert leaves
        /// its output at null or zero.
        /// </summary>
        public static void GetTaxDeclarationData(XmlDocument docXml, out String formCode, out Int16 formVariant, out Decl.FormSubmittingPurpose submittingPurpose, out String taxOfficeCode,
            out DateTime? fromDate, out DateTime? toDate, out Int32 year, out Int16 month, out Int16 quarter, out String forDateDescription, out ITaxPayer taxPayer, out ITaxPayer taxRemitter)
        {
            formCode = null;
            formVariant = 0;
            submittingPurpose = 0;
            taxOfficeCode = null;
            fromDate = null;
            toDate = null;
            year = 0;
            quarter = 0;
            month = 0;
            forDateDescription = null;
            taxPayer = null;
            taxRemitter = null;


            // Only the first Naglowek element in any namespace is read, and only its direct
            // children.
            XmlNodeList headers = docXml.GetElementsByTagName("Naglowek", "*");
            if (headers != null && headers.Count > 0 && headers[0].HasChildNodes)
            {
                foreach (XmlNode header in headers[0].ChildNodes)
                {
                    // Each header element is converted in its own try, so Rok containing "abc"
                    // leaves year at 0 and parsing continues with the next element.
                    try
                    {
                        switch ( header.LocalName )
                        {
                            case "KodFormularza" :
                                formCode = header.InnerText;
                                break;
                            case "WariantFormularza":
                                formVariant = Convert.ToInt16(header.InnerText);
                                break;
                            case "CelZlozenia":
                                submittingPurpose = (Decl.FormSubmittingPurpose)Convert.ToInt32(header.InnerText);
                                break;
                            case "KodUrzedu":
                                taxOfficeCode = header.InnerText;
                                break;
                            case "Rok":
                                year = Convert.ToInt32(header.InnerText);
                                break;
                            case "Kwartal":
                                quarter = Convert.ToInt16(header.InnerText);
                                break;
                            case "Miesiac":
                                month = Convert.ToInt16(header.InnerText);
                                break;
                            // Convert.ToDateTime parses using the current culture.
                            case "OkresOd":
                                fromDate = Convert.ToDateTime(header.InnerText);
                                break;
                            case "OkresDo":
                                toDate = Convert.ToDateTime(header.InnerText);
                                break;
                            // Data also writes toDate, so whichever of OkresDo and Data comes
                            // later in document order wins.
                            case "Data":
                                toDate = Convert.ToDateTime(header.InnerText);
                                break;
                        }

                    }
                    catch
                    {
                    }
                }

                // Failures while building dates, such as a year above 9999 in new DateTime, are
                // swallowed and keep whatever description was built up to that point.
                try
                {

                    // A positive year takes precedence: the description starts with the year, and
                    // month or quarter dates replace any OkresOd, OkresDo or Data values.
                    if (year > 0)
                    {
                        forDateDescription = year.ToString();

                        if (month >= 1 && month <= 12)
                        {
                            // Months below 10 get a leading zero: Miesiac 3 gives "/03" and a
                            // range from the 1st to the 31st of March, while Miesiac 11 gives
                            // "/11".
                            forDateDescription += String.Format("/{0}", month < 10 ? "0" + month : month.ToString());

                            fromDate = new DateTime(year, month, 1);
                            toDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                        }

                        // Quarter is checked after month, so if both are valid the description
                        // gets both parts and the quarter range wins.
                        if (quarter >= 1 && quarter <= 4)
                        {
                            String quarterTxt = null;
                            switch (quarter)
                            {
                                case 1: quarterTxt = "I"; break;
                                case 2: quarterTxt = "II"; break;
                                case 3: quarterTxt = "III"; break;
                                case 4: quarterTxt = "IV"; break;
                            }

                            forDateDescription += String.Format("/{0}", quarterTxt);

                            // Quarter q covers months 3q-2 to 3q: Kwartal 3 gives "/III" and a
                            // range from the 1st of July to the 30th of September, with the last
                            // day taken from DaysInMonth.
                            fromDate = new DateTime(year, ((quarter - 1) * 3) + 1, 1);
                            toDate = new DateTime(year, quarter * 3, DateTime.DaysInMonth(year, quarter * 3));
                        }
                    }
                    else if (fromDate != null && toDate != null)
                    {
                        forDateDescription = String.Format("{0} - {1}", ((DateTime)fromDate).ToShortDateString(), ((DateTime)toDate).ToShortDateString());
                    }
                    else if (toDate != null)
                    {
                        forDateDescription = ((DateTime)toDate).ToShortDateString();
                    }
                }
                catch
                {
                }

            }

            // Podmiot1 is routed before Podmiot2, so when both carry the same role Podmiot2
            // overwrites it. An entity whose role matches neither case is dropped.
            XmlNodeList declarationTaxPayer = docXml.GetElementsByTagName("Podmiot1", "*");
            if (declarationTaxPayer != null)
            {
                ITaxPayer entity = GetXmlDeclarationEntity(declarationTaxPayer);
                if (entity != null)
                {
                    switch (entity.Role)
                    {
                        case TaxPayerRole.Payer:
                            taxPayer = entity;
                            break;
                        case TaxPayerRole.Remitter:
                            taxRemitter = entity;
                            break;
                    }
                }
            }

            XmlNodeList declarationTaxRemitter = docXml.GetElementsByTagName("Podmiot2", "*");
            if (declarationTaxRemitter != null)
            {
                ITaxPayer entity = GetXmlDeclarationEntity(declarationTaxRemitter);
                if (entity != null)
                {
                    switch (entity.Role)
                    {
                        case TaxPayerRole.Payer:
                            taxPayer = entity;
                            break;
                        case TaxPayerRole.Remitter:
                            taxRemitter = entity;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Reads only the first node of the list and returns null when the list is empty, the node
        /// has no children, or none of its children is OsobaFizyczna or OsobaNiefizyczna.
        /// </summary>
        private static ITaxPayer GetXmlDeclarationEntity(XmlNodeList entity)
        {
            TaxPayerRole role = 0;

            if (entity != null && entity.Count > 0 && entity[0].HasChildNodes)
            {
                // The role comes from the first attribute whose qualified name is exactly rola:
                // "Podatnik" gives Payer, "Płatnik" gives Remitter, and any other value leaves
                // role at 0.
                if ((entity[0].Attributes != null) & (entity[0].Attributes.Count > 0))
                {
                    foreach (XmlAttribute attr in entity[0].Attributes)
                    {
                        if (attr.Name.Equals("rola"))
                        {
                            switch (attr.Value)
                            {
                                case "Podatnik" :
                                    role = TaxPayerRole.Payer;
                                    break;
                                case "Płatnik" :
                                    role = TaxPayerRole.Remitter;
                                    break;
                            }
                            break;
                        }
                    }
                }

                // The first child that is OsobaFizyczna or OsobaNiefizyczna decides the entity
                // type and ends the search by returning, so later siblings are not read.
                foreach (XmlNode node in entity[0].ChildNodes)
                {
                    switch (node.LocalName)
                    {
                        case ("OsobaFizyczna"):
                            NaturalPerson natural = new NaturalPerson();

                            natural.Role = role;

                            if (node.HasChildNodes)
                            {
                                foreach (XmlNode nnode in node.ChildNodes)
                                {
                                    // A field that fails to convert, such as an unparsable
                                    // DataUrodzenia, is skipped and keeps the value the new object
                                    // started with.
                                    try
                                    {
                                        switch (nnode.LocalName)
                                        {
                                            case ("NIP"):
                                                natural.NIP = nnode.InnerText;
                                                break;
                                            case ("ImiePierwsze"):
                                                natural.FirstName = nnode.InnerText;
                                                break;
                                            case ("Nazwisko"):
                                                natural.FamilyName = nnode.InnerText;
                                                break;
                                            case ("DataUrodzenia"):
                                                natural.DateOfBirth = Convert.ToDateTime(nnode.InnerText);
                                                break;
                                            case ("PESEL"):
                                                natural.PESEL = nnode.InnerText;
                                                break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            return natural;
                        case ("OsobaNiefizyczna"):
                            LegalEntity legal = new LegalEntity();

                            legal.Role = role;

                            if (node.HasChildNodes)
                            {
                                foreach (XmlNode nnode in node.ChildNodes)
                                {
                                    try
                                    {
                                        switch (nnode.LocalName)
                                        {
                                            case ("NIP"):
                                                legal.NIP = nnode.InnerText;
                                                break;
                                            case ("PelnaNazwa"):
                                                legal.FullName = nnode.InnerText;
                                                break;
                                            case ("REGON"):
                                                legal.REGON = nnode.InnerText;
                                                break;
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            return legal;
                    }
                }
            }
            return null;
        }
    }
}
