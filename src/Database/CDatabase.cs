/*
 * Defines the common base for the database back ends. Each subclass sets _tipo and _factory and
 * supplies the reader and modifier objects. The base class turns the factory into a DbConnection,
 * runs SQL text, and tracks one optional transaction that every command is enlisted in. Callers
 * get an instance from databaseFactory, fill in the connection properties, call open(), and then
 * use Leitora and Modificadora or executeSelect and execute. A transaction begun with
 * startTransaction stays current until commitTransaction or rollbackTransaction clears it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using QCImportLib.Exceptions;

namespace QCImportLib.Database
{
    public abstract class CDatabase
    {
        #region Enums
        public enum TipoDb
        {
            Access,
            SqlServer,
            LocalDB,
            XML
        }
        #endregion

        #region Variáveis
        private string _usuario;
        private string _nome;
        private string _senha;
        private string _caminho;
        private string _servidor;

        protected TipoDb _tipo;
        protected DbConnection _conexao;
        /// <summary>
        /// Each subclass constructor sets this. open(string) uses it to create the connection and
        /// executeSelect uses it to create the data adapter, so it must be non-null before either
        /// call.
        /// </summary>
        protected DbProviderFactory _factory;
        /// <summary>
        /// This is the single pending transaction. While it is non-null, execute and executeSelect
        /// attach it to each command, because a provider such as SqlClient rejects commands on a
        /// connection with an open transaction unless they are enlisted in it.
        /// </summary>
        private DbTransaction _transactionAtual;

        protected CLeitoraDb _leitora;
        protected CModificadoraDb _modificadora;
        #endregion

        #region Métodos Abstratos
        public abstract void open();
        protected abstract void inicializaLeitoraModificadora();

        public abstract System.Data.DataTable getSchemaColunas();
        public abstract System.Data.DataSet getAllRowsTables(params string[] pLstNomesTabelas);
        public abstract System.Data.DataTable getAllRowsTable(string pNomeTabela);

        public abstract System.Data.DataTable getSimbolos();
        public abstract List<string> getKeysSimbolos();
        #endregion

        #region Propriedades
        public TipoDb Tipo
        {
            get { return _tipo; }
        }

        public string Usuario
        {
            get { return _usuario; }
            set { _usuario = value; }
        }

        public virtual string Senha
        {
            get { return _senha; }
            set { _senha = value; }
        }

        /// <summary>
        /// This write-only setter stores the value directly in _senha. CDatabaseSQL does not
        /// override it, so it bypasses the decoding that class applies in Senha.
        /// </summary>
        public virtual string SenhaDecr
        {
            set { _senha = value; }            
        }

        public string Nome
        {
            get { return _nome; }
            set { _nome = value; }
        }

        public string Caminho
        {
            get { return _caminho; }
            set { _caminho = value; }
        } 
        
        public CLeitoraDb Leitora
        {
            get { return _leitora; }
        }

        public CModificadoraDb Modificadora
        {
            get { return _modificadora; }
        }

        public string Servidor
        {
            get { return _servidor; }
            set { _servidor = value; }
        }
        #endregion

        #region Contrutor
        public CDatabase(string pPath)
        {
            _caminho = pPath;
            _usuario = "";
            _senha = "";
            _conexao = null;
            _transactionAtual = null;
            
            // This virtual call runs before the derived constructor body, so _tipo and _factory
            // are still unset when the subclasses shown create their reader and modifier.
            inicializaLeitoraModificadora();
        }

        public CDatabase()
        {
            _caminho = "";
            _usuario = "";
            _senha = "";
            _conexao = null;
            _transactionAtual = null;

            inicializaLeitoraModificadora();
        }
        #endregion

        #region Métodos        
        /// <summary>
        /// Each call replaces _conexao with a new connection from _factory and does not close the
        /// previous one, which is why marcaUndoInicio closes first.
        /// </summary>
        public void open(string pStrConn)
        {
            _conexao = _factory.CreateConnection();            
            _conexao.ConnectionString = pStrConn;
            _conexao.Open();            
        }

        public void close()
        {
            if (isOpen())
            {
                _conexao.Close();
            }
        }

        /// <summary>
        /// This needs an open connection; with _conexao null it throws NullReferenceException.
        /// Calling it again before commit or rollback overwrites the stored transaction reference.
        /// </summary>
        public void startTransaction()
        {
            _transactionAtual = _conexao.BeginTransaction();
        }

        public void commitTransaction()
        {
            // With no transaction, commit does nothing. Either way the field is cleared, so later
            // commands run outside any transaction.
            if (_transactionAtual != null)
            {
                _transactionAtual.Commit();
                _transactionAtual.Dispose();
            }
            _transactionAtual = null;
        }

        public void rollbackTransaction()
        {
            if (_transactionAtual != null)
            {
                _transactionAtual.Rollback();
                _transactionAtual.Dispose();
            }
            _transactionAtual = null;
        }

        /// <summary>
        /// Fill loads the rows, then FillSchema with SchemaType.Mapped adds schema information such
        /// as primary keys to the same tables. When the connection is not open it throws
        /// DataException.
        /// </summary>
        public System.Data.DataSet executeSelect(string pSql)
        {
            if (isOpen())
            {
                try
                {
                    DataSet ds = null;
                    using (DbCommand cmd = _conexao.CreateCommand())
                    {
                        if (_transactionAtual != null)
                        {
                            cmd.Transaction = _transactionAtual;
                        }
                        cmd.CommandText = pSql;

                        DbDataAdapter da = _factory.CreateDataAdapter();
                        da.SelectCommand = cmd;
                        ds = new DataSet();
                        da.Fill(ds);
                        da.FillSchema(ds, SchemaType.Mapped);
                    }
                    return ds;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            else
            {
                throw new DataException("Banco não conectado!");
            }
        }

        /// <summary>
        /// This runs a statement without reading results, enlisted in the current transaction if
        /// there is one. When the connection is not open it throws DataException.
        /// </summary>
        public void execute(string pSql)
        {
            if (isOpen())
            {
                using (DbCommand cmd = _conexao.CreateCommand())
                {
                    if (_transactionAtual != null)
                    {
                        cmd.Transaction = _transactionAtual;
                    }

                    cmd.CommandText = pSql;
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                throw new DataException("Banco não conectado!");
            }
        }

        public bool isOpen()
        {
            return (_conexao != null && _conexao.State == ConnectionState.Open);
        }

        public void dispose()
        {
            if (_conexao != null)
            {
                _conexao.Dispose();
            }
        }

        /// <summary>
        /// XML maps to CDatabaseXML. A value outside the four enum members throws
        /// InvalidDatabaseException.
        /// </summary>
        public static CDatabase databaseFactory(TipoDb tipo)
        {
            switch(tipo)
            {
                case TipoDb.Access:
                    return new CDatabaseAcess();
                case TipoDb.SqlServer:
                    return new CDatabaseSQL();
                case TipoDb.LocalDB:
                    return new CDatabaseLocalDB();
                case TipoDb.XML:
                    return new CDatabaseXML();
                default:
                    throw new InvalidDatabaseException();
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive codes MDB, SQLSERVER and LOCALDB are recognised. Anything
        /// else, including mdb, throws InvalidDatabaseException, and no code leads to XML. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public static TipoDb getType(string pStr)
        {
            if (pStr.Equals("MDB"))            
                return TipoDb.Access;            
            if (pStr.Equals("SQLSERVER"))
                return TipoDb.SqlServer;
            
            if(pStr.Equals("LOCALDB"))
                return TipoDb.LocalDB;
            
            throw new InvalidDatabaseException();
        }

        public List<String> gettables()
        {
            string[] restrictions = new string[4];
            // Index 3 of the Tables restrictions is the table type. SQL Server reports user tables
            // as BASE TABLE and the OLE DB providers report TABLE, so entries of other types such
            // as views are not returned.
            restrictions[3] = (_tipo == TipoDb.SqlServer) ? "BASE TABLE" : "TABLE";

            DataTable allTablesSchemaTable = null;
            // Get the Tables.
            allTablesSchemaTable =  _conexao.GetSchema("Tables", restrictions);

            List<string> lst = new List<string>();
            for (int i = 0; i < allTablesSchemaTable.Rows.Count; i++)
            {
                // Column 2 of each schema row is TABLE_NAME, after the catalog and schema columns.
                lst.Add(allTablesSchemaTable.Rows[i][2].ToString());
            }
            return lst;
        }

        public override string ToString()
        {
            // For example, type SqlServer, server S1 and name QC give SqlServer - S1\QC.
            return Tipo.ToString() + " - " + Servidor + "\\" + Nome;
        }
        #endregion
    }
}
