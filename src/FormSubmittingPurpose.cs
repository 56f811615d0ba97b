namespace Sage.PL.ElectronicTaxDeclarations
{
    /// <summary>
    /// Cel złożenia deklaracji (CelZlozenia).
    /// </summary>
    public enum FormSubmittingPurpose
    {
        Submission = 1,
        Correction = 2
    }
}
