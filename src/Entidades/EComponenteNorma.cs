/*
 * Per-norm variant of a component's settings: the same symbol flags and four drawing names as
 * EComponente, plus a relation, a listing flag and the norm key it applies to. Drawing names
 * default to empty strings, while the relation defaults to null and the norm key to 0.
 */
namespace QCImportLib
{
    namespace Entidades
    {
        public class EComponenteNorma
        {
            bool previnirTagsIguais;
            double tamSecao;
            bool blocoComposto;
            bool rotacionarAtts;
            bool equipotente;
            bool insereListagem;
            /// <summary>
            /// Overwritten through Norma by the importer with the target norm key from the chosen
            /// norm map; entries whose norm is not in the map keep the pack value.
            /// </summary>
            int keyNorma;
            TipoComponente tipoComponente;
            /// <summary>
            /// If this is the same object as a pack relation matched in consisteRelacoesComps, it
            /// carries that relation's target key.
            /// </summary>
            ERelacao relacao;
            string dwgEsquematico;
            string dwgLayout2D;
            string dwgLayout3D;
            string dwgUnifilar;
 
            public EComponenteNorma()
            {
                dwgEsquematico = "";
                dwgLayout2D = "";
                dwgLayout3D = "";
                dwgUnifilar = "";
            }

            public ERelacao Relacao
            {
                get { return relacao; }
                set { relacao = value; }
            }

            public bool PrevineTagsIguais
            {
                get { return previnirTagsIguais; }
                set { previnirTagsIguais = value; }
            }

            public double TamanhoSecao
            {
                get { return tamSecao; }
                set { tamSecao = value; }
            }

            public bool BlocoComposto
            {
                get { return blocoComposto; }
                set { blocoComposto = value; }
            }

            public bool Equipotente
            {
                get { return equipotente; }
                set { equipotente = value; }
            }

            public TipoComponente TipoComponente
            {
                get { return tipoComponente; }
                set { tipoComponente = value; }
            }

            public string DwgEsquematico
            {
                get { return dwgEsquematico; }
                set { dwgEsquematico = value; }
            }

            public string DwgLayout2D
            {
                get { return dwgLayout2D; }
                set { dwgLayout2D = value; }
            }

            public string DwgLayout3D
            {
                get { return dwgLayout3D; }
                set { dwgLayout3D = value; }
            }

            public string DwgUnifilar
            {
                get { return dwgUnifilar; }
                set { dwgUnifilar = value; }
            }

            public bool RotacionarAtributos
            {
                get { return rotacionarAtts; }
                set { rotacionarAtts = value; }
            }

            public bool InsereListagem
            {
                get { return insereListagem; }
                set { insereListagem = value; }
            }

            public int Norma
            {
                get { return keyNorma; }
                set { keyNorma = value; }
            }
        }
    }
}
