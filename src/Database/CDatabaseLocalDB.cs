/*
 * This is the LocalDB back end. It opens through OLE DB with the SQL Server Native Client provider
 * and Windows integrated security, and it reads column metadata from INFORMATION_SCHEMA as the SQL
 * Server back end does.
 */
using System.Linq;
using System.Data.Common;

namespace QCImportLib.Database
{
    public class CDatabaseLocalDB : CDatabaseSQLSyntax
    {
        #region Construtor
        public CDatabaseLocalDB()
        {             
            _tipo = CDatabase.TipoDb.LocalDB;
            _factory = System.Data.OleDb.OleDbFactory.Instance;
        }
        #endregion

        protected override void inicializaLeitoraModificadora()
        {
            _leitora = new CLeitoraDbLocalDB(this);
            _modificadora = new CModificadoraDbLocalDB(this);
        }

        public override System.Data.DataTable getSchemaColunas()
        {
            System.Data.DataSet ds = executeSelect("select * from INFORMATION_SCHEMA.COLUMNS");
            // When the query yields no table, this returns null rather than an empty table.
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }

        public override void open()
        {
            // Usuario and Senha are not used here; the Windows account running the process is what
            // authenticates.
            string connString = "Provider=SQLNCLI11;Server="+Servidor+";Database="+Nome+";Integrated Security=SSPI;";
            open(connString);
        }

    }
}
