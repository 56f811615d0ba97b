namespace Sage.PL.ElectronicTaxDeclarations
{
    public interface ITaxPayer
    {
        TaxPayerRole Role { get; }
    }
}
