/*
 * Enumerations for item kind and component kind. TipoComponente starts at Outro = 1 and each
 * following member counts up by one, so Contator is 2; insereBdTipoComp stores that number.
 */
namespace QCImportLib.Entidades
{
    public enum Tipo
    {
        Pasta,
        Componente
    };

    public enum TipoComponente
    {
        Outro=1,
        Contator,
        ContatoNA,
        ContatoNF,
        Borne,
        BlocoRaiz,
        ContatoBT,
        Botao,
        ChaveComu,
        Drive,
        EnderecoIO,
        Disjuntor,
        Fusivel,
        Rele,
        Seccionadora,
        Sinalizacao,
        ContatoNAF,
        Composto,
        Calha,
        Trilho,
        Conector,
        Pino,
        Acessorio,
        ContatoBOR,
        Barramento,
        Transition
    }
}
