/*
 * Holds a norm record with an integer key and a description, and ToString returns the description,
 * so anything that displays the object shows that text.
 */
namespace QCImportLib.Entidades
{
    public class ENorma
    {
        private int  key;
        private string descricao;

        public int Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Descricao
        {
            get { return descricao; }
            set { descricao = value; }
        }

        public override string ToString()
        {
            return descricao;
        }
    }
}
