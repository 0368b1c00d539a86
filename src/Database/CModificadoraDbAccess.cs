/*
 * Completes the base class with "text" as the column type used in every ALTER TABLE it builds.
 */
using QCImportLib.Entidades;
using QCImportLib.Exceptions;

namespace QCImportLib.Database
{
    public class CModificadoraDbAccess : CModificadoraDb
    {
        public CModificadoraDbAccess(CDatabase pDatabase)
            : base(pDatabase)
        {
        }

        protected override string TipoCampoTexto
        {
            get { return "text"; }
        }
    }
}
