using System;

namespace Sage.PL.ElectronicTaxDeclarations
{
    public static class PermissionData
    {
        /// <summary>
        /// Uprawnienie do migracji e-deklaracji do Repozytorium Dokumentów.
        /// </summary>
        public const String EDX_Permission_Deployment = "EDX_Permission_Deployment";
    }
}
