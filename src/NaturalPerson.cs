using System;

namespace Sage.PL.ElectronicTaxDeclarations
{
    /// <summary>
    /// Podmiot deklaracji będący osobą fizyczną (OsobaFizyczna).
    /// </summary>
    public class NaturalPerson : ITaxPayer
    {
        public TaxPayerRole Role { get; set; }
        public String NIP { get; set; }
        public String FirstName { get; set; }
        public String FamilyName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public String PESEL { get; set; }
    }
}
