/*
 * This is the SQL Server back end using SqlClient with a SQL login. A password assigned to Senha
 * is expected in encoded form, decrypt turns it into plain text before it is stored, and open()
 * puts that plain value in the connection string.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;

namespace QCImportLib.Database
{
    public class CDatabaseSQL : CDatabaseSQLSyntax
    {
        #region Construtor
        public CDatabaseSQL()
        {
            _tipo = CDatabase.TipoDb.SqlServer;
            _factory = System.Data.SqlClient.SqlClientFactory.Instance;
        }
        #endregion

        protected override void inicializaLeitoraModificadora()
        {
            _leitora = new CLeitoraDbSql(this);
            _modificadora = new CModificadoraDbSql(this);
        }

        public override string Senha
        {
            get { return base.Senha; }
            // Every assignment goes through decrypt; use SenhaDecr to store a value that is
            // already plain.
            set { 
                base.Senha = decrypt(value);             
            }
        }

        /// <summary>
        /// This produces the decimal code of each XOR-ed character followed by the separator, which
        /// is the format decrypt reads back.
        /// </summary>
        private string crypt(string pStr)
        {
            string chave = "123459876";
            string NewStr = processa(chave, pStr);
            string NewStr2 = "";
            for (int i = 0; i < NewStr.Length; i++) // Converte o Resultado em String de numeros seguidos do separador
            {
                NewStr2 += ((int)NewStr[i]).ToString() + "_QC__QC_";
            }
            return NewStr2;
        }

        private string decrypt(string pStr)
        {
            string NewStr1 = "";
            // RemoveEmptyEntries drops the empty piece after the trailing separator; for example,
            // 65_QC__QC_66_QC__QC_ splits into 65 and 66. A piece that is not a number makes
            // Convert.ToInt32 throw FormatException.
            string[] pw = pStr.Split(new string[] { "_QC__QC_" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string str in pw)
            {
                int valor = System.Convert.ToInt32(str);
                char tmp = ((char)valor);
                NewStr1 += tmp;
            }
            return processa("123459876", NewStr1);
        }

        /// <summary>
        /// The key is repeated until it is as long as the text, and then the two are XOR-ed
        /// character by character. Because XOR undoes itself, the same call both encodes and
        /// decodes. For example, a 20-character text with the 9-character key gives qtd 11, qtd1 1
        /// and resto 2, so the key is used twice plus its first 2 characters. A text shorter than
        /// the key uses only the key's leading characters.
        /// </summary>
        private string processa(string pChave, string pStr)
        {
            string newStr = "";
            int qtd = pStr.Length - pChave.Length;
            if (qtd > 0)
            {
                int qtd1 = (qtd/pChave.Length);
                int resto = (qtd % pChave.Length);

                string tmp = pChave;
                for(int i = 0; i < qtd1; i++)
                {
                    tmp += pChave;
                }
                for (int i = 0; i < resto; i++)
                {
                    tmp += pChave[i];
                }
                pChave = tmp;
            }

            for(int i = 0; i < pStr.Length; i++)
            {
                int ch1 = pStr[i];
                int ch2 = pChave[i];
                int val = ch1 ^ ch2;
                newStr += System.Convert.ToChar(val);
            }           
            return newStr;
        }
                
        public override System.Data.DataTable getSchemaColunas()
        {
            System.Data.DataSet ds = executeSelect("select * from INFORMATION_SCHEMA.COLUMNS");
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }

        public override void open()
        {
            string connString = "server = " + Servidor + " ; uid = " + Usuario + " ; pwd = " + base.Senha + " ; database = " + Nome ;
            open(connString);
        }
    }
}
