namespace Sage.PL.ElectronicTaxDeclarations
{
    /// <summary>
    /// Rola podmiotu w deklaracji; 0 oznacza brak rozpoznanej roli.
    /// </summary>
    public enum TaxPayerRole
    {
        Payer = 1,
        Remitter = 2
    }
}
