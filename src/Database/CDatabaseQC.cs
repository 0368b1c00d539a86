/*
 * Keeps an in-memory model of the symbol library read from one CDatabase. load() fills
 * dictionaries of languages, property templates, folders, components with their relations, and
 * norms through the database's Leitora. Later steps renumber keys, rename drawing files and drop
 * unused relations on these objects. marcaUndoInicio begins a transaction, which
 * efetuaModificacoes commits and efetuaUndo rolls back. The dictionaries stay null until load()
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QCImportLib.Entidades;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace QCImportLib.Database
{
    public class CDatabaseQC
    {

        #region Variáveis
        private CDatabase _database;

        /// <summary>
        /// Property templates are loaded before the components because componentes() receives this
        /// dictionary.
        /// </summary>
        private Dictionary<string, EPropriedadeModelo> dicPropsComp;

        /// <summary>
        /// filtraRelacoes shrinks this dictionary to the relations that components actually
        /// reference.
        /// </summary>
        private Dictionary<int, ERelacao> dicRelacaoComp;

        private Dictionary<int, EComponente> dicComponentes;

        /// <summary>
        /// loadSimbolos removes the entries whose key also belongs to a component.
        /// </summary>
        private Dictionary<int, EPasta> dicPastas;

        private Dictionary<int, ENorma> dicNormas;

        private Dictionary<int, ELinguagem> dicLang;
        #endregion

        #region Construtor
        public CDatabaseQC(CDatabase pDatabase)
        {
            _database = pDatabase;

            // A null database leaves the object without a connection, and later calls that go
            // through _database throw NullReferenceException.
            if (_database != null)
                _database.open();
        }
        #endregion

        #region Propriedades
        public EPasta PastaRaiz
        {
            // Key 0 is taken as the root folder. This throws KeyNotFoundException before load(),
            // or after mudaKeyPastas has renumbered from a start above zero.
            get { return dicPastas[0]; }            
        }

        public Dictionary<int, ENorma> Normas
        {
            get { return dicNormas; }
        }

        public Dictionary<int, ELinguagem> Linguagens
        {
            get { return dicLang; }
        }

        public Dictionary<int, ERelacao> Relacoes
        {
            get { return dicRelacaoComp; }
        }

        public Dictionary<int, EComponente> Componentes
        {
            get { return dicComponentes; }
        }

        public Dictionary<string, EPropriedadeModelo> Propriedades
        {
            get { return dicPropsComp; }
        }

        public Dictionary<int, EPasta> Pastas
        {
            get { return dicPastas; }
        }

        public String PathDados
        {
            get { return _database.Caminho + "\\\\Dados\\\\"; }
        }

        public CModificadoraDb Modificadora
        {
            get { return _database.Modificadora; }
        }

        private string PathBackUp
        {
            get { return PathDados + "\\BACKUP_IMPORT_WIZ"; }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// This reads the ten package tables. With the CDatabaseSQLSyntax implementation, each
        /// table in the DataSet is named after its source, and a table whose read returns null is
        /// left out.
        /// </summary>
        public System.Data.DataSet getTabelasPacote()
        {
            return _database.getAllRowsTables(
                    new string[] {  
                                    "BDQC",
                                    "BDMENUS",
                                    "BDCTOS",
                                    "BDUSER",
                                    "BDVINCL",
                                    "BDDIC",
                                    "BDTAGS",
                                    "BDNORMAS",
                                    "BDLANGUAGE",
                                    "BDTIPOCOMP"
                });
        }

        /// <summary>
        /// The order matters: loadSimbolos passes dicPropsComp to componentes() and rewrites
        /// dicPastas, so properties and folders must be loaded first. Each step is logged after it
        /// finishes, so the last log line shows how far loading got before a failure.
        /// </summary>
        public void load()
        {
            //Linguagens
            loadLinguagens();
            CLog.getInstance().writeLog("Carregou linguagem");

            //Propriedades
            loadPropriedades();
            CLog.getInstance().writeLog("Carregou propriedades");

            //Pastas
            loadPastas();
            CLog.getInstance().writeLog("Carregou pastas");

            //Simbolos = Componentes + Posicoes
            loadSimbolos();
            CLog.getInstance().writeLog("Carregou simbolos");

            //Normas
            loadNormas();
            CLog.getInstance().writeLog("Carregou normas");
        }

        private void loadNormas()
        {
            dicNormas =  _database.Leitora.normas();
        }

        private void loadLinguagens()
        {
            dicLang =  _database.Leitora.linguagens();
        }

        private void loadSimbolos()
        {
            //Relacoes
            dicRelacaoComp = _database.Leitora.relacoes(TipoSimbolos.Componentes);

            //Simbolos
            dicComponentes = _database.Leitora.componentes(dicRelacaoComp, dicPropsComp);

            
            foreach (EComponente c in dicComponentes.Values)
            {
                // A component whose key matches a folder key replaces that folder. The folder
                // leaves dicPastas and, if it has a parent, the component takes the folder's
                // description, is appended to the parent's items, and the folder is removed from
                // them. For example, folder 12 under the root plus component 12 leave the root
                // holding component 12. A folder without a parent is only removed from the
                // dictionary.
                if(dicPastas.ContainsKey(c.Key))
                {                    
                    EPasta olddad = dicPastas[c.Key];
                    
                    EPasta newdad = (EPasta)dicPastas[c.Key].Pai;
                    dicPastas.Remove(c.Key);

                    if(newdad != null)
                    {                    
                        c.Pai = newdad;
                        c.Descricao = olddad.Descricao;
                        newdad.addItem(c);
                        newdad.removeItem(olddad);
                    }
                }
            }
        }

        private void loadPastas()
        {
            dicPastas = _database.Leitora.loadPastas();            
        }

        private void loadPropriedades()
        {
            dicPropsComp = _database.Leitora.getPropriedadesModelo(TipoSimbolos.Componentes);
        }

        /// <summary>
        /// Each of the four drawing names in every norm entry is replaced when it is a key of the
        /// map. Each name is looked up only once, so with A→B and B→C a name A becomes B, not C. A
        /// null drawing name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public void trocaNomesDwgComps(Dictionary<string, string> pDicDwgsRenomeados)
        {
            //percorre os componentes
            foreach (EComponente c in dicComponentes.Values)
            {
                //percorre os desenhos
                foreach (EComponenteNorma dwg in c.CompNorma.Values)
                {
                    if (pDicDwgsRenomeados.ContainsKey(dwg.DwgEsquematico))
                    {
                        dwg.DwgEsquematico = pDicDwgsRenomeados[dwg.DwgEsquematico];
                    }

                    if (pDicDwgsRenomeados.ContainsKey(dwg.DwgLayout2D))
                    {
                        dwg.DwgLayout2D = pDicDwgsRenomeados[dwg.DwgLayout2D];
                    }

                    if (pDicDwgsRenomeados.ContainsKey(dwg.DwgLayout3D))
                    {
                        dwg.DwgLayout3D = pDicDwgsRenomeados[dwg.DwgLayout3D];
                    }

                    if (pDicDwgsRenomeados.ContainsKey(dwg.DwgUnifilar))
                    {
                        dwg.DwgUnifilar = pDicDwgsRenomeados[dwg.DwgUnifilar];
                    }
                }
            }
        }

        public List<String> existeBloco(string pDWG, string pDWG2d, string pDWG3d, string pDWGuni, int pNorma)
        {
            return _database.Leitora.existeBloco(pDWG, pDWG2d, pDWG3d, pDWGuni, pNorma);
        }

        public int getMaxLengthDwg()
        {
            return _database.Leitora.getTamanhoColuna("QC_DWG", "BDQC");
        }

        public int getLastKeyComp()
        {
            return _database.Leitora.getUltimoKey("MENU_KEY", "BDMENUS");
        }

        /// <summary>
        /// Components get consecutive keys in the dictionary's enumeration order; for example,
        /// three components with pInicio 100 get 100, 101 and 102. The dictionary is then rebuilt
        /// so each entry sits under its new key.
        /// </summary>
        public void mudaKeyComps(int pInicio)
        {
            List<EComponente> lstComp = new List<EComponente>();
            foreach(EComponente c in dicComponentes.Values)
            {                
                c.Key = pInicio;
                lstComp.Add(c);
                pInicio++;
            }
            // The dictionary is rebuilt only after the loop, because adding or removing entries
            // while enumerating Values would throw InvalidOperationException.
            dicComponentes.Clear();
            foreach(EComponente c in lstComp)
            {
                dicComponentes[c.Key] = c;
            }
        }

        /// <summary>
        /// This applies the same renumbering as mudaKeyComps to the folders, so afterwards
        /// PastaRaiz works only if some folder received key 0.
        /// </summary>
        public void mudaKeyPastas(int pInicio)
        {
            List<EPasta> lstPasta = new List<EPasta>();
            foreach (EPasta p in dicPastas.Values)
            {
                p.Key = pInicio;
                lstPasta.Add(p);
                pInicio++;
            }
            dicPastas.Clear();
            foreach (EPasta p in lstPasta)
            {
                dicPastas[p.Key] = p;
            }
        }

        /// <summary>
        /// Relations are compared with List.Contains. ERelacao does not override Equals, so a
        /// relation is kept only if some component norm entry holds that very object.
        /// </summary>
        public void filtraRelacoes()
        {
            //pegar lista de relacoes ue estão sendo utilizadas
            List<ERelacao> lstRel = new List<ERelacao>();
            foreach(EComponente c in dicComponentes.Values)
            {
                foreach(EComponenteNorma n in c.CompNorma.Values)
                {
                    if (!lstRel.Contains(n.Relacao))
                    {
                        lstRel.Add(n.Relacao);
                    }
                }                
            }

            //retirar do dicionario todas que nao forem iguais as relacao atual
            for (int i = dicRelacaoComp.Count -1; i >= 0;  i--)
			{
			    if(!lstRel.Contains(dicRelacaoComp.ElementAt(i).Value))
                {
                    dicRelacaoComp.Remove(dicRelacaoComp.ElementAt(i).Key);
                }
			}
        }

        /// <summary>
        /// The connection is closed and reopened before the transaction begins, so the transaction
        /// starts on a new connection built by the subclass open().
        /// </summary>
        public void marcaUndoInicio()
        {            
            _database.close();
            _database.open();
            _database.startTransaction();
        }

        public static void copyTo(DirectoryInfo source, DirectoryInfo target)
        {
            // Paths that differ only in letter case return at once, so copying a folder onto
            // itself does nothing.
            if(source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }

            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it’s new directory.
            foreach (FileInfo fi in source.GetFiles())
            {               
                // Files that already exist in the target are overwritten.
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory returns the existing folder if it is already there, and the
                // recursive call copies into it.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                copyTo(diSourceSubDir, nextTargetSubDir);
            }           
        }
        
        /// <summary>
        /// This commits the transaction begun by marcaUndoInicio; when no transaction is open it
        /// does nothing.
        /// </summary>
        public void efetuaModificacoes()
        {            
            _database.commitTransaction();
            
        }

        public string getPastaBlocosNorma(int pNorma)
        {
            // For example, norma 3 gives PathDados followed by \3\BLOCOS\.
            return PathDados + "\\" + pNorma.ToString() + "\\BLOCOS\\";
        }

        public void efetuaUndo()
        {
            _database.rollbackTransaction();
        }

        public bool temCampoMenuLang()
        {
            return _database.Leitora.existeColuna("MENU_KEY_LANG","BDMENUS");
        }

        /// <summary>
        /// Closing first does nothing when the connection is not open, because close checks isOpen.
        /// </summary>
        public void dispose()
        {
            _database.close();
            _database.dispose();            
        }
        #endregion
    }
}
