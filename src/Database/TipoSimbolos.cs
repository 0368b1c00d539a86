/*
 * Selects the symbol group; the CModificadoraDb switches write only for Componentes.
 */
namespace QCImportLib.Database
{
    public enum TipoSimbolos
    {
        Componentes,
        Fios,
        Cabos
    }
}
