/*
 * Appends timestamped lines to log.txt inside a folder in the temp path named after the
 * application's product name plus ".tmp". CLog is a lazily created singleton whose constructor
 * creates that folder. Each writeLog call opens the file for append, writes, closes it and ignores
 * any write error.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace QCImportLib
{
    public class CLog
    {
        private static CLog instance;

        private CLog()
        {
            if (!Directory.Exists(caminho))
            {
                Directory.CreateDirectory(caminho);
            }
        }

        public static CLog getInstance()
        {
            if (instance == null)
            {
                instance = new CLog();
            }

            return instance;
        }

        private static string caminho = Path.GetTempPath() + Application.ProductName + ".tmp";
        private static string arquivo = "\\log.txt";

        public void writeLog(string pMsg)
        {
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(caminho + arquivo, true);
                sw.WriteLine(pMsg + " - " + DateTime.Now.ToString());
                sw.Flush();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                
            }
        }
    }
}
