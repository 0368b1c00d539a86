/*
 * Component entity with symbol settings, the drawing names of four views, accessory and contact
 * lists, and per-norm settings keyed by norm key. Drawing names start as empty strings and the
 * three collections start empty, so a new instance has none of them null. The importer reads the
 * accessory and contact lists by index to mark linked components, and renumbers the Norma of each
 * CompNorma entry.
 */
using System.Collections.Generic;

namespace QCImportLib
{
    namespace Entidades
    {
        public class EComponente : ESimbolo
        {
            bool previnirTagsIguais;
            double tamSecao;
            bool blocoComposto;
            bool rotacionarAtts;
            bool equipotente;
            TipoComponente tipoComponente;
            string dwgEsquematico;
            string dwgLayout2D;
            string dwgLayout3D;
            string dwgUnifilar;
            List<EAcessorio> lstAcessorios;
            List<EContato> lstContatos;
            /// <summary>
            /// Keyed by the pack norm key; the importer changes the values' Norma but not the keys.
            /// </summary>
            Dictionary<int, EComponenteNorma> dicCompNorma;

            public Dictionary<int, EComponenteNorma> CompNorma
            {
                get { return dicCompNorma; }
            }

            public EComponente()
            {
                dwgEsquematico = "";
                dwgLayout2D = "";
                dwgLayout3D = "";
                dwgUnifilar = "";

                lstAcessorios = new List<EAcessorio>();
                lstContatos = new List<EContato>();
                dicCompNorma = new Dictionary<int, EComponenteNorma>();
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

            /// <summary>
            /// Never Pasta, so CMontadoraTree inserts components as leaves.
            /// </summary>
            public override Tipo Tipo
            {
                get { return Tipo.Componente; }
            }

            /// <summary>
            /// Image index 2 serves as both the normal and selected image of component nodes in the
            /// tree; ImagemExpandido returns the same index.
            /// </summary>
            public override int Imagem
            {
                get { return 2; }
            }

            public override int ImagemExpandido
            {
                get { return 2; }
            }


            public void addAcessorio(EAcessorio pAcessorio)
            {
                lstAcessorios.Add(pAcessorio);
            }

            public EAcessorio getAcessorio(int pIndex)
            {
                // Indexes outside 0..getAcessoriosCount()-1 throw ArgumentOutOfRangeException from
                // the list.
                return lstAcessorios[pIndex];
            }

            public int getAcessoriosCount()
            {
                return lstAcessorios.Count;
            }

            public void addContato(EContato pContato)
            {
                lstContatos.Add(pContato);
            }

            public EContato getContato(int pIndex)
            {
                // Same index rule as getAcessorio, bounded by getContatosCount().
                return lstContatos[pIndex];
            }

            public int getContatosCount()
            {
                return lstContatos.Count;
            }
        }
    }
}
