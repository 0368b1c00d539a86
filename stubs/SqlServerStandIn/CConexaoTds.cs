// Substituto (stand-in) do SQL Server do QC instalado, só para esta máquina: não é o SQL Server.
// Atende um cliente do SqlClient: PRELOGIN (sem criptografia), LOGIN7, lotes SQL, sp_executesql com parâmetros
// nvarchar (RPC), pedidos de transação (início, commit, rollback) e o pedido de reinício das conexões do pool;
// cada cliente tem a sua conexão SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class CConexaoTds
    {
        #region Constantes
        private const byte PACOTE_SQL = 0x01;
        private const byte PACOTE_RPC = 0x03;
        private const byte PACOTE_RESPOSTA = 0x04;
        private const byte PACOTE_TRANSACAO = 0x0E;
        private const byte PACOTE_LOGIN7 = 0x10;
        private const byte PACOTE_PRELOGIN = 0x12;
        #endregion

        #region Variáveis
        private TcpClient _cliente;
        private NetworkStream _fluxo;
        private string _conexaoSqlite;
        private string _nomeBanco;
        private string _usuario;
        private string _senha;

        private SqliteConnection _sqlite;
        private SqliteTransaction _transacao;
        private long _idTransacao;
        private int _tamanhoPacote = 4096;
        #endregion

        public CConexaoTds(TcpClient pCliente, string pConexaoSqlite, string pNomeBanco, string pUsuario, string pSenha)
        {
            _cliente = pCliente;
            _conexaoSqlite = pConexaoSqlite;
            _nomeBanco = pNomeBanco;
            _usuario = pUsuario;
            _senha = pSenha;
        }

        #region Métodos
        public void atende()
        {
            try
            {
                _fluxo = _cliente.GetStream();
                byte tipo;
                bool reinicia;
                byte[] mensagem;
                while ((mensagem = leMensagem(out tipo, out reinicia)) != null)
                {
                    // On the reset flag SQL Server restores the whole session state; this stub
                    // only rolls back a transaction left open.
                    if (reinicia && _transacao != null)
                    {
                        _transacao.Rollback();
                        _transacao = null;
                    }

                    switch (tipo)
                    {
                        case PACOTE_PRELOGIN:
                            enviaPrelogin();
                            break;
                        case PACOTE_LOGIN7:
                            if (!login(mensagem))
                                return;
                            break;
                        case PACOTE_SQL:
                            executaLote(mensagem, reinicia);
                            break;
                        case PACOTE_RPC:
                            executaRpc(mensagem, reinicia);
                            break;
                        case PACOTE_TRANSACAO:
                            executaTransacao(mensagem, reinicia);
                            break;
                        default:
                            // SQL Server also handles other message types, such as the attention
                            // (cancel) message; here any other type is thrown, printed by the
                            // catch below, and the connection is closed.
                            throw new InvalidDataException("Pedido TDS não atendido: " + tipo);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SqlServerStandIn: " + e.Message);
            }
            finally
            {
                if (_sqlite != null)
                    _sqlite.Dispose();
                _cliente.Close();
            }
        }

        private byte[] leMensagem(out byte pTipo, out bool pReinicia)
        {
            MemoryStream mensagem = new MemoryStream();
            byte[] cabecalho = new byte[8];
            pTipo = 0;
            pReinicia = false;
            bool primeiro = true;
            do
            {
                if (!le(cabecalho))
                    return null;
                if (primeiro)
                {
                    pTipo = cabecalho[0];
                    pReinicia = (cabecalho[1] & 0x08) != 0;
                    primeiro = false;
                }
                byte[] dados = new byte[(cabecalho[2] << 8 | cabecalho[3]) - 8];
                if (!le(dados))
                    return null;
                mensagem.Write(dados, 0, dados.Length);
            } while ((cabecalho[1] & 0x01) == 0);
            return mensagem.ToArray();
        }

        private bool le(byte[] pBuffer)
        {
            int lidos = 0;
            while (lidos < pBuffer.Length)
            {
                int n = _fluxo.Read(pBuffer, lidos, pBuffer.Length - lidos);
                if (n == 0)
                    return false;
                lidos += n;
            }
            return true;
        }

        private void envia(byte[] pDados)
        {
            int enviados = 0;
            byte idPacote = 1;
            do
            {
                int tamanho = Math.Min(_tamanhoPacote - 8, pDados.Length - enviados);
                bool ultimo = enviados + tamanho == pDados.Length;
                byte[] pacote = new byte[tamanho + 8];
                pacote[0] = PACOTE_RESPOSTA;
                pacote[1] = (byte)(ultimo ? 0x01 : 0x00);
                pacote[2] = (byte)(pacote.Length >> 8);
                pacote[3] = (byte)pacote.Length;
                pacote[6] = idPacote++;
                Array.Copy(pDados, enviados, pacote, 8, tamanho);
                _fluxo.Write(pacote, 0, pacote.Length);
                enviados += tamanho;
            } while (enviados < pDados.Length);
        }

        private void enviaPrelogin()
        {
            // opções VERSION, ENCRYPTION (não suportada), INSTOPT, THREADID e MARS, depois os valores
            byte[] resposta = {
                0x00, 0, 26, 0, 6,
                0x01, 0, 32, 0, 1,
                0x02, 0, 33, 0, 1,
                0x03, 0, 34, 0, 4,
                0x04, 0, 38, 0, 1,
                0xFF,
                16, 0, 0, 0, 0, 0,
                0x02,
                0x00,
                0, 0, 0, 0,
                0x00 };
            envia(resposta);
        }

        private static string leTextoLogin(byte[] pLogin, int pPosicao, bool pSenha)
        {
            int inicio = BitConverter.ToUInt16(pLogin, pPosicao);
            int tamanho = 2 * BitConverter.ToUInt16(pLogin, pPosicao + 2);
            byte[] texto = new byte[tamanho];
            Array.Copy(pLogin, inicio, texto, 0, tamanho);
            if (pSenha)
            {
                for (int i = 0; i < texto.Length; i++)
                {
                    int b = texto[i] ^ 0xA5;
                    texto[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            }
            return Encoding.Unicode.GetString(texto);
        }

        private bool login(byte[] pLogin)
        {
            _tamanhoPacote = BitConverter.ToInt32(pLogin, 8);
            string usuario = leTextoLogin(pLogin, 40, false);
            string senha = leTextoLogin(pLogin, 44, true);
            string banco = leTextoLogin(pLogin, 68, false);

            CRespostaTds resposta = new CRespostaTds();
            if (usuario != _usuario || senha != _senha)
            {
                resposta.erro(18456, 14, "Login failed for user '" + usuario + "'.");
            }
            else if (banco != "" && !banco.Equals(_nomeBanco, StringComparison.OrdinalIgnoreCase))
            {
                resposta.erro(4060, 11, "Cannot open database \"" + banco + "\" requested by the login. The login failed.");
            }
            else
            {
                _sqlite = new SqliteConnection(_conexaoSqlite);
                _sqlite.Open();
                resposta.envChange(1, _nomeBanco, "master");
                resposta.collation();
                resposta.loginAck();
                resposta.envChange(4, _tamanhoPacote.ToString(), "4096");
                resposta.done(0, 0);
                envia(resposta.Bytes);
                return true;
            }
            resposta.done(CRespostaTds.DONE_ERRO, 0);
            envia(resposta.Bytes);
            return false;
        }

        private void executaLote(byte[] pMensagem, bool pReiniciou)
        {
            int inicio = BitConverter.ToInt32(pMensagem, 0);
            executa(Encoding.Unicode.GetString(pMensagem, inicio, pMensagem.Length - inicio), new List<SqliteParameter>(), pReiniciou);
        }

        // RPC: só o sp_executesql (id 10), com o comando, as declarações e os parâmetros em nvarchar
        private void executaRpc(byte[] pMensagem, bool pReiniciou)
        {
            int posicao = BitConverter.ToInt32(pMensagem, 0);
            if (BitConverter.ToUInt16(pMensagem, posicao) != 0xFFFF || BitConverter.ToUInt16(pMensagem, posicao + 2) != 10)
                throw new InvalidDataException("Procedimento RPC não atendido");
            posicao += 6;

            List<SqliteParameter> parametros = new List<SqliteParameter>();
            while (posicao < pMensagem.Length)
            {
                string nome = Encoding.Unicode.GetString(pMensagem, posicao + 1, 2 * pMensagem[posicao]);
                posicao += 1 + 2 * pMensagem[posicao] + 1;
                if (pMensagem[posicao] != 0xE7 || BitConverter.ToUInt16(pMensagem, posicao + 1) == 0xFFFF)
                    throw new InvalidDataException("Tipo de parâmetro RPC não atendido: " + pMensagem[posicao]);
                posicao += 1 + 2 + 5;
                int tamanho = BitConverter.ToUInt16(pMensagem, posicao);
                posicao += 2;
                object valor = DBNull.Value;
                if (tamanho != 0xFFFF)
                {
                    valor = Encoding.Unicode.GetString(pMensagem, posicao, tamanho);
                    posicao += tamanho;
                }
                parametros.Add(new SqliteParameter(nome, valor));
            }
            executa((string)parametros[0].Value, parametros.GetRange(2, parametros.Count - 2), pReiniciou);
        }

        private void executa(string pSql, List<SqliteParameter> pParametros, bool pReiniciou)
        {
            CRespostaTds resposta = new CRespostaTds();
            if (pReiniciou)
                resposta.envChange(18, new byte[0], new byte[0]);
            try
            {
                bool soFormato;
                string sql = CTradutorSql.traduz(pSql, _nomeBanco, out soFormato);
                using (SqliteCommand cmd = _sqlite.CreateCommand())
                {
                    cmd.Transaction = _transacao;
                    if (CTradutorSql.alteraColuna(cmd, sql))
                    {
                        resposta.done(0, 0);
                    }
                    else
                    {
                        cmd.CommandText = sql;
                        cmd.Parameters.AddRange(pParametros);
                        executaComando(cmd, soFormato, resposta);
                    }
                }
            }
            catch (SqliteException e)
            {
                resposta = new CRespostaTds();
                // SQL Server reports each error with its own number and severity; here every
                // SQLite error becomes number 50000, severity 16, with SQLite's message text.
                resposta.erro(50000, 16, e.Message);
                resposta.done(CRespostaTds.DONE_ERRO, 0);
            }
            envia(resposta.Bytes);
        }

        private void executaComando(SqliteCommand pCmd, bool pSoFormato, CRespostaTds pResposta)
        {
            using (SqliteDataReader leitor = pCmd.ExecuteReader())
            {
                bool temResultado = leitor.FieldCount > 0;
                while (temResultado)
                {
                    List<object[]> linhas = new List<object[]>();
                    System.Data.DataTable esquema = leitor.GetSchemaTable();
                    while (leitor.Read())
                    {
                        object[] valores = new object[leitor.FieldCount];
                        leitor.GetValues(valores);
                        linhas.Add(valores);
                    }

                    CColuna[] colunas = CTradutorSql.colunas(pCmd, esquema, linhas);
                    pResposta.colunas(colunas);
                    if (!pSoFormato)
                    {
                        foreach (object[] valores in linhas)
                            pResposta.linha(colunas, valores);
                    }
                    temResultado = leitor.NextResult() && leitor.FieldCount > 0;
                    pResposta.done((ushort)(CRespostaTds.DONE_CONTAGEM | (temResultado ? CRespostaTds.DONE_MAIS : 0)), pSoFormato ? 0 : linhas.Count);
                    if (!temResultado)
                        return;
                }
                pResposta.done(CRespostaTds.DONE_CONTAGEM, Math.Max(leitor.RecordsAffected, 0));
            }
        }

        private void executaTransacao(byte[] pMensagem, bool pReiniciou)
        {
            int inicio = BitConverter.ToInt32(pMensagem, 0);
            ushort pedido = BitConverter.ToUInt16(pMensagem, inicio);
            byte[] idAtual = BitConverter.GetBytes(_idTransacao);

            CRespostaTds resposta = new CRespostaTds();
            if (pReiniciou)
                resposta.envChange(18, new byte[0], new byte[0]);
            switch (pedido)
            {
                case 5:
                    // The isolation level and name carried by the begin request are not read,
                    // unlike SQL Server, which applies them; the SQLite transaction uses SQLite's
                    // own default.
                    _transacao = _sqlite.BeginTransaction();
                    _idTransacao++;
                    resposta.envChange(8, BitConverter.GetBytes(_idTransacao), new byte[0]);
                    break;
                case 7:
                case 8:
                    if (_transacao != null)
                    {
                        if (pedido == 7)
                            _transacao.Commit();
                        else
                            _transacao.Rollback();
                        _transacao = null;
                    }
                    resposta.envChange((byte)(pedido == 7 ? 9 : 10), new byte[0], idAtual);
                    break;
                default:
                    throw new InvalidDataException("Pedido de transação não atendido: " + pedido);
            }
            resposta.done(0, 0);
            envia(resposta.Bytes);
        }
        #endregion
    }
}
