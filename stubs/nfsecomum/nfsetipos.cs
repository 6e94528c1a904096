// Stand-in for the host program's library nfsetipos: the ABRASF-shaped request types the host hands the plug-in,
// with only the members the plug-in reads (the example host reads them from XML with XmlSerializer).
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    public class BeltaroEnviarLoteRpsEnvio
    {
        public string Ambiente;
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public tcComplementoLote ComplementoLote;
        [XmlArrayItem("ComplementoRps")] public tcComplementoRps[] ComplementoRps;
        [XmlArrayItem("ComplementoServico")] public tcComplementoServico[] ComplementoServicos;
    }

    public class BeltaroConsultarLoteRpsEnvio
    {
        public string Ambiente;
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public string Ambiente;
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class BeltaroConsultarNfseEnvio
    {
    }

    public class BeltaroCancelarNfseEnvio
    {
        public string Ambiente;
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    public class tcLoteRps
    {
        [XmlAttribute] public string Id;
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public int QuantidadeRps;
        [XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public tcDadosServico Servico;
        public tcDadosTomador Tomador;
        public tcIBSCBS IBSCBS;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
        public sbyte Status;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public string ItemListaServico;
        public int CodigoCnae;
        public string CodigoTributacaoMunicipio;
        public string CodigoNbs;
        public string Discriminacao;
        public int CodigoMunicipio;
        public sbyte ExigibilidadeISS;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        public decimal ValorPis;
        public decimal ValorCofins;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal OutrasRetencoes;
        public decimal ValorIss;
        public decimal Aliquota;
        public decimal DescontoIncondicionado;
        public decimal DescontoCondicionado;
    }

    public class tcIBSCBS
    {
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcDadosPrestador
    {
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcCpfCnpj
    {
        [XmlElement("Cnpj")] public string Item;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public string Cep;
    }

    public class tcContato
    {
        public string Email;
    }

    public class tcComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
        public string NomeMunicipioPrestador;
    }

    public class tcComplementoRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string NomeMunicipioTomador;
        public string Observacao;
        [XmlArrayItem("Campo")] public tcCampoComplemento[] Campos;
    }

    public class tcCampoComplemento
    {
        [XmlAttribute] public string Nome;
        [XmlText] public string Valor;
    }

    public class tcComplementoServico
    {
        public tcDadosServico Servico;
    }
}
