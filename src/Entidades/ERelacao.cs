/*
 * Holds a mutable relation record with description, prefix, suffix, digit count, increment and
 * key. It has no Equals override, so CDatabaseQC.filtraRelacoes matches relations by object
 * identity rather than by key.
 */
namespace QCImportLib.Entidades
{
    public class ERelacao
    {
        private string descricao;
        private string prefix;
        private string posfix;
        private int qtdDigitos;
        private int incremento;
        private int key;

        public string Descricao
        {
            get { return descricao; }
            set { descricao = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public string Posfix
        {
            get { return posfix; }
            set { posfix = value; }
        }

        public int Digitos
        {
            get { return qtdDigitos; }
            set { qtdDigitos = value; }
        }

        public int Incremento
        {
            get { return incremento; }
            set { incremento = value; }
        }

        public int Key
        {
            get { return key; }
            set { key = value; }
        }

    }
}
