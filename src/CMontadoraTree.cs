/*
 * Fills a WinForms TreeView from a database's folder hierarchy, starting at its root folder, whose
 * description is replaced by the package description. Folders are inserted before their contents,
 * so each parent's node exists when its children attach. Every item is linked to its node both
 * ways (node Tag and item TreeNode) and starts checked and marked.
 */
namespace QCImportLib
{
    using Database;
    using Entidades;
    using System.Windows.Forms;

    public class CMontadoraTree
    {
        private TreeView _treeView;
        private string _textoDescricaoRaiz;

        public CMontadoraTree(TreeView pTreeView, string pTextoDescricaoRaiz)
        {
            _treeView = pTreeView;
            _treeView.Nodes.Clear();
            _textoDescricaoRaiz = pTextoDescricaoRaiz;
        }

        public void montaTree(CDatabaseQC pDbQC, string pDescricaoPacote)
        {
            _treeView.BeginUpdate();

            pDbQC.PastaRaiz.Descricao = pDescricaoPacote;

            inserePasta(pDbQC.PastaRaiz);

            _treeView.EndUpdate();
        }

        private void insereItem(EItem pItem)
        {
            TreeNode tn = new TreeNode(pItem.Descricao, pItem.Imagem, pItem.Imagem);
            tn.Tag = pItem;
            pItem.TreeNode = tn;

            pItem.Marcado = true;
            tn.Checked = true;

            // Items without a parent, such as the root folder, become top-level nodes.
            if (pItem.Pai != null && pItem.Pai.TreeNode != null)
            {
                pItem.Pai.TreeNode.Nodes.Add(tn);
            }
            else
            {
                _treeView.Nodes.Add(tn);
            }
        }

        private void inserePasta(EPasta pPasta)
        {
            insereItem(pPasta);

            for (int i = 0; i < pPasta.getItensCount(); i++)
            {
                EItem item = pPasta.getItem(i);
                if (item.Tipo == Tipo.Pasta)
                {
                    inserePasta((EPasta)item);
                }
                else
                {
                    insereItem(item);
                }
            }
        }
    }
}
