namespace Sage.PL.ElectronicTaxDeclarations
{
    /// <summary>
    /// Bramka, do której wysyłana jest deklaracja.
    /// </summary>
    public enum GateType
    {
        Production,
        Test
    }
}
