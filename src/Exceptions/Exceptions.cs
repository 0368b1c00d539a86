/*
 * Lists error kinds as enExceptions values; the enum carries no behavior itself.
 */
namespace QCImportLib.Exceptions
{
    public enum enExceptions
    {
        QCNotFound,
        GeneralError,
        InvalidPackage,
        XmlInvalid,
        InvalidDatabase,
        NoMDBProvider,
        MdbNotFound
    }
}
