using System;

namespace Sage.PL.ElectronicTaxDeclarations
{
    /// <summary>
    /// Podmiot deklaracji niebędący osobą fizyczną (OsobaNiefizyczna).
    /// </summary>
    public class LegalEntity : ITaxPayer
    {
        public TaxPayerRole Role { get; set; }
        public String NIP { get; set; }
        public String FullName { get; set; }
        public String REGON { get; set; }
    }
}
