/*
 * Runs the plug-in's jobs against ServidorNfse on a free loopback port and checks the XML replies
 * the plug-in builds. xUnit makes a new instance for each test, so each test starts a server that
 * holds no notes and numbers them again from 1. A restart through Para and IniciaServidor forgets
 * them too, with the same key or another one. Helpers read a fresh sample, set the RPS or note
 * number and return the reply text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using nfsetipos;
using plugins;
using servidor;
using Xunit;

namespace tests
{
    // The jobs as the host calls them, against the web service stand-in started fresh for each test.
    public class ServicoTests : IDisposable
    {
        private readonly nfsecomum.IPluginSolucao plugin = new plugin_evrador();
        /// <summary>
        /// Reassigned on a restart, and Dispose stops only the current one, so a test stops the old
        /// server before it restarts.
        /// </summary>
        private ServidorNfse servidor;
        private string url;

        public ServicoTests()
        {
            IniciaServidor();
        }

        public void Dispose()
        {
            servidor.Para();
        }

        /// <summary>
        /// Port 0 lets the system pick a free port, which is then freed again for the HttpListener.
        /// The path /tributacao is arbitrary, as the server matches only the end of the path. The
        /// default key is the one the plug-in is expected to send.
        /// </summary>
        private void IniciaServidor(string token = "token-teste")
        {
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            servidor = new ServidorNfse(porta, token);
            servidor.Inicia();
            url = "http://127.0.0.1:" + porta + "/tributacao";
        }

        /// <summary>
        /// The server refuses an RPS number it already holds, so tests use distinct numbers unless
        /// they want that refusal.
        /// </summary>
        private string Envia(string numeroRps, string tomador = "Cliente Exemplo Ltda")
        {
            BeltaroEnviarLoteRpsEnvio envio = Amostras.Le<BeltaroEnviarLoteRpsEnvio>("envio.xml");
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = numeroRps;
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.RazaoSocial = tomador;
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta);
            return resposta;
        }

        private string ConsultaLote(string protocolo)
        {
            BeltaroConsultarLoteRpsEnvio consulta = Amostras.Le<BeltaroConsultarLoteRpsEnvio>("consultalote.xml");
            consulta.ConsultarLoteRpsEnvio.Protocolo = protocolo;
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(consulta, url, null, ref resposta);
            return resposta;
        }

        private string ConsultaRps(string numeroRps)
        {
            BeltaroConsultarNfseRpsEnvio consulta = Amostras.Le<BeltaroConsultarNfseRpsEnvio>("consultarps.xml");
            consulta.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = numeroRps;
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(consulta, url, null, ref resposta);
            return resposta;
        }

        private string Cancela(string numeroNfse)
        {
            BeltaroCancelarNfseEnvio cancela = Amostras.Le<BeltaroCancelarNfseEnvio>("cancela.xml");
            cancela.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numeroNfse;
            string resposta = "";
            plugin.BeltaroCancelarNfse(cancela, url, null, ref resposta);
            return resposta;
        }

        [Fact]
        public void Enviar_lote_devolve_o_protocolo()
        {
            string resposta = Envia("15");
            Assert.Contains("<NumeroLote>15</NumeroLote>", resposta);
            Assert.Contains("<Protocolo>15.A.1</Protocolo>", resposta);
            // The characters &, % and + must survive form encoding. The server splits the body at
            // each '&' before URL-decoding, so an unescaped one would cut the lot XML.
            Assert.Contains("<Protocolo>16.A.1</Protocolo>", Envia("16", "Silva & Filhos 100% + Cia"));
        }

        [Fact]
        public void Consultar_lote_pelo_protocolo_devolve_o_numero_da_nfse()
        {
            Envia("15");
            Envia("16");
            // RPS 15 and 16 became notes 1 and 2, since the server numbers notes by count + 1.
            string resposta = ConsultaLote("16.A.1");
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Contains("<InfNfse><Numero>2</Numero>", resposta);
            Assert.Contains("<IdentificacaoRps><Numero>16</Numero><Serie>A</Serie><Tipo>1</Tipo>", resposta);
        }

        [Fact]
        public void Consultar_nfse_pelo_rps_devolve_o_numero_da_nfse()
        {
            Envia("15");
            Envia("16");
            // CodigoVerificacao is expected to repeat the note number.
            Assert.Contains("<InfNfse><Numero>2</Numero><CodigoVerificacao>2</CodigoVerificacao>", ConsultaRps("16"));
        }

        [Fact]
        public void Cancelar_nfse_devolve_a_confirmacao()
        {
            Envia("15");
            string resposta = Cancela("1");
            Assert.Contains("<Confirmacao><Pedido><InfPedidoCancelamento Id=\"\"><IdentificacaoNfse><Numero>1</Numero>", resposta);
            Assert.Contains("<CodigoCancelamento>1</CodigoCancelamento>", resposta);
        }

        [Fact]
        public void Envio_recusado_devolve_a_mensagem_do_servico()
        {
            Envia("15");
            // The repeated RPS 15 hits the server's 'ja recebido' check, which is expected back as
            // code E91 with the prefix Erro:.
            Assert.Contains("<ListaMensagemRetorno><MensagemRetorno><Codigo>E91</Codigo><Mensagem>Erro:RPS 15 ja recebido</Mensagem>", Envia("15"));
        }

        [Fact]
        public void Chave_recusada_com_status_de_erro_devolve_a_mensagem_do_servico()
        {
            Envia("15");
            servidor.Para();
            // With another key the server refuses everything. A send gets the status/dados form
            // and a query gets the erros form (E401), whose JSON pairs are expected raw in the
            // message.
            IniciaServidor("outra-chave");

            Assert.Contains("<Mensagem>Erro:Token de acesso invalido</Mensagem>", Envia("16"));
            Assert.Contains("<Mensagem>\"mensagem\":\"Token de acesso invalido\"</Mensagem>", ConsultaRps("15"));
        }

        [Fact]
        public void Servico_fora_do_ar_devolve_o_erro_de_transmissao()
        {
            Envia("15");
            // With the listener closed no job can connect, and each message is expected to end
            // with the host and port in parentheses.
            servidor.Para();

            string mensagem = "<Mensagem>[^<]*\\(127\\.0\\.0\\.1:\\d+\\)</Mensagem>";
            Assert.Matches("<ListaMensagemRetorno><MensagemRetorno><Codigo>E90</Codigo>" + mensagem, Envia("16"));
            Assert.Matches(mensagem, ConsultaLote("15.A.1"));
            Assert.Matches(mensagem, ConsultaRps("15"));
            Assert.Matches(mensagem, Cancela("1"));
        }

        [Fact]
        public void Cancelar_nfse_desconhecida_devolve_o_erro_do_servico()
        {
            // A fresh server holds no notes, so note 7 gives E404 and no confirmation may appear.
            string resposta = Cancela("7");
            Assert.Contains("<Codigo>\"codigo\":\"E404\"</Codigo><Mensagem>\"mensagem\":\"Nota 7 nao encontrada\"</Mensagem>", resposta);
            Assert.DoesNotContain("<Confirmacao>", resposta);
        }

        [Fact]
        public void Consultas_de_rps_que_o_servico_nao_tem_devolvem_o_erro_do_servico()
        {
            Envia("77");
            servidor.Para();
            // Same key but empty maps, so RPS 77 is unknown to both queries; the lot query is
            // expected to report Situacao 3.
            IniciaServidor();

            Assert.Contains("<Situacao>3</Situacao>\n<ListaMensagemRetorno>\n<MensagemRetorno>\n<Codigo>\"codigo\":\"E404\"</Codigo>\n<Mensagem>\"mensagem\":\"RPS 77 nao encontrado\"</Mensagem>", ConsultaLote("77.A.1"));
            Assert.Contains("<ListaMensagemRetorno>\n<MensagemRetorno>\n<Codigo>\"codigo\":\"E404\"</Codigo>\n<Mensagem>\"mensagem\":\"RPS 77 nao encontrado\"</Mensagem>", ConsultaRps("77"));
        }
    }
}
