/*
 * Reads the installed application's settings either from the Windows registry (CRegistroReg) or
 * from an XML file in the common application data folder (CRegistroXml), and turns them into a
 * CDatabase for the local database. CRegistro opens the vendor's machine-wide registry node when
 * constructed and builds typed settings on the abstract getValue. load must succeed before any
 * setting is read. Both loaders report their failures as QcNotFoundException, and a key missing
 * from the XML file raises XmlIncorrectException.
 */
using System;
using Microsoft.Win32;

namespace QCImportLib
{
    using Database;
    using Exceptions;

    namespace Registro
    {
        public abstract class CRegistro
        {
            private RegistryKey mRegLocalMachine;
            private RegistryKey mNodeQc;

            public CRegistro()
            {
                mRegLocalMachine = Registry.LocalMachine;
                mNodeQc = getNodeQC();
            }

            public string NetworkPath
            {
                get { return getValue("NetworkQC"); }
            }

            public CDatabase.TipoDb DatabaseType
            {
                get { return CDatabase.getType(getValue("Database")); }
            }

            public int LinguagemQC
            {
                get { return Convert.ToInt32(getValue("IdiomaMenuSel")); }
            }

            public int LinguageCorrenteLib
            {
                get
                {
                    string lang = getValue("libLang");
                    // A stored "0" is treated as language 1; any other value is parsed, and
                    // non-numeric text makes Convert.ToInt32 throw FormatException.
                    return lang.Equals("0") ? 1 : Convert.ToInt32(lang);
                }
            }

            public abstract void load();

            protected abstract string getValue(string pStr);

            /// <summary>
            /// An 8-byte pointer means a 64-bit process, which is sent to the Wow6432Node path of
            /// the node to reach the 32-bit registry view.
            /// </summary>
            private bool is64Bits()
            {
                return IntPtr.Size == 8;
            }

            protected string getCurrentVersion()
            {
                return "2022SP0";
            }

            protected RegistryKey getNodeCurrentVersion()
            {
                // Opens the version subkey plus \QC under the vendor node; throws
                // NullReferenceException if that node was not found at construction.
                return mNodeQc.OpenSubKey(getCurrentVersion()+@"\QC");
            }

            private RegistryKey getNodeQC()
            {
                return is64Bits() ? mRegLocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\NORVAREL\QCGcad") : mRegLocalMachine.OpenSubKey(@"SOFTWARE\NORVAREL\QCGcad");
            }



            /// <summary>
            /// LocalDB installations get the default LocalDB instance and a database name made of
            /// "AE" plus the version string, while other types take server and name from settings.
            /// User and password are read in both cases, but only path, name and user are logged.
            /// </summary>
            public CDatabase getDatabaseLocal()
            {
                CDatabase db = CDatabase.databaseFactory(DatabaseType);

                db.Caminho = getValue("NetworkQC");

                if (db.Tipo == CDatabase.TipoDb.LocalDB)
                {
                    db.Servidor = @"(localdb)\MSSQLLocalDB";

                    db.Nome = "AE" + getCurrentVersion();
                }
                else
                {
                    db.Servidor = getValue("DBServer");
                    db.Nome = getValue("DBName");
                }

                db.Usuario = getValue("DBUser");
                db.Senha = getValue("DBPass");

                CLog.getInstance().writeLog(db.Caminho + " * " + db.Nome + " * " + db.Usuario);

                return db;
            }
        }

        public class CRegistroReg : CRegistro
        {
            private RegistryKey _regQc;
            private RegistryKey _regBase;

            public CRegistroReg()
            {
                _regBase = _regQc = null;
            }

            /// <summary>
            /// Succeeds only when both the version node and its DB subkey exist; every other
            /// outcome, exceptions included, ends in QcNotFoundException. Settings are then read
            /// from the version node itself, not from DB.
            /// </summary>
            public override void load()
            {
                try
                {
                    if (Registry.LocalMachine != null)
                    {
                        _regQc = getNodeCurrentVersion();

                        if (_regQc != null)
                        {
                            _regBase = _regQc.OpenSubKey("DB");

                            if (_regBase != null)
                            {
                                return;
                            }
                        }

                    }
                }
                catch (Exception)
                {
                }

                throw new QcNotFoundException();
            }

            protected override string getValue(string pStr)
            {
                // A missing value makes GetValue return null, and ToString then throws
                // NullReferenceException.
                return _regQc.GetValue(pStr).ToString();
            }
        }

        public class CRegistroXml : CRegistro
        {
            private System.Xml.XmlNode mXmlNodeMain;
            private System.Collections.Generic.Dictionary<string, string> mDicNodos;

            public CRegistroXml()
            {
                mXmlNodeMain = null;
                mDicNodos = new System.Collections.Generic.Dictionary<string, string>();
            }

            public override void load()
            {
                try
                {
                    // The file name is AEREG followed by the version string, inside an AE folder
                    // of the common application data directory.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AE\AEREG"+getCurrentVersion()+".xml";

                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

                    doc.Load(path);

                    // A missing registro_ae or local element makes the indexer return null, and
                    // the chained access throws, which is reported as QcNotFoundException.
                    mXmlNodeMain = doc["registro_ae"]["local"];
                }
                catch (Exception)
                {
                    throw new QcNotFoundException();
                }
            }

            /// <summary>
            /// Finds a child of local whose key attribute equals pStrKey (case-sensitive) and
            /// returns its value attribute, caching each hit. Comments are skipped, and a child
            /// without a key attribute throws NullReferenceException. Example: a child with
            /// key="DBName" and value="X" returns "X" for "DBName".
            /// </summary>
            protected override string getValue(string pStrKey)
            {
                //verifica no dictionary se ja nao buscou esse nodo no registro.
                if (mDicNodos.ContainsKey(pStrKey))
                {
                    return mDicNodos[pStrKey];
                }
                //caso contrario faz o parser no node do xml
                else
                {
                    foreach (System.Xml.XmlNode it in mXmlNodeMain.ChildNodes)
                    {
                        if (it.NodeType == System.Xml.XmlNodeType.Comment)
                        {
                            continue;
                        }

                        if (it.Attributes["key"].Value.Equals(pStrKey))
                        {
                            string str = it.Attributes["value"].Value;
                            mDicNodos[pStrKey] = str;
                            return str;
                        }
                    }

                    throw new XmlIncorrectException();
                }
            }
        }
    }
}
