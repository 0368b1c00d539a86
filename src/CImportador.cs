/*
 * Merges an unpacked package database into a target database in phases, each wrapped in undo
 * marks. Description widths, component properties and relations are reconciled first. Then the
 * items to import are marked, folders and components are rekeyed and created, and drawing files
 * are renamed and copied per norm. CImportador keeps both databases, the pack-to-target norm map
 * and the chosen language for the whole run, and importaPacote is its only public method, running
 * the steps in a fixed order. Pack-side entities are changed in place (keys, norm numbers, Marcado
 * flags, drawing names) before the target's Modificadora writes them, and any exception rolls the
 * target back and surfaces as PackageNotLoadedException.
 */
using System;
using System.IO;
using System.Text;

namespace QCImportLib
{
    using Database;
    using Entidades;
    using Exceptions;
    using System.Collections.Generic;

    public class CImportador
    {
        /// <summary>
        /// Source of folders, components, properties, relations and drawings; its entities are
        /// rewritten in place during the import.
        /// </summary>
        private CDatabaseQC _databasePack;
        /// <summary>
        /// Database that receives the import; its writes go through Modificadora, bracketed by
        /// marcaUndoInicio/efetuaModificacoes pairs.
        /// </summary>
        private CDatabaseQC _databaseTarget;
        /// <summary>
        /// Maps a norm key in the package to a norm key in the target; component norm entries whose
        /// key is not here keep their Norma, and their drawing folders are not copied.
        /// </summary>
        private Dictionary<int, int> _normasEscolhidas;
        /// <summary>
        /// Language key handed to folder and component creation.
        /// </summary>
        private int _langEscolhida;

        public CImportador(CDatabaseQC pDatabasePack, CDatabaseQC pDatabaseTarget, Dictionary<int, int> pNormasEscolhidas, int pLinguagemEscolhida)
        {
            _databasePack = pDatabasePack;
            _databaseTarget = pDatabaseTarget;
            _normasEscolhidas = pNormasEscolhidas;
            _langEscolhida = pLinguagemEscolhida;
        }

        /// <summary>
        /// Relations are reconciled before components are created, so matched pack relations
        /// already carry target keys by then. renomeiaDwgs runs inside consisteComponentes before
        /// the copy loop, so the files copied are the renamed ones.
        /// </summary>
        public void importaPacote()
        {
            try
            {
                //mantenho undo aberto para essa operacao, senão nao conseguia desfazer alteraçoes no banco
                _databaseTarget.marcaUndoInicio();
                // Each phase gets its own marcaUndoInicio/efetuaModificacoes pair, and column
                // widths are widened before anything longer is inserted.
                redimensionaDescricoes();
                _databaseTarget.efetuaModificacoes();

                _databaseTarget.marcaUndoInicio();
                consistePropriedadesComps();
                _databaseTarget.efetuaModificacoes();

                _databaseTarget.marcaUndoInicio();
                consisteRelacoesComps();
                _databaseTarget.efetuaModificacoes();

                _databaseTarget.marcaUndoInicio();
                // Propagates the selection from each marked component. Its norm entries are
                // renumbered to target norms, and its folder ancestors, accessory components and
                // contact base components (with their ancestors) are marked, so they are created
                // with it.
                foreach(EComponente comp in _databasePack.Componentes.Values)
                {
                    if (comp.Marcado)
                    {
                        foreach(int keynormaComponente in comp.CompNorma.Keys)
                        {
                            EComponenteNorma compNorma = comp.CompNorma[keynormaComponente];
                            if (_normasEscolhidas.ContainsKey(keynormaComponente))
                            {
                                // Only the Norma value changes; the CompNorma dictionary keys stay
                                // the pack's norm keys. Example: with map {1→3}, the entry under
                                // key 1 gets Norma 3 and the entry under key 2 is left as is.
                                compNorma.Norma = _normasEscolhidas[keynormaComponente];
                            }
                        }

                        //consiste pasta pai e mãe
                        checkItemParent(comp);
                        
                        for(int i = 0; i < comp.getAcessoriosCount(); i++)
                        {
                            EAcessorio acessorio = comp.getAcessorio(i);
                            acessorio.Componente.Marcado = true;
                            checkItemParent(acessorio.Componente);
                        }

                        for (int i = 0; i < comp.getContatosCount(); i++)
                        {
                            EContato contato = comp.getContato(i);
                            contato.ComponenteBase.Marcado = true;
                            checkItemParent(contato.ComponenteBase);
                        }
                    }
                }
                // Must follow the marking loop, because consisteComponentes picks components by
                // Marcado and the folder marks set above live on the same pack entities passed to
                // criarPastas.
                consistePastas();

                consisteComponentes();

                //copia arquivos dwgs para as suas respectivas normas
                foreach(int keynorma in _normasEscolhidas.Keys)
                {
                    // Copies from the package's PathDados\<pack norm>\BLOCOS\ to the target's
                    // PathDados\<target norm>\BLOCOS\; with map {1→3} the files of ...\1\BLOCOS\
                    // go to ...\3\BLOCOS\.
                    DirectoryInfo diDwgsNorma = new DirectoryInfo(_databasePack.PathDados +@"\"+ keynorma.ToString() + @"\BLOCOS\");
                    
                    if (diDwgsNorma.Exists)
                    {
                        // CreateDirectory does nothing when the folder already exists.
                        Directory.CreateDirectory(_databaseTarget.PathDados + @"\" + _normasEscolhidas[keynorma] + @"\BLOCOS\");
                        FileInfo[] fiDwgsNorma = diDwgsNorma.GetFiles("*.dwg");
                        foreach (FileInfo fi in fiDwgsNorma)
                        {
                            // CopyTo without overwrite throws IOException if the target already
                            // has that file name, which lands in the catch and undoes the import;
                            // pack files whose names matched target files were renamed earlier by
                            // renomeiaDwgs.
                            fi.CopyTo(_databaseTarget.PathDados + @"\" + _normasEscolhidas[keynorma] + @"\BLOCOS\" + fi.Name);
                        }
                    }
                }               

                //salva alterações
                _databaseTarget.efetuaModificacoes();
                
            }
            catch (Exception e)
            {
                // Message and stack trace are logged here because the exception thrown below
                // carries only a type code.
                CLog.getInstance().writeLog("Erro ao importar." + e.Message);
                CLog.getInstance().writeLog("Erro ao importar. Stack Trace: " + e.StackTrace);

                //efetua UNDO de todas as importacoes
                _databaseTarget.efetuaUndo();

                // The original exception is not attached, so callers only see the InvalidPackage
                // code.
                throw new PackageNotLoadedException();
            }

            CLog.getInstance().writeLog("Importado com sucesso!");
        }

        private void redimensionaDescricoes()
        {
            // The bare throw keeps the original stack trace for the log written in importaPacote.
            try
            {
                _databaseTarget.Modificadora.redimensionaDescricoes();
            }
            catch
            {
                //nao conseguiu redimensionar, externo sera necessário realizar undo nas operacoes
                throw;
            }
            
        }

        /// <summary>
        /// The menu language column is ensured before criarPastas writes folders using
        /// _langEscolhida.
        /// </summary>
        private void consistePastas()
        {
            //consiste key de pastas. Estamos importando os componentes no mesmo banco de dados com outras pastas
            //ou seja, as keys das pastas podem ser iguais as de outras pastas existentes. Por isso comparamos as keys de
            //pasta com a key de componente. Se existe um componente que possui mesmo numero de key de pasta no pacote a ser
            //importado, mudamos a key da pasta. A funçao abaixo faz isso.
            checkTabelaBDMenus();
            consisteKeyPastas();

            //cria a pasta no banco de dados
            _databaseTarget.Modificadora.criarPastas(_databasePack.Pastas, _langEscolhida);            
        }

        /// <summary>
        /// Adds the per-language menu key column only when the target lacks it, so a second import
        /// does not try to add it again.
        /// </summary>
        private void checkTabelaBDMenus()
        {
            if (!_databaseTarget.temCampoMenuLang())
            {
                _databaseTarget.Modificadora.criarMenuKeyLang();
            }
        }

        /// <summary>
        /// Keys are shifted and drawings renamed before criarComponentes, so components are
        /// inserted with non-clashing keys and with the new drawing names already applied through
        /// trocaNomesDwgComps.
        /// </summary>
        private void consisteComponentes()
        {
            consisteKeyComps();
            renomeiaDwgs();

            //metodo abaixo somente cria os componentes marcados na tree view
            List<EComponente> lstComponentesPack = new List<EComponente>();

            foreach (EComponente comp in _databasePack.Componentes.Values)
            {
                if (comp.Marcado)
                {
                    lstComponentesPack.Add(comp);
                }
            }

            _databaseTarget.Modificadora.criarComponentes(lstComponentesPack, _langEscolhida);

        }
               
        /// <summary>
        /// Walks up the Pai chain recursively, marking every ancestor until an item with a null
        /// Pai. Example: a component inside A\B gets B and then A marked. Ancestors that are
        /// already marked are visited again.
        /// </summary>
        private void checkItemParent(EItem pItem)
        {
            if (pItem.Pai != null)
            {
                pItem.Pai.Marcado = true;
                checkItemParent(pItem.Pai);
            }
        }

        private void consisteKeyComps()
        {
            //faz com que os componentes do pacote coloquem os seus indices de componente a partir do último componente do banco de dados de destino +1
            //garante que não vai sobreescrever componentes existentes
            _databasePack.mudaKeyComps(_databaseTarget.getLastKeyComp() + 1);
        }

        private void consisteKeyPastas()
        {
            //faz com que as pastas do pacote coloquem os seus indices a partir do último componente do banco de dados de destino +1
            _databasePack.mudaKeyPastas(_databaseTarget.getLastKeyComp() + 1);
        }

        /// <summary>
        /// Runs for each chosen norm whose drawing folder exists on both sides. Package drawings
        /// are renamed when their names match a target drawing, or when they are longer than the
        /// target's maximum drawing name length (except Z_QC_ blocks). The pack database then
        /// applies the rename map to its components. Files are renamed inside the package folder,
        /// which is what the copy loop in importaPacote reads later.
        /// </summary>
        private void renomeiaDwgs()
        {
            foreach (int keynorma in _normasEscolhidas.Keys)
            {
                DirectoryInfo diDwgsPackage = new DirectoryInfo(_databasePack.PathDados + @"\" + keynorma.ToString() + @"\BLOCOS\");
                DirectoryInfo diDwgsTarget = new DirectoryInfo(_databaseTarget.PathDados + @"\" + _normasEscolhidas[keynorma] + @"\BLOCOS\");
                if (diDwgsTarget.Exists)
                {
                    if (diDwgsPackage.Exists)
                    {
                        FileInfo[] fiDwgsPackage = diDwgsPackage.GetFiles("*.dwg");
                        FileInfo[] fiDwgsTarget = diDwgsTarget.GetFiles("*.dwg");

                        // Keys are uppercase base names without extension. A non-Z_QC_ drawing
                        // renamed X→Y also adds Z_QC_X→Z_QC_Y, so its Z_QC_ variant is in the map
                        // passed to trocaNomesDwgComps.
                        Dictionary<string, string> dicDwgsRenomeados = new Dictionary<string, string>();

                        int maxCaracteres = _databaseTarget.getMaxLengthDwg();

                        foreach (FileInfo fiFileNamePackage in fiDwgsPackage)
                        {
                            // Names are compared uppercased with ".DWG" removed, so bomba.dwg and
                            // BOMBA.DWG count as equal.
                            string nameFilePackage = fiFileNamePackage.Name.ToUpper().Replace(".DWG", "");

                            foreach (FileInfo fiTarget in fiDwgsTarget)
                            {
                                string nameFileTarget = fiTarget.Name.ToUpper().Replace(".DWG", "");

                                // A rename is triggered by an exact match with a target drawing
                                // or, for non-Z_QC_ names, a length over maxCaracteres; either way
                                // the inner loop stops at the first hit.
                                if (nameFilePackage.Equals(nameFileTarget) ||
                                    (!nameFilePackage.StartsWith("Z_QC_") && nameFilePackage.Length > maxCaracteres))
                                {
                                    // A name already mapped, such as a Z_QC_ variant added for an
                                    // earlier drawing, is not renamed again.
                                    if (dicDwgsRenomeados.ContainsKey(nameFilePackage))
                                    {
                                        break;
                                    }
                                    string nameNewDwg = geraNovoNome2(nameFilePackage, fiDwgsTarget, dicDwgsRenomeados, maxCaracteres);

                                    dicDwgsRenomeados[nameFilePackage] = nameNewDwg;
                                    //se nao for bloco do qc
                                    if (!nameFilePackage.StartsWith("Z_QC_"))
                                    {
                                        dicDwgsRenomeados["Z_QC_" + nameFilePackage] = "Z_QC_" + nameNewDwg;
                                    }
                                    break;
                                }
                            }
                        }

                        foreach (FileInfo fi in fiDwgsPackage)
                        {
                            try
                            {
                                // Every package drawing is moved, renamed or not: its name becomes
                                // the mapped name or its own base name, lowercased, with ".dwg"
                                // appended. Example: BOMBA.DWG mapped to BOMqwert becomes
                                // bomqwert.dwg.
                                string pathDestino = diDwgsPackage.FullName + @"\" + (dicDwgsRenomeados.ContainsKey(fi.Name.ToUpper().Replace(".DWG", "")) ? dicDwgsRenomeados[fi.Name.ToUpper().Replace(".DWG", "")] : fi.Name.ToUpper().Replace(".DWG", "")).ToLower();
                                fi.MoveTo(pathDestino.Insert(pathDestino.Length, ".dwg"));
                            }
                            catch
                            {
                                //nao renomeou o arquivo: os componentes ficam com o nome antigo
                                dicDwgsRenomeados.Remove(fi.Name.ToUpper().Replace(".DWG", ""));
                            }
                        }

                        // Entries removed after a failed move are not applied to the components.
                        _databasePack.trocaNomesDwgComps(dicDwgsRenomeados);                        
                    }
                }
            }
        }

        /// <summary>
        /// Builds a name that differs from every target drawing and every name already handed out.
        /// The base is cut to maxCaracteres-5 characters and five random lowercase letters are
        /// appended. Example: max 8 and "MOTOR_TRIF" give "MOT" + "kqzse" = "MOTkqzse". On a clash
        /// the loop appends five more letters to that candidate. A maxCaracteres below 5 makes the
        /// Substring length negative, which throws.
        /// </summary>
        private string geraNovoNome2(string nameFilePackage, FileInfo[] fiDwgsTarget, Dictionary<string, string> dicDwgsRenomeados, int maxCaracteres)
        {
            bool achouDwgIgual = true;

            //o nome novo (nome + 5 letras) cabe em maxCaracteres
            string nameNewDwg = nameFilePackage.Substring(0, Math.Min(nameFilePackage.Length, maxCaracteres - 5));

            while (achouDwgIgual)
            {
                nameNewDwg += geraCodigoAleatorio();
                
                if (fiDwgsTarget != null)
                {
                    // ContainsValue compares case-sensitively with names already generated, while
                    // the target check below compares uppercased names.
                    achouDwgIgual = dicDwgsRenomeados.ContainsValue(nameNewDwg);

                    if (!achouDwgIgual)
                    {
                        foreach (FileInfo fiTarget in fiDwgsTarget)
                        {
                            string nameTarget = fiTarget.Name.ToUpper().Replace(".DWG", "");

                            if (nameTarget.Equals(nameNewDwg.ToUpper()))
                            {
                                achouDwgIgual = true;
                                break;
                            }
                        }
                    }
                }
            }

            return nameNewDwg;
        }

        private string geraCodigoAleatorio()
        {
            string codigo = "";
            Random rd = new Random();
            char c;
            for (int i = 0; i <= 4; i++)
            {
                // Next(97, 123) returns codes 97 to 122, 'a' to 'z'; the loop runs five times (i =
                // 0..4).
                c = (char)rd.Next(97, 123);
                codigo += c.ToString();
            }

            return codigo;
        }

        /// <summary>
        /// Sequential naming: trims the name, appends a zero-padded counter and recurses with the
        /// next counter while the result clashes. Example: "ABCDEFGHIJ" with max 8 and counter 5
        /// cuts 2 + 4 = 6 characters to "ABCD", pads with "000" and gives "ABCD0005".
        /// </summary>
        private string geraNovoNome(string pNome, FileInfo[] fiFiles, Dictionary<string, string> pDicRenomeados, int pMaxLength, int pNumSeq)
        {
            //verifica se string do nome atual do dwg tem o tamanho da string random a ser criada
            if (pNome.Length > 6)
            {
                //diminui titulo do dwg de acordo
                pNome = pNome.Substring(0, pNome.Length - ((pNome.Length - pMaxLength > 0 ? pNome.Length - pMaxLength : 0) + 4));
            }

            //cria um sequencial, ex: 00001, 00002, 00044, 00999
            int num = 10;
            string numstr = pNumSeq.ToString();
            string zeros = "";
            // Adds one zero for each of 10, 100 and 1000 that the counter is below: 5 gives 0005,
            // 44 gives 0044, 999 gives 0999, and 1000 or more gets no padding.
            while (num <= 1000)
            {
                zeros += (pNumSeq < num ? "0" : "");
                num = num * 10;
            }

            //cria o random anexando o sequencial, ex: nomebaseDwg000001
            pNome = pNome + zeros + numstr;
                        
            bool renomeado = false;
            if (fiFiles != null)
            {
                //verifica se ja nao existe um dwg na pasta com esse nome
                renomeado = pDicRenomeados.ContainsValue(pNome);
                if (!renomeado)
                {
                    foreach (FileInfo fi in fiFiles)
                    {
                        if (fi.Name.ToUpper().Replace(".DWG", "").Equals(pNome.ToUpper()))
                        {
                            renomeado = true;
                            break;
                        }
                    }
                }
            }
            
            if (renomeado)
            {
                // The recursion receives the already suffixed candidate, so the trim and a new
                // counter are applied on top of it.
                return geraNovoNome(pNome, fiFiles, pDicRenomeados, pMaxLength, ++pNumSeq);
            }

            return pNome;
        }

        /// <summary>
        /// Returns size random letters: floor(26 × [0,1) + 65) falls in 65..90, 'A' to 'Z',
        /// lowercased when lowerCase is set.
        /// </summary>
        private String geraNovoNome(int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            char ch;
            for (int i = 0; i < size; i++)
            {
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26.0 * random.NextDouble() + 65.0)));
                builder.Append(ch);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }

        /// <summary>
        /// Table dictionary sizes are adjusted first. Pack properties missing from the target
        /// (matched by Campo) are created, and those whose Tamanho exceeds the target's are
        /// widened; same-size or smaller ones are left alone. Example: target 20 and pack 40 is
        /// modified, while pack 10 is ignored.
        /// </summary>
        private void consistePropriedadesComps()
        {
            _databaseTarget.Modificadora.modificaTamanhoTabelaBDDIC();

            List<EPropriedadeModelo> lstPropsCriar = new List<EPropriedadeModelo>();
            List<EPropriedadeModelo> lstPropsModificar = new List<EPropriedadeModelo>();

            foreach (EPropriedadeModelo epm in _databasePack.Propriedades.Values)
            {
                if (!_databaseTarget.Propriedades.ContainsKey(epm.Campo))
                {
                    lstPropsCriar.Add(epm);
                }
                else if (epm.Tamanho > _databaseTarget.Propriedades[epm.Campo].Tamanho)
                {
                    lstPropsModificar.Add(epm);
                }
            }

            _databaseTarget.Modificadora.criarPropriedades(lstPropsCriar, TipoSimbolos.Componentes);
            _databaseTarget.Modificadora.modificarPropriedades(lstPropsModificar, TipoSimbolos.Componentes);
        }

        private void consisteRelacoesComps()
        {
            // filtraRelacoes runs first, so only the relations it leaves in Relacoes are compared.
            _databasePack.filtraRelacoes();

            //metodo abaixo somente cria as relacoes marcados na tree view
            List<ERelacao> lstRelacoesParaCriar = new List<ERelacao>();

            foreach (ERelacao eRelacaoPack in _databasePack.Relacoes.Values)
            {
                bool ehRelacaoDiferente = true;

                foreach(ERelacao eRelacaoTarget in _databaseTarget.Relacoes.Values)
                {
                    // Relations match only when description, digits, increment, suffix and prefix
                    // are all equal, with ordinal case-sensitive string comparison; Key is not
                    // compared.
                    if (eRelacaoPack.Descricao.Equals(eRelacaoTarget.Descricao) &&
                        eRelacaoPack.Digitos == eRelacaoTarget.Digitos &&
                        eRelacaoPack.Incremento == eRelacaoTarget.Incremento &&
                        eRelacaoPack.Posfix.Equals(eRelacaoTarget.Posfix) &&
                        eRelacaoPack.Prefix.Equals(eRelacaoTarget.Prefix))
                    {
                        // A matched pack relation takes the target's key and is not created, so
                        // the target keeps a single copy.
                        eRelacaoPack.Key = eRelacaoTarget.Key;
                        ehRelacaoDiferente = false;
                        break;
                    }
                }

                if (ehRelacaoDiferente)
                {
                    lstRelacoesParaCriar.Add(eRelacaoPack);
                }

            }

            _databaseTarget.Modificadora.criarRelacoes(lstRelacoesParaCriar, TipoSimbolos.Componentes);
        }
    }
}
