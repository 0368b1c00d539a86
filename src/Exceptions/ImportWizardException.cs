/*
 * Exception hierarchy in which each subclass only fixes an enExceptions code on
 * ImportWizardException, and the parameterless base constructor uses GeneralError. Codes are
 * shared: InvalidPackageException, PackageNotLoadedException and UnableUnzipFileException all give
 * InvalidPackage; QcNotFoundException and RegistryNotLoadedException give QCNotFound;
 * LanguageXmlNotFoundException and XmlIncorrectException give XmlInvalid. Code reading only Tipo
 * therefore cannot tell those pairs and triples apart.
 */
using System;

namespace QCImportLib
{
    namespace Exceptions
    {
        public class ImportWizardException : Exception
        {
            public enExceptions tipo;

            public enExceptions Tipo
            {
                get { return tipo; }
            }

            /// <summary>
            /// No message is passed to Exception, so Message is the default text and Tipo is the
            /// only detail carried.
            /// </summary>
            public ImportWizardException(enExceptions pTipo)
            {
                tipo = pTipo;
            }

            public ImportWizardException()
            {
                tipo = enExceptions.GeneralError;
            }
        }

        public class InvalidDatabaseException : ImportWizardException
        {
            public InvalidDatabaseException()
                : base(enExceptions.InvalidDatabase)
            {

            }
        }

        public class InvalidPackageException : ImportWizardException
        {
            public InvalidPackageException()
                : base(enExceptions.InvalidPackage)
            {

            }
        }

        public class LanguageXmlNotFoundException : ImportWizardException
        {
            public LanguageXmlNotFoundException()
                : base(enExceptions.XmlInvalid)
            {

            }
        }

        public class MDBFileNotExists : ImportWizardException
        {
            public MDBFileNotExists()
                : base(enExceptions.MdbNotFound)
            {

            }
        }

        /// <summary>
        /// Thrown by CImportador.importaPacote after rollback, reporting InvalidPackage rather than
        /// a separate import code.
        /// </summary>
        public class PackageNotLoadedException : ImportWizardException
        {
            public PackageNotLoadedException()
                : base(enExceptions.InvalidPackage)
            {

            }
        }

        public class QcNoMDBProvider : ImportWizardException
        {
            public QcNoMDBProvider()
                : base(enExceptions.NoMDBProvider)
            {

            }
        }

        public class QcNotFoundException : ImportWizardException
        {
            public QcNotFoundException()
                : base(enExceptions.QCNotFound)
            {

            }
        }

        public class RegistryNotLoadedException : ImportWizardException
        {
            public RegistryNotLoadedException()
                : base(enExceptions.QCNotFound)
            {

            }
        }

        public class UnableUnzipFileException : ImportWizardException
        {
            public UnableUnzipFileException()
                : base(enExceptions.InvalidPackage)
            {
            }
        }

        public class XmlIncorrectException : ImportWizardException
        {
            public XmlIncorrectException()
                : base(enExceptions.XmlInvalid)
            {

            }
        }
    }
}
