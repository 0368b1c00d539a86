/*
 * This is the Access back end. It connects through the OLE DB ACE provider to a file built from
 * Caminho and Nome, and it reads column and table metadata from the OLE DB schema rowsets rather
 * than through SQL queries.
 */
using QCImportLib.Exceptions;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlClient;

namespace QCImportLib.Database
{
    public class CDatabaseAcess : CDatabaseSQLSyntax
    {

        #region Construtor
        public CDatabaseAcess()
        {
            _tipo = CDatabase.TipoDb.Access;
            _factory = OleDbFactory.Instance;            
        }
        #endregion

        protected override void inicializaLeitoraModificadora()
        {
            _leitora = new CLeitoraDbAccess(this);
            _modificadora = new CModificadoraDbAccess(this);
        }

        public override System.Data.DataTable getSchemaColunas()
        {
            // An array of four nulls puts no restriction on catalog, schema, table or column, so
            // every column of every table is returned.
            return ((OleDbConnection)_conexao).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, new object[4]);
        }

        #region Métodos Públicos

        public override void open()
        {
            // Caminho and Nome are joined by two backslash characters. The user and password are
            // inserted exactly as stored.
            string connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + Caminho+"\\\\"+Nome + ";User Id=" + Usuario + ";Password=" + Senha + ";";
            open(connString);  
        }

        public System.Data.DataTable getListaTabelas()
        {
            return ((OleDbConnection)_conexao).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[4]);
        }
        #endregion
    }
}
