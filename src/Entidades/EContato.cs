/*
 * Contact entry tying a base component to the component that owns the contact (Pai), with a
 * connection string. This Pai is an EComponente and separate from the folder parent EItem.Pai. The
 * importer marks the base component and its folders when the owning component is marked.
 */
namespace QCImportLib
{
    namespace Entidades
    {
        public class EContato
        {
            string ligacao;
            EComponente componenteBase;
            EComponente pai;

            public EContato(EComponente pComponenteBase)
            {
                componenteBase = pComponenteBase;
            }

            public string Ligacao
            {
                get { return ligacao; }
                set { ligacao = value; }
            }

            public EComponente ComponenteBase
            {
                get { return componenteBase; }
                set { componenteBase = value; }
            }

            public EComponente Pai
            {
                get { return pai; }
                set { pai = value; }
            }

        }
    }
}
