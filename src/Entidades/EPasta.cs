/*
 * Represents a folder node in the item tree. It keeps its child items in insertion order and
 * reports the Pasta type with fixed image indices 0 and 1.
 */
using System.Collections.Generic;

namespace QCImportLib.Entidades
{
    public class EPasta : EItem
    {
        private List<EItem> lstItens;

        public EPasta()
        {
            lstItens = new List<EItem>();
        }

        public override int Imagem
        {
            get { return 0; }
        }

        public override int ImagemExpandido
        {
            get { return 1; }
        }

        public override Tipo Tipo
        {
            get { return Tipo.Pasta; }
        }

        public void addItem(EItem pItem)
        {
            lstItens.Add(pItem);
        }

        public int getItensCount()
        {
            return lstItens.Count;
        }

        /// <summary>
        /// An index outside 0 to getItensCount() - 1 throws ArgumentOutOfRangeException.
        /// </summary>
        public EItem getItem(int pIndex)
        {
            return lstItens[pIndex];
        }

        /// <summary>
        /// This removes the first item equal to pItem and does nothing if none is found;
        /// CDatabaseQC.loadSimbolos uses it to drop a folder that a component replaces.
        /// </summary>
        public void removeItem(EItem pItem)
        {
            lstItens.Remove(pItem);
        }                    

        public void removeItem(int pIndex)
        {
            lstItens.RemoveAt(pIndex);
        }
    }
}
