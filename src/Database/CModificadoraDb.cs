/*
 * Writes imported symbol data into the database with SQL built from strings: criarRelacoes,
 * criarPropriedades and criarComponentes insert rows, while the column helpers add or widen text
 * columns through ALTER TABLE. Column types come from TipoCampoTexto, which each derived class
 * supplies, and column names pass through identificador. Several inserts take a starting key from
 * database.Leitora.getUltimoKey and count up by one per row. Order matters: criarMenuKeyLang must
 * run before any BDMENUS insert, because criaPasta writes MENU_KEY_LANG. The BDUSER columns added
 * by criarPropriedades must also exist before insereBduser writes values into them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using QCImportLib.Entidades;
using QCImportLib.Exceptions;

namespace QCImportLib.Database
{
    public abstract class CModificadoraDb
    {
        /// <summary>
        /// Connection wrapper that every method sends its SQL and schema queries through; it is set
        /// once in the constructor.
        /// </summary>
        private CDatabase database;

        /// <summary>
        /// Text column type name placed before the width in every ALTER TABLE, so "nvarchar" with
        /// width 254 gives nvarchar(254).
        /// </summary>
        protected abstract string TipoCampoTexto { get; }

        public CModificadoraDb(CDatabase pDatabase)
        {
            database = pDatabase;
        }

        #region Criar Componentes

        /// <summary>
        /// Writes each component in a fixed order: BDQC, BDUSER, BDTIPOCOMP, BDMENUS, BDVINCL,
        /// BDCTOS. An exception from any step leaves the loop, and nothing here undoes rows already
        /// sent for earlier steps or components.
        /// </summary>
        public void criarComponentes(List<EComponente> pLstComps, int pLing)
        {
            foreach (EComponente componente in pLstComps)
            {
                insereBdqc(componente);
                insereBduser(componente);
                insereBdTipoComp(componente);
                insereMenu(componente, pLing);
                insereAcessorios(componente);
                insereContatos(componente);
            }
        }

        /// <summary>
        /// Components go into BDMENUS through the same insert as folders, under their parent's key
        /// and the given language.
        /// </summary>
        private void insereMenu(EComponente pComp, int pLing)
        {
            criaPasta(pComp, pLing);
        }

        /// <summary>
        /// Writes one BDQC row per entry in CompNorma, with every value as a quoted literal. A
        /// missing relation stores '-1' in QC_KEY_TAG, and each flag becomes 'S' or 'N'.
        /// </summary>
        private void insereBdqc(EComponente pComp)
        {
            foreach (EComponenteNorma CompNorma in pComp.CompNorma.Values)
            {
                string sql = "INSERT INTO BDQC (QC_KEY,QC_KEY_NOR,QC_KEY_TAG," +
                    "QC_DWG,QC_WIDTH,QC_EXPLODE,QC_LISTA,QC_CONSIST," +
                    "QC_DWG_2D,QC_DWG_3D,QC_ROTA_AT,QC_EQUIPO,QC_DWG_UN) " +
                    "VALUES ('";

                sql += pComp.Key.ToString() + "','" + CompNorma.Norma.ToString() + "','" + (CompNorma.Relacao == null? "-1" : CompNorma.Relacao.Key.ToString());
                // Doubling single quotes keeps the text inside its literal, so a path like a'b.dwg
                // is sent as 'a''b.dwg'.
                sql += "','" + CompNorma.DwgEsquematico.Replace("'", "''") + "','" + CompNorma.TamanhoSecao.ToString() + "','" + (CompNorma.BlocoComposto ? "S" : "N");
                sql += "','" + (CompNorma.InsereListagem ? "S" : "N");
                sql += "','" + (CompNorma.PrevineTagsIguais ? "S" : "N");
                sql += "','" + CompNorma.DwgLayout2D.Replace("'", "''") + "','" + CompNorma.DwgLayout3D.Replace("'", "''");
                sql += "','" + (CompNorma.RotacionarAtributos ? "S" : "N");
                sql += "','" + (CompNorma.Equipotente ? "S" : "N");
                sql += "','" + CompNorma.DwgUnifilar.Replace("'", "''") + "')";

                database.execute(sql);
            }
        }
        
        /// <summary>
        /// Builds one BDUSER row whose columns are USER_KEY followed by each property's model
        /// field, with the values listed in the same order.
        /// </summary>
        private void insereBduser(EComponente pComp)
        {
            try
            {
                string sql = "INSERT INTO BDUSER (USER_KEY,";
                string valores = "('" + pComp.Key.ToString() + "','";
                for (int i = 0; i < pComp.getPropriedadesCount(); i++)
                {
                    EPropriedade p = pComp.getPropriedade(i);
                    EPropriedadeModelo modelo = p.Modelo;
                    sql += identificador(modelo.Campo) + ",";
                    valores += p.Valor.Replace("'", "''") + "','";
                }

                // Drops the trailing comma, so a column list of (USER_KEY,[A],[B], becomes
                // (USER_KEY,[A],[B]) VALUES.
                sql = sql.Remove((sql.Length) - 1) + ") VALUES ";
                // Cuts the last two characters of the leftover ',' and closes the list. With key 5
                // and values x, y the text goes from ('5','x','y',' to ('5','x','y'). With no
                // properties it ends as ('5').
                valores = valores.Remove((valores.Length - 2)) + ")";
                database.execute(sql + valores);
            }
            catch (Exception Ex) 
            { throw Ex; }
        }

        /// <summary>
        /// Writes one BDVINCL row per accessory, linking this component (VL_KEY_A) to the
        /// accessory's component (VL_KEY_B) with its quantity and an 'S'/'N' flag.
        /// </summary>
        private void insereAcessorios(EComponente pComp)
        {
            for (int i = 0; i < pComp.getAcessoriosCount(); i++)
            {
                EAcessorio acess = pComp.getAcessorio(i);
                string sql = "INSERT INTO BDVINCL(VL_KEY_A,VL_KEY_B,VL_QTDE,VL_USAR_REP) VALUES ('";

                sql += pComp.Key.ToString() + "','" + acess.Componente.Key.ToString() + "','" + acess.Quantidade.ToString() + "','";
                sql += (acess.RepUnificada ? "S" : "N");
                sql += "')";

                database.execute(sql);
            }
        }

        private void insereContatos(EComponente pComp)
        {
            // The value from getUltimoKey is used as-is for the first contact row and goes up by
            // one after each insert. It is fetched again for every component, so each start
            // depends on what getUltimoKey returns at that moment.
            int proximoKeyCto = database.Leitora.getUltimoKey("CT_KEY", "BDCTOS");
            for (int i = 0; i < pComp.getContatosCount(); i++)
            {
                EContato contato = pComp.getContato(i);
                string sql = "INSERT INTO BDCTOS(CT_KEY,CT_KEY_A,CT_KEY_B,CT_LIGACAO) VALUES ('";
                // A null Ligacao concatenates as an empty string, so CT_LIGACAO receives ''.
                sql += proximoKeyCto.ToString() + "','" + pComp.Key.ToString() + "','" + contato.ComponenteBase.Key.ToString() + "','" + (contato.Ligacao == null ? null : contato.Ligacao.Replace("'", "''")) + "')";
                try
                {
                    database.execute(sql);
                }
                catch (Exception Ex)
                {
                    // The failing statement is logged before the exception is rethrown to the
                    // caller; the same pattern is used in insereBdTipoComp and criaPasta.
                    CLog.getInstance().writeLog(sql);
                    throw Ex;
                }    
                proximoKeyCto++;
            }
        }

        private void insereBdTipoComp(EComponente pComp)
        {
            // Stores the enum's numeric value; since Outro is 1, Contator goes in as 2.
            int enumVal = Convert.ToInt32(pComp.TipoComponente);
            string sql = "INSERT INTO BDTIPOCOMP( COMP_KEY, TIPO_KEY ) VALUES ('";
            sql += pComp.Key.ToString() + "','" + enumVal.ToString() + "')";
            try
            {
                database.execute(sql);
            }
            catch (Exception Ex)
            {
                CLog.getInstance().writeLog(sql);
                throw Ex;
            }
        }

        #endregion

        #region Criar Pastas

        /// <summary>
        /// Only folders with Marcado set are written, each through the same insert that components
        /// use.
        /// </summary>
        public void criarPastas(Dictionary<int, EPasta> pDicPastas, int pLinguagem)
        {
            foreach (EPasta pasta in pDicPastas.Values)
            {
                if (pasta.Marcado)
                {
                    criaPasta(pasta, pLinguagem);
                }
            }
        }

        public void criaPasta(EItem pItem, int pLinguagem)
        {
            string sql = "INSERT INTO BDMENUS(MENU_KEY,MENU_NIVEL,MENU_DESCR,MENU_KEY_LANG) VALUES ('";

            // A folder with no parent gets MENU_NIVEL '0'; otherwise its parent's key is stored
            // there.
            sql += pItem.Key.ToString() + "','" + (pItem.Pai == null ? "0" : pItem.Pai.Key.ToString()) + "','" + pItem.Descricao.Replace("'","''") + "','" + pLinguagem.ToString() + "')";
            try
            {
                database.execute(sql);
            }
            catch (Exception Ex)
            {
                CLog.getInstance().writeLog(sql);
                throw Ex;
            }
        }

        /// <summary>
        /// Adds MENU_KEY_LANG as a text column of width 2. adicionaColunas ignores an error from
        /// the ALTER, so calling this again doesn't throw.
        /// </summary>
        public void criarMenuKeyLang()
        {
            List<Campo> camposBDMENUS = new List<Campo>();
            camposBDMENUS.Add(new Campo("MENU_KEY_LANG", 2));
            adicionaColunas("BDMENUS", camposBDMENUS);
        }
        #endregion

        #region Criar Relacoes
        /// <summary>
        /// Only Componentes writes anything; Fios and Cabos return without touching the database,
        /// and the same holds in criarPropriedades and modificarPropriedades.
        /// </summary>
        public void criarRelacoes(List<ERelacao> pListRel, TipoSimbolos pTipo)
        {
            switch (pTipo)
            {
                case TipoSimbolos.Componentes:
                    criarRelacoesComp(pListRel);
                    break;
                case TipoSimbolos.Fios:
                    break;
                case TipoSimbolos.Cabos:
                    break;
            }
        }

        public void criarRelacoesComp(List<ERelacao> pListRel)
        {
            int proximoKeyRelacao = database.Leitora.getUltimoKey("TAG_KEY", "BDTAGS");
            foreach (ERelacao rel in pListRel)
            {
                // The key is stored back on each relation before its insert, so later code that
                // reads rel.Key sees the key written to BDTAGS.
                rel.Key = proximoKeyRelacao;
                string insertRelacao = "INSERT INTO BDTAGS(TAG_KEY,TAG_DESCR,TAG_PREFIX,TAG_POSFIX,TAG_DIGITS,TAG_INC) VALUES ('";
                insertRelacao += proximoKeyRelacao.ToString() + "','" + rel.Descricao.Replace("'", "''") + "','" + rel.Prefix.Replace("'", "''") + "','" + rel.Posfix.Replace("'", "''") + "','" + rel.Digitos.ToString() + "','" + rel.Incremento.ToString() + "')";
                database.execute(insertRelacao);
                proximoKeyRelacao++;
            }
        }
        #endregion

        #region Criar Propriedades

        public void criarPropriedades(List<EPropriedadeModelo> pListProps, TipoSimbolos pTipo)
        {
            switch (pTipo)
            {
                case TipoSimbolos.Componentes:
                    criarPropriedadesComps(pListProps);
                    break;
                case TipoSimbolos.Fios:
                    break;
                case TipoSimbolos.Cabos:
                    break;
            }
        }

        private void criarPropriedadesComps(List<EPropriedadeModelo> pListProps)
        {
            // Each property gets a BDDIC row with DIC_FLAG '0' and a key counted up from
            // getUltimoKey. Its field name and width are collected so that matching text columns
            // are added to BDUSER after the loop.
            int proximoKeyDicionario = database.Leitora.getUltimoKey("DIC_KEY", "BDDIC");
            List<Campo> campos = new List<Campo>();
            foreach (EPropriedadeModelo prop in pListProps)
            {
                string insertDIC = "INSERT INTO BDDIC (DIC_KEY,DIC_PROMPT,DIC_WIDTH,DIC_FLAG,DIC_FIELD) VALUES ('";
                insertDIC += proximoKeyDicionario.ToString() + "','" + prop.Prompt.Replace("'", "''") + "','" + prop.Tamanho.ToString() + "','0','" + prop.Campo.Replace("'", "''") + "')";
                database.execute(insertDIC);
                campos.Add(new Campo(prop.Campo, prop.Tamanho));
                proximoKeyDicionario++;
            }
            adicionaColunas("BDUSER", campos);
        }

        public void modificarPropriedades(List<EPropriedadeModelo> lstPropsMod, TipoSimbolos pTipo)
        {
            switch (pTipo)
            {
                case TipoSimbolos.Componentes:
                    modificarPropriedadesComps(lstPropsMod);
                    break;
                case TipoSimbolos.Fios:
                    break;
                case TipoSimbolos.Cabos:
                    break;
            }
        }

        private void modificarPropriedadesComps(List<EPropriedadeModelo> pLstPropMod)
        {
            List<Campo> campos = new List<Campo>();
            foreach (EPropriedadeModelo prop in pLstPropMod)
            {
                // BDDIC rows are matched by DIC_FIELD and only their width changes. The BDUSER
                // columns are widened afterwards by modificarColunas, which never narrows them.
                string updateDIC = "UPDATE BDDIC SET DIC_WIDTH = '" + prop.Tamanho.ToString() + "' WHERE DIC_FIELD='" + prop.Campo.Replace("'", "''") + "'";
                database.execute(updateDIC);
                campos.Add(new Campo(prop.Campo, prop.Tamanho));
            }
            modificarColunas("BDUSER", campos);
        }

        /// <summary>
        /// Sets DIC_FIELD and DIC_PROMPT to width 64 whatever their current width. Each ALTER has
        /// its own try, so a failure of the first still lets the second run, and both failures are
        /// ignored.
        /// </summary>
        public void modificaTamanhoTabelaBDDIC()
        {
            try
            {
                string sql = "ALTER TABLE BDDIC ALTER COLUMN DIC_FIELD " + TipoCampoTexto + "(64)";
                database.execute(sql);
            }
            catch { }
            try
            {
                string sql = "ALTER TABLE BDDIC ALTER COLUMN DIC_PROMPT " + TipoCampoTexto + "(64)";
                database.execute(sql);
            }
            catch { }
        }
        #endregion

        private void modificarColunas(string pTabela, List<Campo> pLstCampos)
        {
            if (pLstCampos.Count > 0)
            {
                DataTable schema = database.getSchemaColunas();
                foreach (Campo campo in pLstCampos)
                {
                    // A column is altered only when the schema lists it for this table with a
                    // maximum length below the wanted width. A column of 30 with 50 wanted becomes
                    // 50, while one of 80 is left as it is. Because of the && order, the length is
                    // read only for the matching row.
                    DataRow[] dataRowArr = schema.AsEnumerable().Where(row => (row["TABLE_NAME"].Equals(pTabela) && (row["COLUMN_NAME"].Equals(campo.nome)) && (Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) < campo.tamanho))).ToArray();
                    if (dataRowArr.Length > 0)
                    {
                        string sql = "ALTER TABLE " + pTabela + " ALTER COLUMN ";
                        string campo1 = identificador(campo.nome) + " " + TipoCampoTexto + "(" + campo.tamanho.ToString() + ")";
                        sql += campo1;
                        database.execute(sql);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any ], so A]B becomes [A]]B].
        /// </summary>
        private static string identificador(string pNome)
        {
            return "[" + pNome.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Column name and width pair passed to the ALTER TABLE helpers.
        /// </summary>
        private class Campo
        {
            public string nome=null;
            public int tamanho=0;

            public Campo(string pNome, int pTamanho)
            {
                nome = pNome;
                tamanho = pTamanho;
            }
        }

        /// <summary>
        /// Issues one ALTER TABLE ADD per column; an exception on one column is swallowed and the
        /// remaining columns are still tried.
        /// </summary>
        private void adicionaColunas(string pTabela, List<Campo> pLstNomeCampos)
        {
            if (pLstNomeCampos.Count > 0)
            {
                string sqlBase = "ALTER TABLE " + pTabela + " ADD ";

                foreach (Campo campo in pLstNomeCampos)
                {
                    try
                    {
                        string sql = sqlBase + identificador(campo.nome) + " " + TipoCampoTexto + "(" + campo.tamanho.ToString() + ")";
                        database.execute(sql);
                    }
                    catch
                    { }
                }
            }
        }

        #region Redimensionar Descricoes
        /// <summary>
        /// Widens five description and drawing columns to 254 wherever they are shorter. The schema
        /// is read once at the start, so every check sees the widths from before this call's
        /// alters.
        /// </summary>
        public void redimensionaDescricoes()
        {
            DataTable schema = database.getSchemaColunas();

            DataRow[] dataRowArrBDMENUS = schema.AsEnumerable().Where(row => (row["TABLE_NAME"].Equals("BDMENUS") && (row["COLUMN_NAME"].Equals("MENU_DESCR")) && (Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) < 254))).ToArray();
            string sql;

            if (dataRowArrBDMENUS.Length > 0)
            {
                sql = "ALTER TABLE BDMENUS ALTER COLUMN MENU_DESCR " + TipoCampoTexto + "(254)";
                database.execute(sql);
            }


            DataRow[] dataRowArrBDCTOS = schema.AsEnumerable().Where(row => (row["TABLE_NAME"].Equals("BDCTOS") && (row["COLUMN_NAME"].Equals("CT_LIGACAO")) && (Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) < 254))).ToArray();
                if (dataRowArrBDCTOS.Length > 0)
                {
                    sql = "ALTER TABLE BDCTOS ALTER COLUMN CT_LIGACAO " + TipoCampoTexto + "(254)";
                    database.execute(sql);
                }


            DataRow[] dataRowArrBDQC = schema.AsEnumerable().Where(row => (row["TABLE_NAME"].Equals("BDQC") && (row["COLUMN_NAME"].Equals("QC_DWG")) && (Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) < 254))).ToArray();
                if (dataRowArrBDQC.Length > 0)
                {
                    sql = "ALTER TABLE BDQC ALTER COLUMN QC_DWG " + TipoCampoTexto + "(254)";
                    database.execute(sql);
                }

            dataRowArrBDQC = schema.AsEnumerable().Where(row => (row["TABLE_NAME"].Equals("BDQC") && (row["COLUMN_NAME"].Equals("QC_DWG_2D")) && (Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) < 254))).ToArray();
                if (dataRowArrBDQC.Length > 0)
                {
                    sql = "ALTER TABLE BDQC ALTER COLUMN QC_DWG_2D " + TipoCampoTexto + "(254)";
                    database.execute(sql);
                }

            dataRowArrBDQC = schema.AsEnumerable().Where(row => (row["TABLE_NAME"].Equals("BDQC") && (row["COLUMN_NAME"].Equals("QC_DWG_3D")) && (Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) < 254))).ToArray();
            if (dataRowArrBDQC.Length > 0)
            {
                sql = "ALTER TABLE BDQC ALTER COLUMN QC_DWG_3D " + TipoCampoTexto + "(254)";
                database.execute(sql);
            }

            dataRowArrBDQC = schema.AsEnumerable().Where(row => (row["TABLE_NAME"].Equals("BDQC") && (row["COLUMN_NAME"].Equals("QC_DWG_UN")) && (Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]) < 254))).ToArray();
            if (dataRowArrBDQC.Length > 0)
            {
                sql = "ALTER TABLE BDQC ALTER COLUMN QC_DWG_UN " + TipoCampoTexto + "(254)";
                database.execute(sql);
            }
        }
        #endregion
    }
}
