/*
 * Pairs a component used as an accessory with a quantity and a unified-representation flag. The
 * component is fixed at construction, and the importer marks it and its folders when the owning
 * component is marked.
 */
namespace QCImportLib
{
    namespace Entidades
    {
        public class EAcessorio
        {
            EComponente componente;
            int quantidade;
            bool repUnificada;

            public EAcessorio(EComponente pComponente)
            {
                componente = pComponente;
            }

            public EComponente Componente
            {
                get { return componente; }
            }

            public int Quantidade
            {
                get { return quantidade; }
                set { quantidade = value; }
            }

            public bool RepUnificada
            {
                get { return repUnificada; }
                set { repUnificada = value; }
            }
        }
    }
}
