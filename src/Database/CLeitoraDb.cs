/*
 * Reads the symbol-library tables of a CDatabase into entity dictionaries keyed by numeric key:
 * model properties, folders, tag relations, norms, languages and components. componentes is the
 * main path. It expects the relations and model properties to be loaded already, and builds one
 * component per key from the symbol rows, with one variant per norm. It fills the component's
 * properties from the first row, then attaches accessory and contact links between the loaded
 * components. Most column values go through the getString/getInt/getBool/getDouble helpers, which
 * trim text and fall back to defaults on empty or unparsable values. Subclasses differ only in how
 * they compute the next free key, and existeBloco keeps a per-folder cache of file listings across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using QCImportLib.Entidades;
using System.Data.SqlClient;
using System.IO;

namespace QCImportLib.Database
{
    /// <summary>
    /// Subclasses supply only getUltimoKey; every other read goes through the shared _database, so
    /// one reader instance serves one database.
    /// </summary>
    public abstract class CLeitoraDb
    {

        /// <summary>
        /// Source for every table read; set once by the constructor and also used by subclasses for
        /// their key queries.
        /// </summary>
        protected CDatabase _database;
        /// <summary>
        /// Selects which of the three dictionary columns getCampoTabelaProp names for a symbol
        /// type.
        /// </summary>
        protected enum NomeCampoProp { Campo, Prompt, Tamanho };
        /// <summary>
        /// Maps a blocks folder path to the file list read from it; created on the first
        /// existeBloco call and never refreshed, so files added afterwards are not seen by this
        /// instance.
        /// </summary>
        private Dictionary<string, string[]> objCachDirFiles = null;

        public CLeitoraDb(CDatabase pDatabase){
            _database = pDatabase;
        }

        /// <summary>
        /// Builds the model properties for a symbol type, keyed by field name, from the table and
        /// columns chosen by getTabelaProp and getCampoTabelaProp. A null table gives an empty
        /// dictionary, and a row repeating a field name replaces the earlier one.
        /// </summary>
        public Dictionary<string,EPropriedadeModelo> getPropriedadesModelo(TipoSimbolos pTipoSimb)
        {
            String tabela = this.getTabelaProp(pTipoSimb);
            DataTable tabProp = _database.getAllRowsTable(tabela);
            
            Dictionary<string, EPropriedadeModelo> lstRes = new Dictionary<string, EPropriedadeModelo>();
            if (tabProp != null)
            {
               
                String col1 = this.getCampoTabelaProp(NomeCampoProp.Campo, pTipoSimb);
                String col2 = this.getCampoTabelaProp(NomeCampoProp.Prompt, pTipoSimb);
                String col3 = this.getCampoTabelaProp(NomeCampoProp.Tamanho, pTipoSimb);

                foreach (DataRow dr in tabProp.Rows)
                {
                    String vCampo = this.getString(dr, col1);
                    String vPrompt = this.getString(dr, col2);
                    String vTamanho = this.getString(dr, col3);

                    int tam = 0;
                    // An empty width means 0; any other text must be an integer, since
                    // Convert.ToInt32 throws on non-numeric text and nothing here catches it.
                    // Example: " 12 " is trimmed by getString to "12" and gives 12.
                    if (!vTamanho.Equals(""))
                        tam = Convert.ToInt32(vTamanho);

                    EPropriedadeModelo prop = new EPropriedadeModelo(vCampo, vPrompt, tam);
                    lstRes[vCampo] = prop;
                }
            }
            
            return lstRes;
        }

        /// <summary>
        /// Returns the properties table name for Componentes, Fios or Cabos, and an empty string
        /// for any other value.
        /// </summary>
        protected String getTabelaProp(TipoSimbolos pTipoSimb)
        {
            switch (pTipoSimb)
            {
                case TipoSimbolos.Componentes:
                    return "BDDIC";
                case TipoSimbolos.Fios:
                    return "BDWDIC";
                case TipoSimbolos.Cabos:
                    return "BDCDIC";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the column holding the field name, prompt or width in that symbol type's
        /// properties table; an unknown type falls through to the empty string at the end.
        /// </summary>
        protected String getCampoTabelaProp(NomeCampoProp pCampo, TipoSimbolos pTipoSimb)
        {
            switch (pTipoSimb)
            {
                case TipoSimbolos.Componentes:
                    switch (pCampo)
                    {
                        case NomeCampoProp.Campo:
                            return "DIC_FIELD";
                        case NomeCampoProp.Prompt:
                            return "DIC_PROMPT";
                        case NomeCampoProp.Tamanho:
                            return "DIC_WIDTH";
                    }
                    break;
                case TipoSimbolos.Fios:
                    switch (pCampo)
                    {
                        case NomeCampoProp.Campo:
                            return "WDIC_FIELD";
                        case NomeCampoProp.Prompt:
                            return "WDIC_PROMPT";
                        case NomeCampoProp.Tamanho:
                            return "WDIC_WIDTH";
                    }
                    break;
                case TipoSimbolos.Cabos:
                    switch (pCampo)
                    {
                        case NomeCampoProp.Campo:
                            return "CDIC_FIELD";
                        case NomeCampoProp.Prompt:
                            return "CDIC_PROMPT";
                        case NomeCampoProp.Tamanho:
                            return "CDIC_WIDTH";
                    }
                    break;
            }
            return "";
        }

        /// <summary>
        /// Builds the folder tree from the menu rows whose language key is '1', keyed by menu key,
        /// with a root folder at key 0.
        /// </summary>
        public Dictionary<int,EPasta> loadPastas()
        {
            DataTable tabComponentes = _database.getAllRowsTable("BDMENUS");

            Dictionary<int,EPasta> lstRes = new Dictionary<int,EPasta>();
            
            // cria pasta raiz
            EPasta novaPasta = new EPasta();
            // The root is inserted first so top-level rows, whose MENU_NIVEL is 0, find it as
            // their parent; a menu row whose key is 0 would replace it.
            novaPasta.Key = 0;
            lstRes[0] = novaPasta;
            
            if (tabComponentes != null)
            {
                // Sorting by level and then by description means each parent receives its children
                // in description order during the linking pass.
                DataRow[] drPastas = tabComponentes.Select("MENU_KEY_LANG='1'", "menu_nivel, menu_descr");

                // adicionando pastas normais.
                foreach (DataRow dr in drPastas) {
                    EPasta pasta = new EPasta();
                    pasta.Descricao = this.getString(dr, "MENU_DESCR");
                    // Unlike the linking pass, this parse throws on a non-numeric MENU_KEY.
                    int key = Convert.ToInt32(this.getString(dr, "MENU_KEY"));
                    pasta.Key = key;
                    lstRes[key] = pasta;
                }

                // relacionando a pasta pai na pasta filha, organizando os componentes.
                foreach (DataRow dr in drPastas)
                {
                    // Linking runs after every folder exists, so a parent listed later than its
                    // child is still found. MENU_NIVEL holds the parent's key: a row with key 7
                    // and level 3 gets folder 3 as Pai and is added to its items, while a row
                    // naming an absent parent stays unlinked.
                    int key = this.getInt(dr, "MENU_KEY");
                    int pai = this.getInt(dr, "MENU_NIVEL");
                    if (lstRes.ContainsKey(key) && lstRes.ContainsKey(pai))
                    {
                        lstRes[key].Pai = lstRes[pai];
                        lstRes[pai].addItem(lstRes[key]);
                    }
                }
            }

            return lstRes;
        }

        /// <summary>
        /// Loads tag-numbering relations for a symbol type. Componentes and Cabos read the same
        /// table and column prefix, so both return the same set, and rows repeating a key replace
        /// earlier ones.
        /// </summary>
        public Dictionary<int, ERelacao> relacoes(TipoSimbolos pTipoSimb)
        {
            String tabela = String.Empty;
            String prefix = String.Empty;

            Dictionary<int,ERelacao> lstRes = new Dictionary<int,ERelacao>();

            switch (pTipoSimb)
            {
                case TipoSimbolos.Componentes:
                    tabela = "BDTAGS";
                    prefix = "TAG";
                    break;
                case TipoSimbolos.Fios:
                    tabela = "BDSEGM";
                    prefix = "SEG";
                    break;
                case TipoSimbolos.Cabos:
                    tabela = "BDTAGS";
                    prefix = "TAG";
                    break;
            }

            // Any other symbol type leaves tabela empty before this read.
            DataTable lstTags = _database.getAllRowsTable(tabela);

            if (lstTags != null)
            {
                foreach (DataRow dr in lstTags.Rows)
                {
                    ERelacao rel = this.carregaRelacao(dr,prefix);
                    lstRes[rel.Key] = rel;
                }
            }
            return lstRes;
        }

        /// <summary>
        /// Builds a relation from columns named by prefix plus suffix; for example, prefix "TAG"
        /// reads TAG_DESCR, TAG_INC and so on. Increment and digit count fall back to 1, and the
        /// key to 0, when the value is empty or not an integer.
        /// </summary>
        public ERelacao carregaRelacao(DataRow pDr, String pPrefix) {

            ERelacao tag = new ERelacao()
            {
                Descricao = this.getString(pDr, pPrefix + "_DESCR"),
                Prefix = this.getString(pDr, pPrefix + "_PREFIX"),
                Posfix = this.getString(pDr, pPrefix + "_POSFIX"),
                Incremento = this.getInt(pDr, pPrefix + "_INC", 1),
                Digitos = this.getInt(pDr, pPrefix + "_DIGITS", 1),
                Key = this.getInt(pDr, pPrefix + "_KEY")
            };
            return tag;
        }
        
        /// <summary>
        /// Builds one component per symbol key. pDicRelacoes must already hold the relations the
        /// rows point to, and pDicPropModelo decides which columns become properties. Keys with no
        /// rows, or whose rows fail to load, are left out.
        /// </summary>
        public Dictionary<int,EComponente> componentes(Dictionary<int,ERelacao> pDicRelacoes, Dictionary<String,EPropriedadeModelo> pDicPropModelo)
        {
            DataTable tabComponentes = _database.getSimbolos();
            List<String> lstKeys = _database.getKeysSimbolos();
            Dictionary<int,EComponente> lstRes = new Dictionary<int,EComponente>();
           
           
            if (tabComponentes != null)
            {
                foreach(String key in lstKeys){
                    // A key may have several rows, one per norm, and all of them go to
                    // carregaSimbolo.
                    DataRow[] rows  = tabComponentes.Select("QC_KEY = '"+key+"'");
                    TipoComponente tpcomp = TipoComponente.Outro;
                    if (_database.Tipo == CDatabase.TipoDb.XML) { // Altera forma de linkar as tabelas pois não tem criado um relacionamento na tabela principal.
                        // For XML sources, keys not found in the symbol table are looked up in
                        // BDQC, and the component type comes from the first BDTIPOCOMP row for the
                        // key; every other source keeps Outro.
                        if (rows.Count() == 0)
                        {
                            rows = _database.getAllRowsTable("BDQC").Select("QC_KEY = '" + key + "'");
                        }
                        DataTable tabTipos = _database.getAllRowsTable("BDTIPOCOMP");
                        DataRow[] drTipoComp = (tabTipos == null) ? new DataRow[0] : tabTipos.Select("COMP_KEY = '"+key+"'") ;
                        if (drTipoComp.Count() > 0)
                        {
                            tpcomp = (TipoComponente)this.getInt(drTipoComp[0], "TIPO_KEY");
                        }
                    }
                    if (rows.Count() > 0) 
                    {
                        EComponente novoComp = this.carregaSimbolo(rows, pDicRelacoes, tpcomp);
                        if (novoComp == null)
                            continue; // símbolo que não se leu fica de fora
                        // Properties are read from the first row only, so values that differ
                        // between norm rows are not kept.
                        DataRow dr = rows[0];
                        foreach (EPropriedadeModelo prop in pDicPropModelo.Values)
                        {
                            try
                            {
                                // A missing column makes the DataRow indexer throw; the catch then
                                // adds the property with an empty value, so a model property is
                                // added whether or not its column exists yet.
                                if (dr[prop.Campo] != null)
                                {
                                    EPropriedade novaPropriedade = new EPropriedade(prop);
                                    novaPropriedade.Valor = this.getString(dr, prop.Campo);
                                    novoComp.addPropriedade(novaPropriedade);
                                }
                            }
                            catch (Exception)
                            {
                                //ignora exception. Campo pode não ter sido criado ainda.
                                EPropriedade novaPropriedade = new EPropriedade(prop);
                                novaPropriedade.Valor = "";
                                novoComp.addPropriedade(novaPropriedade);
                            }
                        }
                        lstRes[novoComp.Key] = novoComp;
                    }
                }
            }

            // Accessory and contact links run only after all components are in lstRes, because
            // each link needs both of its ends loaded.
            this.carregaAcessorios(ref lstRes);
            this.carregaContatos(ref lstRes);
            
            return lstRes;
        }
        /// <summary>
        /// For each BDCTOS row, adds a contact to component A that wraps component B, carries the
        /// row's connection text and points Pai back at A. Rows naming a key that was not loaded
        /// are skipped, and repeated rows add repeated contacts.
        /// </summary>
        private void carregaContatos(ref Dictionary<int, EComponente> pDicComponentes)
        {
            DataTable contatos = _database.getAllRowsTable("BDCTOS");
            if (contatos != null)
            {
                foreach (DataRow dr in contatos.Rows)
                {
                    String ligacao = this.getString(dr,"CT_LIGACAO");
                    int chave_a = this.getInt(dr,"CT_KEY_A");
                    int chave_b = this.getInt(dr,"CT_KEY_B");

                    if (pDicComponentes.ContainsKey(chave_a) && pDicComponentes.ContainsKey(chave_b))
                    {
                        EContato a = new EContato(pDicComponentes[chave_b]);
                        a.Ligacao = ligacao;
                        a.Pai = pDicComponentes[chave_a];
                        // relaciona os dois simbolos.
                        pDicComponentes[chave_a].addContato(a);
                    }
                }
            }
        }

        /// <summary>
        /// For each BDVINCL row, adds component B as an accessory of component A, with its quantity
        /// (0 when empty) and the unified flag, which is true only when the column is "S". Rows
        /// whose two keys were not both loaded are skipped.
        /// </summary>
        private void carregaAcessorios(ref Dictionary<int, EComponente> pDicComponentes)
        {
            DataTable acessorios = _database.getAllRowsTable("BDVINCL");
            if (acessorios != null)
            {
                foreach (DataRow dr in acessorios.Rows)
                {
                    int chave_a = this.getInt(dr,"VL_KEY_A");
                    int chave_b = this.getInt(dr,"VL_KEY_B");
                    int qtde = this.getInt(dr,"VL_QTDE");
                    bool usarRep = this.getBool(dr, "VL_USAR_REP");
                    if (pDicComponentes.ContainsKey(chave_a) && pDicComponentes.ContainsKey(chave_b))
                    {
                        EAcessorio acess = new EAcessorio(pDicComponentes[chave_b]);
                        acess.Quantidade = qtde;
                        acess.RepUnificada = usarRep;
                        pDicComponentes[chave_a].addAcessorio(acess);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a component holding only the key parsed from QC_KEY.
        /// </summary>
        private EComponente carregaSimbolo(DataRow pDr) {

            int chave = Convert.ToInt32(pDr["QC_KEY"].ToString());

            EComponente comp = new EComponente();
            comp.Key = chave;

            return comp;
        }

        /// <summary>
        /// Builds a component whose CompNorma has one entry per norm key found in the rows. The key
        /// parse on the first row sits outside the try, so a bad QC_KEY throws to the caller, while
        /// any error inside the loop returns null, which componentes skips.
        /// </summary>
        private EComponente carregaSimbolo(DataRow[] pDr, Dictionary<int, ERelacao> pDicRelacoes, TipoComponente pTipoComponente)
        {
            EComponente comp = new EComponente();
            comp.Key = Convert.ToInt32(pDr[0]["QC_KEY"].ToString());

            try
            {
                 // encontra a relacao com a chave passada.
                foreach(DataRow dr in pDr){
                    EComponenteNorma compNorma = new EComponenteNorma();
                    compNorma.DwgEsquematico = this.getString(dr,"QC_DWG");
                    compNorma.DwgLayout2D = this.getString(dr,"QC_DWG_2D");
                    compNorma.DwgLayout3D = this.getString(dr,"QC_DWG_3D");
                    compNorma.DwgUnifilar = this.getString(dr,"QC_DWG_UN");
                    compNorma.TamanhoSecao = this.getDouble(dr,"QC_WIDTH");
                    compNorma.BlocoComposto = this.getBool(dr,"QC_EXPLODE");
                    compNorma.InsereListagem = this.getBool(dr,"QC_LISTA");
                    compNorma.PrevineTagsIguais = this.getBool(dr,"QC_CONSIST");
                    compNorma.RotacionarAtributos = this.getBool(dr,"QC_ROTA_AT");
                    compNorma.Equipotente = this.getBool(dr,"QC_EQUIPO");
                    compNorma.TipoComponente = pTipoComponente;
                    // -1 marks a row with no usable relation key; a key missing from pDicRelacoes
                    // also leaves Relacao unset.
                    int chaveRelacao = this.getInt(dr,"QC_KEY_TAG",-1);

                    if (chaveRelacao != -1 && pDicRelacoes.ContainsKey(chaveRelacao))
                    {
                        compNorma.Relacao = pDicRelacoes[chaveRelacao];
                    }
                    // An empty or invalid norm key reads as 0. The first row for a norm key wins:
                    // of two rows with norm 2, only the first one's drawings are kept.
                    int chaveNorma = this.getInt(dr,"QC_KEY_NOR");
                    if (!comp.CompNorma.ContainsKey(chaveNorma) && !comp.CompNorma.ContainsValue(compNorma))
                    {
                        // TipoComponente is set on the component only once a norm entry is added.
                        comp.TipoComponente = pTipoComponente;
                        comp.CompNorma.Add(chaveNorma, compNorma);
                    }
                }
               
            }
            catch (Exception)
            {
                return null;
            }
            return comp;
        }

        /// <summary>
        /// Loads norms keyed by NORM_KEY; a null table gives an empty dictionary, and repeated keys
        /// keep the last row.
        /// </summary>
        public Dictionary<int, ENorma> normas()
        {
            DataTable tabNormas = _database.getAllRowsTable("BDNORMAS");
            Dictionary<int, ENorma> lstNormas = new Dictionary<int, ENorma>();

            if (tabNormas != null)
            {
                foreach (DataRow dr in tabNormas.Rows)
                {
                    ENorma norma = new ENorma();
                    norma.Key = this.getInt(dr, "NORM_KEY");
                    norma.Descricao = this.getString(dr, "NORM_DESCR");
                    lstNormas[norma.Key] = norma;
                }
            }
           return lstNormas;
        }

        /// <summary>
        /// Reads the column's MaxLength from the schema of a one-row select on the table, and
        /// returns 0 when the column is absent. A column given no length in the result keeps
        /// DataColumn's default of -1.
        /// </summary>
        public int getTamanhoColuna(String pColuna, String pTabela)
        {

            DataSet resultado = _database.executeSelect("SELECT TOP 1 * FROM " + pTabela);

            if (resultado.Tables[0].Columns.Contains(pColuna))
            {
                return resultado.Tables[0].Columns[pColuna].MaxLength;
            }
            return 0;
        }

        /// <summary>
        /// Checks the column name against the columns returned by a one-row select on the table.
        /// </summary>
        public bool existeColuna(String pColuna, String pTabela) 
        {
            DataSet resultado = _database.executeSelect("SELECT TOP 1 * FROM " + pTabela);
            return resultado.Tables[0].Columns.Contains(pColuna);
        }
  
        /// <summary>
        /// Returns the next free key for a column; each subclass issues its own query.
        /// </summary>
        public abstract int getUltimoKey(String pCampo, String pTabela);

        /// <summary>
        /// Returns those of the four drawing names that have no matching .dwg file in the norm's
        /// BLOCOS folder under the database path, each reported once. Example: norm 3 and pDWG
        /// "ABC" check Caminho\Dados\3\BLOCOS\ABC.dwg.
        /// </summary>
        public List<String> existeBloco(String pDWG, String pDWG2d, String pDWG3d, String pDWGuni, int pNorma){
           
            List<String> lstFaltaDWG = new List<string>();
            List<String> lstNomes = new List<string>(){pDWG,pDWG2d, pDWG3d, pDWGuni};
            
            String caminhoBlocos = _database.Caminho+"\\Dados\\"+pNorma.ToString()+"\\BLOCOS\\";
            if (objCachDirFiles == null)
            {
                objCachDirFiles = new Dictionary<String, String[]>();
            }

            // The folder is listed once per instance; Directory.GetFiles throws if the folder does
            // not exist.
            if (!objCachDirFiles.ContainsKey(caminhoBlocos))
            {
                objCachDirFiles.Add(caminhoBlocos, Directory.GetFiles(caminhoBlocos));
            }
            // Paths are rebuilt from the folder string plus the file name, so they compare exactly
            // with the names built below; the comparison is case-sensitive.
            List<String> lstArqCab = (from i in objCachDirFiles[caminhoBlocos] select caminhoBlocos + Path.GetFileName(i)).ToList();
            // A blank or null name builds folder plus ".dwg", which this entry matches, so blank
            // names are never reported missing.
            lstArqCab.Add(caminhoBlocos+".dwg");
                
            for (int i = 0; i < lstNomes.Count; i++)
            {
                String nome = caminhoBlocos+lstNomes[i]+".dwg";
                                        
                if (!lstArqCab.Contains(nome))
                {
                    if (!lstFaltaDWG.Contains(lstNomes[i]))
                    {
                        lstFaltaDWG.Add(lstNomes[i]);
                    }
                }
            }
            return lstFaltaDWG;
        }

        /// <summary>
        /// True only when the trimmed value is exactly "S". A DBNull value turns into an empty
        /// string and gives false, and a missing column throws.
        /// </summary>
        protected bool getBool(DataRow pDr, String pNomeCampo)
        {
            if (pDr[pNomeCampo] == null)
                return false;
            else
                return pDr[pNomeCampo].ToString().Trim().Equals("S");
        }

        /// <summary>
        /// Returns the trimmed text of the column, with DBNull giving an empty string; a missing
        /// column throws.
        /// </summary>
        protected String getString(DataRow pDr, String pNomeCampo)
        {

            if (pDr[pNomeCampo] == null)
                return "";
            else
                return pDr[pNomeCampo].ToString().Trim();
        }

        protected Double getDouble(DataRow pDr, String pNomeCampo)
        {
            try
            {
                String codigo = this.getString(pDr, pNomeCampo);
                if (codigo.Equals(""))
                    return 0.0f;
                else
                    return Convert.ToDouble(codigo);
            }
            catch (Exception)
            {
                return 0.0f;
            }
        }

        protected int getInt(DataRow pDr, String pNomeCampo)
        {
            return getInt(pDr, pNomeCampo, 0);
        }

        /// <summary>
        /// Returns pDefault for empty or non-integer text: " 42" gives 42, while "4.5" gives
        /// pDefault because Convert.ToInt32 throws on it.
        /// </summary>
        protected int getInt(DataRow pDr, String pNomeCampo, int pDefault)
        {
            try
            {
                String codigo = this.getString(pDr, pNomeCampo);
                if (codigo.Equals(""))
                    return pDefault;
                else
                    return Convert.ToInt32(codigo);
            }
            catch (Exception)
            {
                return pDefault;
            }
        }

        /// <summary>
        /// Loads languages in LANG_KEY order. A language is active only when LANG_USE reads as 1,
        /// and an empty or invalid value reads as 0, so it counts as inactive.
        /// </summary>
        public Dictionary<int, ELinguagem> linguagens()
        {
            DataTable tabLinguas = _database.getAllRowsTable("BDLANGUAGE");
            Dictionary<int, ELinguagem> lstLinguagens = new Dictionary<int, ELinguagem>();
            if (tabLinguas != null)
            {
                DataRow[] drLinguas = tabLinguas.Select(string.Empty, "LANG_KEY");
                foreach (DataRow lang in drLinguas)
                {
                    ELinguagem l = new ELinguagem();
                    l.Key = this.getInt(lang, "LANG_KEY");
                    l.Nome = this.getString(lang, "LANG_DESCR");
                    l.Ativada = this.getInt(lang, "LANG_USE") == 1;
                    lstLinguagens[l.Key] = l;
                   
                }
            }
            return lstLinguagens;
        }

    }

}
