/*
 * Abstract base for folder and component tree items, holding a key, description, parent link,
 * WinForms node and the Marcado flag that decides what the importer creates. Each item starts with
 * its own empty TreeNode, which CMontadoraTree replaces with the node it adds to the view. The
 * importer walks Pai upward to mark ancestor folders, and ToString returns the description, which
 * is null if none was set.
 */
using System;
using System.Windows.Forms;

namespace QCImportLib
{
    namespace Entidades
    {
        public abstract class EItem
        {
            int key;
            String descricao;
            EItem pai;
            TreeNode node;
            bool marcado;
            
            public EItem()
            {
                node = new TreeNode();
            }

            public int Key
            {
                get { return key; }
                set { key = value; }
            }

            public String Descricao
            {
                get { return descricao; }
                set { descricao = value; }
            }

            public EItem Pai
            {
                get { return pai; }
                set { pai = value; }
            }

            public TreeNode TreeNode
            {
                get { return node; }
                set { node = value; }
            }

            public bool Marcado
            {
                get { return marcado; }
                set { marcado = value; }
            }

            public override string ToString()
            {
                return descricao;
            }

            public abstract int Imagem { get; }

            public abstract int ImagemExpandido { get; }

            public abstract Tipo Tipo { get; }
        }
    }
}
