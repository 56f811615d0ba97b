/*
 * Checks what EtdXmlParser.GetTaxDeclarationData reads from a declaration: form code, variant,
 * submitting purpose, tax office code, the period (year, month or quarter, with its start and end
 * dates and description), and the payer and remitter subjects. The tests cover a monthly header, a
 * quarterly header, and unparseable values, which are expected to leave only their own outputs at
 * default.
 */
using Sage.PL.ElectronicTaxDeclarations;
using Sage.PL.ElectronicTaxDeclarations.Service;
using System;
using System.Xml;
using Xunit;

namespace Tests
{
    public class EtdXmlParserTests
    {
        /// <summary>
        /// A natural person subject whose date of birth is filled in through {0}, so a test can
        /// pass a valid or an invalid date.
        /// </summary>
        private const String Person = "<OsobaFizyczna><NIP>5260001246</NIP><ImiePierwsze>Jan</ImiePierwsze><Nazwisko>Kowalski</Nazwisko>"
            + "<DataUrodzenia>{0}</DataUrodzenia><PESEL>80051712345</PESEL></OsobaFizyczna>";

        private static XmlDocument Load(String header, String body = "")
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(Declarations.Xml(header, body));
            return xml;
        }

        [Fact]
        public void MonthlyHeaderWithPayerAndRemitter()
        {
            // CelZlozenia 2 is expected to give Correction. Month 2 gives quarter 0, the
            // description "2025/02" with the month zero-padded, and a period from the 1st to the
            // 28th, since that February has no leap day.
            XmlDocument xml = Load("<KodFormularza>PIT-4R</KodFormularza><WariantFormularza>9</WariantFormularza><CelZlozenia>2</CelZlozenia>"
                + "<KodUrzedu>1471</KodUrzedu><Rok>2025</Rok><Miesiac>2</Miesiac>",
                "<Podmiot1 rola=\"Podatnik\">" + String.Format(Person, "1980-05-17") + "</Podmiot1>"
                + "<Podmiot2 rola=\"Płatnik\"><OsobaNiefizyczna><NIP>9512345678</NIP><PelnaNazwa>Firma Sp. z o.o.</PelnaNazwa><REGON>012345678</REGON></OsobaNiefizyczna></Podmiot2>");

            EtdXmlParser.GetTaxDeclarationData(xml, out var formCode, out var formVariant, out var purpose, out var taxOfficeCode, out var fromDate, out var toDate,
                out var year, out var month, out var quarter, out var description, out var taxPayer, out var taxRemitter);

            Assert.Equal("PIT-4R", formCode);
            Assert.Equal(9, formVariant);
            Assert.Equal(FormSubmittingPurpose.Correction, purpose);
            Assert.Equal("1471", taxOfficeCode);
            Assert.Equal(2025, year);
            Assert.Equal(2, month);
            Assert.Equal(0, quarter);
            Assert.Equal("2025/02", description);
            Assert.Equal(new DateTime(2025, 2, 1), fromDate);
            Assert.Equal(new DateTime(2025, 2, 28), toDate);

            NaturalPerson person = Assert.IsType<NaturalPerson>(taxPayer);
            // Podmiot1 with role Podatnik is expected as the Payer, and Podmiot2 with role Płatnik
            // as the Remitter, each typed by the natural or legal person element it holds.
            Assert.Equal(TaxPayerRole.Payer, person.Role);
            Assert.Equal("5260001246", person.NIP);
            Assert.Equal("Jan", person.FirstName);
            Assert.Equal("Kowalski", person.FamilyName);
            Assert.Equal(new DateTime(1980, 5, 17), person.DateOfBirth);
            Assert.Equal("80051712345", person.PESEL);

            LegalEntity legal = Assert.IsType<LegalEntity>(taxRemitter);
            Assert.Equal(TaxPayerRole.Remitter, legal.Role);
            Assert.Equal("9512345678", legal.NIP);
            Assert.Equal("Firma Sp. z o.o.", legal.FullName);
            Assert.Equal("012345678", legal.REGON);
        }

        [Fact]
        public void QuarterlyHeader()
        {
            // Quarter 3 is expected to give the description with Roman numeral III and a period
            // from 1 July to 30 September.
            EtdXmlParser.GetTaxDeclarationData(Load("<KodFormularza>VAT-7K</KodFormularza><Rok>2025</Rok><Kwartal>3</Kwartal>"), out _, out _, out _, out _,
                out var fromDate, out var toDate, out _, out _, out var quarter, out var description, out _, out _);

            Assert.Equal(3, quarter);
            Assert.Equal("2025/III", description);
            Assert.Equal(new DateTime(2025, 7, 1), fromDate);
            Assert.Equal(new DateTime(2025, 9, 30), toDate);
        }

        [Fact]
        public void BadValuesLeaveOnlyThemAtDefault()
        {
            // Rok "abc" cannot be read, so year is expected as 0 and the description and start
            // date as null, while the month 2 and the other header fields are still read. The date
            // "nie-data" leaves only DateOfBirth null; the rest of the person is kept.
            XmlDocument xml = Load("<KodFormularza>PIT-11</KodFormularza><KodUrzedu>1471</KodUrzedu><Rok>abc</Rok><Miesiac>2</Miesiac>",
                "<Podmiot1 rola=\"Podatnik\">" + String.Format(Person, "nie-data") + "</Podmiot1>"
                + "<Podmiot2 rola=\"Inny\"><OsobaNiefizyczna><NIP>9512345678</NIP></OsobaNiefizyczna></Podmiot2>");

            EtdXmlParser.GetTaxDeclarationData(xml, out var formCode, out _, out _, out var taxOfficeCode, out var fromDate, out _,
                out var year, out var month, out _, out var description, out var taxPayer, out var taxRemitter);

            Assert.Equal("PIT-11", formCode);
            Assert.Equal("1471", taxOfficeCode);
            Assert.Equal(0, year);
            Assert.Equal(2, month);
            Assert.Null(description);
            Assert.Null(fromDate);

            NaturalPerson person = Assert.IsType<NaturalPerson>(taxPayer);
            Assert.Null(person.DateOfBirth);
            Assert.Equal("Kowalski", person.FamilyName);
            Assert.Equal("80051712345", person.PESEL);
            // An entity without a recognised role is dropped.
            Assert.Null(taxRemitter);
        }
    }
}
