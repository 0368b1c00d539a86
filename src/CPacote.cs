/*
 * Handles one package archive: it extracts the archive into a fresh folder, reads name,
 * manufacturer, author and description from descr.xml, opens the extracted data as an XML-type
 * database, and deletes everything on dispose. Calls go in the order descompact, then
 * loadInfoPackage and loadDatabase, then dispose, because the later methods use _pathPackage set
 * by descompact. Failures surface as UnableUnzipFileException or InvalidPackageException, and the
 * original exception is dropped.
 */
using System;
using System.Data.OleDb;

namespace QCImportLib
{
    using Exceptions;
    using System.IO;
    using System.Xml;
    using Database;
    using Ionic.Zip;
    using System.Text;

    public class CPacote
    {
        private string _name;
        private string _manufacturer;
        private string _author;
        private string _description;

        private string _pathOriginal;
        private string _pathPackage;
        private CDatabaseQC _packQc;

        public CPacote(string pPath, string pHash = null)
        {
            _pathOriginal = pPath;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Manufacturer
        {
            get { return _manufacturer; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Author
        {
            get { return _author; }
        }

        public CDatabaseQC QC
        {
            get { return _packQc; }
        }

        public void descompact(string pPath)
        {
            try
            {
                // The folder name is pPath followed directly by a new GUID with no separator in
                // between, so each extraction gets its own folder.
                _pathPackage = pPath + Guid.NewGuid().ToString();

                if (Directory.Exists(_pathPackage))
                    Directory.Delete(_pathPackage, true);

                Directory.CreateDirectory(_pathPackage);

                using (ZipFile zip = ZipFile.Read(_pathOriginal))
                {
                    // The trailing separator stops the prefix test from accepting a sibling such
                    // as C:\tmp\pkgX when the base is C:\tmp\pkg.
                    string baseDir = Path.GetFullPath(_pathPackage).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    foreach (ZipEntry entry in zip)
                    {
                        string destino = Path.GetFullPath(Path.Combine(baseDir, entry.FileName));
                        // Every entry is checked before extraction starts, so one entry like
                        // ..\x.dwg rejects the whole archive and no entry is extracted.
                        if (!destino.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new UnableUnzipFileException();
                        }
                    }

                    zip.ExtractAll(_pathPackage, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception)
            {
                throw new UnableUnzipFileException();
            }
        }

        public void loadInfoPackage()
        {
            try
            {
                using (StreamReader sr = new StreamReader(_pathPackage + @"\descr.xml", Encoding.GetEncoding("UTF-8")))
                { 
                                 
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external entities and DTDs referenced by descr.xml are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.Load(sr);

                    foreach (XmlNode childNode in doc.ChildNodes)
                    {
                        if (childNode.LastChild != null)
                        {
                            XmlNodeList nodes;
                            // Accepts two layouts. If the root's last child is a package element,
                            // tags are read from the root's first child; otherwise they are read
                            // from the root itself. A missing tag leaves its property null, and a
                            // repeated tag keeps the last value.
                            if (childNode.LastChild.Name == "package")
                            {
                                nodes = childNode.ChildNodes[0].ChildNodes;
                            }
                            else
                            {
                                nodes = childNode.ChildNodes;
                            }

                            foreach (XmlNode grandChild in nodes)
                            {
                                if (grandChild.Name == "name")
                                {
                                    _name = grandChild.InnerText;
                                }
                                if (grandChild.Name == "manufacturer")
                                {
                                    _manufacturer = grandChild.InnerText;
                                }
                                if (grandChild.Name == "author")
                                {
                                    _author = grandChild.InnerText;
                                }
                                if (grandChild.Name == "description")
                                {
                                    _description = grandChild.InnerText;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new InvalidPackageException();
            }

        }

        public void loadDatabase()
        {
            try
            {   
                CDatabase db = getPackageDatabase();

                _packQc = new CDatabaseQC(db);
                _packQc.load();
            }
            catch (Exception)
            {
                throw new InvalidPackageException();
            }
        }

        private CDatabase getPackageDatabase()
        {
            // Name, user and password are blank because the XML database is addressed by its
            // folder alone.
            CDatabase db = CDatabase.databaseFactory(CDatabase.TipoDb.XML);
            db.Caminho = _pathPackage;
            db.Nome = string.Empty;
            db.Usuario = string.Empty;
            db.Senha = string.Empty;
            return db;
        }

        /// <summary>
        /// Expects descompact to have run; the extraction folder is deleted with all its contents.
        /// </summary>
        public void dispose()
        {
            if (_packQc != null)
            {
                _packQc.dispose();
            }

            if (!_pathPackage.Equals(string.Empty))
            {

                Directory.Delete(_pathPackage, true);

            }

        }
    }
}
