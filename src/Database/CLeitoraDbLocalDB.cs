/*
 * Reader whose next key is the highest value of the column converted to INT, plus one.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace QCImportLib.Database
{
    public class CLeitoraDbLocalDB : CLeitoraDb
    {
        public CLeitoraDbLocalDB(CDatabaseLocalDB pDatabase)
            : base(pDatabase)
        {
        }

        public override int getUltimoKey(String pCampo, String pTabela)
        {
            DataSet resultado = _database.executeSelect("SELECT MAX(CONVERT(INT," + pCampo + "))+1 from " + pTabela);
            // A NULL result, as from an empty table, gives 0.
            if (resultado.Tables[0].Rows.Count > 0 && !resultado.Tables[0].Rows[0].IsNull(0))
                return Convert.ToInt32(resultado.Tables[0].Rows[0][0]);
            else
                return 0;
        }

    }
}
