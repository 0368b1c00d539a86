/*
 * Describes a property field as read-only data: field name, prompt, size and an optional column
 * number, all set only through the constructors.
 */
namespace QCImportLib.Entidades
{
    public class EPropriedadeModelo
    {
        private string campo;
        private int tamanho;
        private string prompt;
        private int coluna;

        public string Campo
        {
            get { return campo; }
        }

        public string Prompt
        {
            get { return prompt; }
        }

        public int Tamanho
        {
            get { return tamanho; }
        }

        public int Coluna
        {
            get { return coluna; }
        }

        /// <summary>
        /// This form leaves Coluna at 0.
        /// </summary>
        public EPropriedadeModelo(string pCampo,string pPrompt,int pTamanho)
        {
            campo = pCampo;
            prompt = pPrompt;
            tamanho = pTamanho;
        }

        public EPropriedadeModelo(string pCampo, string pPrompt, int pTamanho,int pColuna)
        {
            campo = pCampo;
            prompt = pPrompt;
            tamanho = pTamanho;
            coluna = pColuna;
        }
    }
}
