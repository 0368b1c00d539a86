// Substituto (stand-in) do SQL Server do QC instalado, só para esta máquina: não é o SQL Server.
// Monta os tokens TDS da resposta que o SqlClient lê: LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE e ERROR.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public enum TipoColuna
    {
        Texto,
        Inteiro
    }

    public class CColuna
    {
        public string Nome;
        public TipoColuna Tipo;
        public int Tamanho;
    }

    public class CRespostaTds
    {
        #region Constantes
        public const ushort DONE_MAIS = 0x01;
        public const ushort DONE_ERRO = 0x02;
        public const ushort DONE_CONTAGEM = 0x10;

        // collation Latin1_General, CI_AS (LCID 0x0409)
        private static readonly byte[] COLLATION = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        #endregion

        #region Variáveis
        private MemoryStream _dados = new MemoryStream();
        private BinaryWriter _escritor;
        #endregion

        public CRespostaTds()
        {
            _escritor = new BinaryWriter(_dados, Encoding.Unicode);
        }

        public byte[] Bytes
        {
            get { return _dados.ToArray(); }
        }

        #region Métodos
        private void escreveBVarchar(string pTexto)
        {
            _escritor.Write((byte)pTexto.Length);
            _escritor.Write(Encoding.Unicode.GetBytes(pTexto));
        }

        private void escreveBVarbyte(byte[] pValor)
        {
            _escritor.Write((byte)pValor.Length);
            _escritor.Write(pValor);
        }

        public void envChange(byte pTipo, string pNovo, string pAntigo)
        {
            _escritor.Write((byte)0xE3);
            _escritor.Write((ushort)(3 + 2 * (pNovo.Length + pAntigo.Length)));
            _escritor.Write(pTipo);
            escreveBVarchar(pNovo);
            escreveBVarchar(pAntigo);
        }

        public void envChange(byte pTipo, byte[] pNovo, byte[] pAntigo)
        {
            _escritor.Write((byte)0xE3);
            _escritor.Write((ushort)(3 + pNovo.Length + pAntigo.Length));
            _escritor.Write(pTipo);
            escreveBVarbyte(pNovo);
            escreveBVarbyte(pAntigo);
        }

        public void collation()
        {
            envChange(7, COLLATION, new byte[0]);
        }

        public void loginAck()
        {
            const string programa = "SqlServerStandIn";
            _escritor.Write((byte)0xAD);
            _escritor.Write((ushort)(1 + 4 + 1 + 2 * programa.Length + 4));
            _escritor.Write((byte)1);
            _escritor.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            escreveBVarchar(programa);
            _escritor.Write(new byte[] { 16, 0, 0, 0 });
        }

        public void erro(int pNumero, byte pClasse, string pMensagem)
        {
            _escritor.Write((byte)0xAA);
            _escritor.Write((ushort)(4 + 1 + 1 + 2 + 2 * pMensagem.Length + 1 + 1 + 4));
            _escritor.Write(pNumero);
            _escritor.Write((byte)1);
            _escritor.Write(pClasse);
            _escritor.Write((ushort)pMensagem.Length);
            _escritor.Write(Encoding.Unicode.GetBytes(pMensagem));
            escreveBVarchar("");
            escreveBVarchar("");
            _escritor.Write(1);
        }

        public void done(ushort pStatus, long pContagem)
        {
            _escritor.Write((byte)0xFD);
            _escritor.Write(pStatus);
            _escritor.Write((ushort)0);
            _escritor.Write(pContagem);
        }

        public void colunas(CColuna[] pColunas)
        {
            _escritor.Write((byte)0x81);
            _escritor.Write((ushort)pColunas.Length);
            foreach (CColuna coluna in pColunas)
            {
                _escritor.Write(0);
                // anulável, leitura e escrita
                _escritor.Write((ushort)0x0005);
                switch (coluna.Tipo)
                {
                    case TipoColuna.Texto:
                        _escritor.Write((byte)0xE7);
                        _escritor.Write((ushort)(2 * coluna.Tamanho));
                        _escritor.Write(COLLATION);
                        break;
                    case TipoColuna.Inteiro:
                        // SQL Server sends each integer column at its declared width, but here
                        // every integer column goes out as an 8-byte nullable integer.
                        _escritor.Write((byte)0x26);
                        _escritor.Write((byte)8);
                        break;
                }
                escreveBVarchar(coluna.Nome);
            }
        }

        public void linha(CColuna[] pColunas, object[] pValores)
        {
            _escritor.Write((byte)0xD1);
            for (int i = 0; i < pColunas.Length; i++)
            {
                bool nulo = pValores[i] == null || pValores[i] is DBNull;
                switch (pColunas[i].Tipo)
                {
                    case TipoColuna.Texto:
                        if (nulo)
                        {
                            _escritor.Write((ushort)0xFFFF);
                        }
                        else
                        {
                            byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(pValores[i], System.Globalization.CultureInfo.InvariantCulture));
                            _escritor.Write((ushort)texto.Length);
                            _escritor.Write(texto);
                        }
                        break;
                    case TipoColuna.Inteiro:
                        _escritor.Write((byte)(nulo ? 0 : 8));
                        if (!nulo) _escritor.Write(Convert.ToInt64(pValores[i]));
                        break;
                }
            }
        }
        #endregion
    }
}
