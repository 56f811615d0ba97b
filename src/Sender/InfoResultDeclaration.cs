using Sage.PL.DocumentsSystem;
using Symfonia.Common.Defs;

namespace Sage.PL.ElectronicTaxDeclarations.Sender
{
    /// <summary>
    /// Wynik operacji na deklaracji, przechowujący tę deklarację.
    /// </summary>
    public class InfoResultDeclaration : InfoResult
    {
        public InfoResultDeclaration(IElectronicTaxDeclaration declaration) : base("InfoResultDeclaration")
        {
            Declaration = declaration;
        }

        public IElectronicTaxDeclaration Declaration { get; private set; }
    }
}
