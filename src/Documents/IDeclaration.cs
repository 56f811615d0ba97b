using Symfonia.Common.Defs;
using System;

namespace Sage.PL.ElectronicTaxDeclarations.Documents
{
    /// <summary>
    /// Deklaracja zapisana przez wcześniejsze narzędzie e-Deklaracji.
    /// </summary>
    public interface IDeclaration
    {
        String Name { get; }
        String Module { get; }
        Int32 StatusCode { get; }
        String StatusDescription { get; }
        Int32 SubmittingPurpose { get; }
        String TaxOfficeId { get; }
        Boolean? Valid { get; }
        Boolean Signed { get; }
        Boolean Sent { get; }
        Int32 StatusGate { get; }
        DateTime SentTime { get; }
        String ReferenceNumber { get; }
        Boolean Confirmed { get; }

        IResult GetDeclaration(ref String content);
        byte[] GetSign();
        String GetUPO();
    }
}
