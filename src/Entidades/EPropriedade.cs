/*
 * Pairs a property value with its EPropriedadeModelo. The model is fixed at construction while the
 * value can change, and the one-argument constructor leaves the value null.
 */
namespace QCImportLib.Entidades
{
    public class EPropriedade
    {
        private EPropriedadeModelo modelo;
        private string valor;

        public EPropriedade(EPropriedadeModelo pModelo)
        {
            modelo = pModelo;
        }

        public EPropriedade(EPropriedadeModelo pModelo,string pValor )
        {
            modelo = pModelo;
            valor = pValor;
        }

        public string Valor
        {
            get { return valor; }
            set { valor = value; }
        }

        public EPropriedadeModelo Modelo
        {
            get { return modelo; }
        }
    }
}
