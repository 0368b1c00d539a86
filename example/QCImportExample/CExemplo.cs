/*
 * Runs the import steps one after another from the command line. It reads the installed QC's
 * settings and database, loads the QC library, then reads the package named by the first argument.
 * It prints the package tree and any missing drawings, imports the package and lists the BDMENUS
 * rows the import added. Each step uses objects built by the earlier ones, so the package must be
 * unpacked before its info and database load, and the QC library must be loaded before its norms
 * and last key are read. The exit code is 0 when the import succeeds, 1 when it fails and 2 when
 * the argument is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QCImportLib;
using QCImportLib.Database;
using QCImportLib.Entidades;
using QCImportLib.Exceptions;
using QCImportLib.Registro;

namespace QCImportExample
{
    // Exemplo curto da QCImportLib: faz a parte do assistente de importação, na ordem dele.
    // Uso (Mono): MONO_IOMAP=all xvfb-run -a mono QCImportExample.exe <pacote.zip>
    public static class CExemplo
    {
        public static int Main(string[] pArgs)
        {
            if (pArgs.Length < 1)
            {
                Console.WriteLine("Uso: QCImportExample.exe <pacote.zip>");
                return 2;
            }

            // 1. configurações e banco do QC instalado
            CRegistroXml registro = new CRegistroXml();
            registro.load();
            CDatabase db = registro.getDatabaseLocal();
            Console.WriteLine("QC instalado: " + registro.NetworkPath + " (" + db + ")");

            // 2. biblioteca do QC instalado
            CDatabaseQC qc = new CDatabaseQC(db);
            qc.load();

            // 3. pacote
            CPacote pacote = new CPacote(pArgs[0]);
            pacote.descompact(Path.GetTempPath());
            pacote.loadInfoPackage();
            pacote.loadDatabase();
            Console.WriteLine("Pacote: " + pacote.Name + " | fabricante " + pacote.Manufacturer + " | autor " + pacote.Author);
            Console.WriteLine("  " + pacote.Description);

            // 4. árvore do pacote
            TreeView tv = new TreeView();
            new CMontadoraTree(tv, "").montaTree(pacote.QC, pacote.Description);
            imprimeNos(tv.Nodes, "  ");

            // 5. desenhos sem arquivo na pasta de blocos do pacote
            foreach (EComponente c in pacote.QC.Componentes.Values)
            {
                foreach (KeyValuePair<int, EComponenteNorma> n in c.CompNorma)
                {
                    foreach (string falta in pacote.QC.existeBloco(n.Value.DwgEsquematico, n.Value.DwgLayout2D, n.Value.DwgLayout3D, n.Value.DwgUnifilar, n.Key))
                    {
                        Console.WriteLine("Falta o desenho " + falta + " (" + c.Descricao + ", norma " + n.Key + ")");
                    }
                }
            }

            // 6. importação: normas do pacote levadas às do QC de mesma chave, idioma do QC
            Dictionary<int, int> normas = pacote.QC.Normas.Keys.Where(k => qc.Normas.ContainsKey(k)).ToDictionary(k => k, k => k);
            // Read before the import, so the query below lists only BDMENUS rows whose key is at
            // least this value, that is, rows the import added.
            int primeiraChave = qc.getLastKeyComp();
            int retorno = 0;
            try
            {
                new CImportador(pacote.QC, qc, normas, registro.LinguagemQC).importaPacote();
                Console.WriteLine("Importado. Incluídos em BDMENUS:");
                // CONVERT makes the comparison with the first key numeric rather than textual.
                foreach (DataRow dr in db.executeSelect("SELECT * FROM BDMENUS WHERE CONVERT(INT, MENU_KEY) >= " + primeiraChave).Tables[0].Rows)
                {
                    int chave = Convert.ToInt32(dr["MENU_KEY"]);
                    Console.Write("  " + chave + " (pai " + dr["MENU_NIVEL"] + ") " + dr["MENU_DESCR"]);
                    // A row whose key is also a component key of the package is printed as a
                    // component with its schematic drawings; any other row is printed as a folder.
                    Console.WriteLine(pacote.QC.Componentes.ContainsKey(chave)
                        ? " - componente, desenho " + string.Join(", ", pacote.QC.Componentes[chave].CompNorma.Values.Select(n => n.DwgEsquematico))
                        : " - pasta");
                }
            }
            catch (ImportWizardException e)
            {
                // Only ImportWizardException is caught; any other exception leaves Main after the
                // finally block has disposed package and QC.
                Console.WriteLine("Erro ao importar: " + e.GetType().Name);
                retorno = 1;
            }
            finally
            {
                pacote.dispose();
                qc.dispose();
            }
            return retorno;
        }

        private static void imprimeNos(TreeNodeCollection pNos, string pRecuo)
        {
            foreach (TreeNode no in pNos)
            {
                // Each level of depth adds two spaces of indent, and [x] marks a checked node.
                Console.WriteLine(pRecuo + (no.Checked ? "[x] " : "[ ] ") + no.Text);
                imprimeNos(no.Nodes, pRecuo + "  ");
            }
        }
    }
}
