/*
 * Runs the sample requests from envio.xml and cancela.xml through the plug-in's conversion methods
 * and checks the fields of the objects they build, with no network involved. xUnit makes a new
 * instance for each test, so each test edits its own freshly read request. The cases cover how
 * exigibilidade, IssRetido and cancellation codes map to fields. They also cover look-ups in
 * configurador.ini, in the RPS complements and in the municipality list.
 */
using nfse_cancela_evrador;
using nfse_envio_evrador;
using nfsetipos;
using plugins;
using Xunit;

namespace tests
{
    public class ConversaoTests
    {
        private readonly plugin_evrador plugin = new plugin_evrador();
        private readonly BeltaroEnviarLoteRpsEnvio envio = Amostras.Le<BeltaroEnviarLoteRpsEnvio>("envio.xml");

        /// <summary>
        /// Service of the first RPS in the lot, the one the tests edit and read back.
        /// </summary>
        private tcDadosServico Servico
        {
            get { return envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico; }
        }

        [Fact]
        public void Versao_e_URLs()
        {
            string versao = "", producao = "", homologacao = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("6", versao);
            Assert.Equal("https://MUNICIPIO.hm2solucoes.com.br/tributacao", producao);
            Assert.Equal("http://hm2solucoes.com:8081/ws_nfe", homologacao);
        }

        [Theory]
        [InlineData(1, "1", "1", "")]
        [InlineData(2, "3", "4", "")]
        [InlineData(4, "1", "3", "")]
        [InlineData(5, "4", "2", "3")]
        [InlineData(7, "6", "", "")]
        public void Exigibilidade_da_natureza_tribISSQN_e_pImunidade(sbyte exigibilidade, string natureza, string tribIssqn, string pImunidade)
        {
            // Set alike on the RPS and on every service complement, since a value set only on a
            // complement is expected to decide natureza (see the next test).
            Servico.ExigibilidadeISS = exigibilidade;
            foreach (tcComplementoServico complemento in envio.ComplementoServicos)
                complemento.Servico.ExigibilidadeISS = exigibilidade;
            // Makes the first RPS complement's second field tpImunidadeISS=3; only the row with
            // exigibilidade 5 expects it back as pImunidade.
            envio.ComplementoRps[0].Campos[1] = new tcCampoComplemento { Nome = "tpImunidadeISS", Valor = "3" };

            Envio_evrador json = plugin.ConverteEnviarLoteRpsEnvio(envio);

            Assert.Equal(natureza, json.Natureza_operacao);
            Assert.Equal(tribIssqn, json.Trib_issqn);
            Assert.Equal(pImunidade, json.P_imunidade);
        }

        [Fact]
        public void Natureza_vem_do_ultimo_complemento_de_servico()
        {
            // Only the complement at index 1 becomes 6, and natureza 5 is expected from it.
            envio.ComplementoServicos[1].Servico.ExigibilidadeISS = 6;
            Assert.Equal("5", plugin.ConverteEnviarLoteRpsEnvio(envio).Natureza_operacao);
        }

        [Theory]
        [InlineData(1, "75.00")]
        [InlineData(2, "0.00")]
        public void IssRetido_da_o_codigo_e_o_valor_da_retencao(sbyte issRetido, string retencao)
        {
            Servico.IssRetido = issRetido;
            Envio_evrador json = plugin.ConverteEnviarLoteRpsEnvio(envio);
            Assert.Equal(retencao, json.Valor_retencao_iss);
            // The XML built from the JSON is expected to echo the code unchanged, 1 or 2.
            Assert.Contains("<IssRetido>" + issRetido + "</IssRetido>", plugin.RetornaDadosXml(json));
        }

        [Fact]
        public void Complementos_do_configurador()
        {
            Envio_evrador semComplementos = plugin.ConverteEnviarLoteRpsEnvio(envio);
            Assert.Equal("5", semComplementos.Aliquota);
            Assert.Equal("Recife", semComplementos.Tomador_municipio);
            Assert.Equal("token-teste", semComplementos.Token);

            BeltaroEnviarLoteRpsEnvio outro = Amostras.Le<BeltaroEnviarLoteRpsEnvio>("envio.xml");
            // BuscaComplementosConfigurador reads the configurador.ini section named by the CNPJ.
            // This CNPJ's complements are expected to turn the rate 5 into 0.05 and the tomador's
            // city into its IBGE code.
            outro.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = "99888777000100";
            Envio_evrador comComplementos = plugin.ConverteEnviarLoteRpsEnvio(outro);
            Assert.Equal("0.05", comComplementos.Aliquota);
            Assert.Equal("0.05", comComplementos.Valor_aliquota);
            Assert.Equal("2611606", comComplementos.Tomador_municipio);
        }

        [Fact]
        public void Aliquotas_dos_complementos_do_rps()
        {
            Envio_evrador json = plugin.ConverteEnviarLoteRpsEnvio(envio);
            Assert.Equal("11.00", json.Aliq_inss);
            Assert.Equal("0.65", json.Aliq_pis);
            Assert.Equal("0.00", json.Aliq_irrf);

            // BuscaCampoComplementoRps matches a complement by RPS number, series and type, so
            // series B finds none and INSS is expected at 0.00.
            envio.ComplementoRps[0].IdentificacaoRps.Serie = "B";
            Assert.Equal("0.00", plugin.ConverteEnviarLoteRpsEnvio(envio).Aliq_inss);
        }

        [Theory]
        [InlineData(2611606, "RECIFE")]
        [InlineData(9999999, "")]
        public void Local_da_prestacao_vem_da_lista_de_municipios(int codigoMunicipio, string local)
        {
            // An unknown municipality code is expected to give an empty place rather than an
            // error.
            Servico.CodigoMunicipio = codigoMunicipio;
            Assert.Equal(local, plugin.ConverteEnviarLoteRpsEnvio(envio).Local_prestacao);
        }

        /// <summary>
        /// The 15-digit number is expected to be cut to 123, while a short one is sent unchanged;
        /// codes 1 and 2 select the two reasons.
        /// </summary>
        [Theory]
        [InlineData("202600000000123", 1, "123", "Erro na emissão")]
        [InlineData("55", 2, "55", "Serviço não prestado")]
        public void Cancelamento_corta_o_numero_e_da_o_motivo(string numero, sbyte codigo, string numeroEnviado, string motivo)
        {
            BeltaroCancelarNfseEnvio cancela = Amostras.Le<BeltaroCancelarNfseEnvio>("cancela.xml");
            cancela.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero;
            cancela.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento = codigo;

            Cancela_evrador json = plugin.ConverteCancelarNfseEnvio(cancela);

            Assert.Equal(numeroEnviado, json.Numero);
            Assert.Equal(motivo, json.Motivo_cancelamento);
        }
    }
}
