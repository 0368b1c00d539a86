/*
 * Reader whose next-key query converts the key column to a number with VAL, then takes the maximum
 * plus one.
 */
using System;
using System.Data;
using QCImportLib.Entidades;

namespace QCImportLib.Database
{
    public class CLeitoraDbAccess: CLeitoraDb
    {
        public CLeitoraDbAccess(CDatabaseAcess pDatabase)
            : base(pDatabase)
        {
        }

        public override int getUltimoKey(String pCampo, String pTabela)
        {
            DataSet resultado = _database.executeSelect("SELECT MAX(VAL(" + pCampo + "))+1 FROM " + pTabela);
            // An empty table yields NULL, so the first key is 0.
            if (resultado.Tables[0].Rows.Count > 0 && !resultado.Tables[0].Rows[0].IsNull(0))
            {
                return Convert.ToInt32(resultado.Tables[0].Rows[0][0]);
            }
            return 0;
        }

    }
}
