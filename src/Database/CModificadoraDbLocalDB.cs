/*
 * Completes the base class with "nvarchar" as the column type used in every ALTER TABLE it builds.
 */
using QCImportLib.Entidades;
using QCImportLib.Exceptions;

namespace QCImportLib.Database
{
    public class CModificadoraDbLocalDB : CModificadoraDb
    {
        public CModificadoraDbLocalDB(CDatabase pDatabase)
            : base(pDatabase)
        {
        }

        protected override string TipoCampoTexto
        {
            get { return "nvarchar"; }
        }
    }
}
