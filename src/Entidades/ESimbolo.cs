/*
 * Serves as the abstract base for symbol items, adding to EItem an ordered list of property
 * values, a relation, a listing flag and the integer key of a norm.
 */
using System.Collections.Generic;

namespace QCImportLib.Entidades
{
    public abstract class ESimbolo : EItem
    {
        #region Variáveis
        List<EPropriedade> lstPropriedades;
        ERelacao relacao;
        bool insereListagem;
        private int keyNorma;
        #endregion

        public ESimbolo()
        {
            lstPropriedades = new List<EPropriedade>();
        }

        #region Propriedades

        public ERelacao Relacao
        {
            get { return relacao; }
            set { relacao = value; }
        }

        public bool InsereListagem
        {
            get { return insereListagem; }
            set { insereListagem = value; }
        }

        /// <summary>
        /// Norma holds the norm's integer key, not an ENorma object.
        /// </summary>
        public int Norma
        {
            get { return keyNorma; }
            set { keyNorma = value; }
        }

        #endregion

        #region Métodos
        public void addPropriedade(EPropriedade pPropriedade)
        {
            lstPropriedades.Add(pPropriedade);
        }

        public int getPropriedadesCount()
        {
            return lstPropriedades.Count;
        }

        /// <summary>
        /// Properties keep the order of the addPropriedade calls, and an index outside 0 to
        /// getPropriedadesCount() - 1 throws ArgumentOutOfRangeException.
        /// </summary>
        public EPropriedade getPropriedade(int pIndex)
        {
            return lstPropriedades[pIndex];
        }
        #endregion
    }
}
