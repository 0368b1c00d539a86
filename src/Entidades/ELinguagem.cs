/*
 * Language entry with key, name and an activation flag; ToString returns Nome, which list controls
 * such as ComboBox display by default.
 */
namespace QCImportLib
{
    namespace Entidades
    {
        public class ELinguagem
        {
            int _key;
            string _nome;
            bool _ativada;

            public int Key
            {
                get { return _key; }
                set { _key = value; }
            }

            public string Nome
            {
                get { return _nome; }
                set { _nome = value; }
            }

            public bool Ativada
            {
                get { return _ativada; }
                set { _ativada = value; }
            }

            public override string ToString()
            {
                return Nome;
            }
        }
    }
}
