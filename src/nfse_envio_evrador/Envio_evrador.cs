/*
 * Holds a large set of text values in one flat data contract, grouped by prefixes such as
 * tomador_, prestador_ and rps_, with no logic beyond storage. The serializer works on the private
 * [DataMember] fields, so wire names are the lowercase field names. Because no Order is given,
 * members are written in alphabetical order of those names, not in declaration order. Each public
 * property passes straight through to one field with no conversion or check, so values named as
 * amounts, rates or dates stay strings formatted by whoever sets them. Defaults differ: most
 * fields start as empty strings, while some have no initializer and start null.
 */
using System.Runtime.Serialization;

namespace nfse_envio_evrador {
    /// <summary>
    /// Only members tagged [DataMember] take part, and the properties below carry no such tag.
    /// Renaming a property therefore changes nothing on the wire, while renaming a field changes
    /// its serialized name and breaks existing payloads.
    /// </summary>
    [DataContract]
    public class Envio_evrador {

        /// <summary>
        /// Fields from here through tomador_municipio start as empty strings on a fresh instance. A
        /// deserialized instance skips these initializers, so any member absent from the input is
        /// null, not empty.
        /// </summary>
        [DataMember]
        private string tomador_nome = "";
        [DataMember]
        private string tomador_cnpjcpf = "";
        [DataMember]
        private string tomador_inscrmunicipal = "";
        [DataMember]
        private string tomador_cep = "";
        [DataMember]
        private string tomador_logradouro = "";
        [DataMember]
        private string tomador_numero = "";
        [DataMember]
        private string tomador_bairro = "";
        [DataMember]
        private string tomador_email = "";
        [DataMember]
        private string tomador_complemento = "";
        [DataMember]
        private string tomador_uf = "";
        [DataMember]
        private string tomador_municipio = "";
        /// <summary>
        /// Like every other member, local_prestacao is free text; nothing here ties it to the
        /// tomador_ or prestador_ address fields.
        /// </summary>
        [DataMember]
        private string local_prestacao = "";
        /// <summary>
        /// The member name token matches the one in Cancela_evrador, so both contracts use the same
        /// serialized key for it.
        /// </summary>
        [DataMember]
        private string token = "";
        [DataMember]
        private string dataemissao = "";
        [DataMember]
        private string rps_numero = "";
        /// <summary>
        /// Unlike rps_numero above, rps_data has no initializer, so it is null until set even on a
        /// new instance; code that calls methods on it must check for null first.
        /// </summary>
        [DataMember]
        private string rps_data;
        [DataMember]
        private string discriminacao = "";
        [DataMember]
        private string observacao = "";
        /// <summary>
        /// This run of value and rate fields, apart from iss_retido, has no initializer and is null
        /// by default. String concatenation treats null as empty, but calling Length or Trim on one
        /// of these throws.
        /// </summary>
        [DataMember]
        private string valor_csll;
        [DataMember]
        private string aliq_csll;
        [DataMember]
        private string valor_irrf;
        [DataMember]
        private string aliq_irrf;
        [DataMember]
        private string valor_inss;
        [DataMember]
        private string aliq_inss;
        [DataMember]
        private string valor_retencao_iss;
        /// <summary>
        /// iss_retido starts as an empty string, which makes it the only member in this block that
        /// is not null on a new instance.
        /// </summary>
        [DataMember]
        private string iss_retido = "";
        [DataMember]
        private string base_calculo;
        [DataMember]
        private string valor_deducoes;
        [DataMember]
        private string valor_pis;
        [DataMember]
        private string aliq_pis;
        [DataMember]
        private string valor_cofins;
        [DataMember]
        private string aliq_cofins;
        /// <summary>
        /// The prestador_ group mirrors the tomador_ group but adds prestador_razao,
        /// prestador_endereco and codigo_municipio_prestador; all of them start as empty strings.
        /// </summary>
        [DataMember]
        private string prestador_nome = "";
        [DataMember]
        private string prestador_razao = "";
        [DataMember]
        private string prestador_cnpjcpf = "";
        [DataMember]
        private string prestador_inscrmunicipal = "";
        /// <summary>
        /// prestador_endereco and prestador_logradouro are stored independently and nothing here
        /// derives one from the other, so callers decide which one a consumer reads.
        /// </summary>
        [DataMember]
        private string prestador_endereco = "";
        [DataMember]
        private string prestador_logradouro = "";
        [DataMember]
        private string prestador_numero = "";
        [DataMember]
        private string prestador_complemento = "";
        [DataMember]
        private string prestador_bairro = "";
        [DataMember]
        private string prestador_cep = "";
        [DataMember]
        private string prestador_municipio = "";
        /// <summary>
        /// This name does not start with prestador_, so under alphabetical ordering it is written
        /// among the names beginning with c, not beside the other prestador_ fields.
        /// </summary>
        [DataMember]
        private string codigo_municipio_prestador = "";
        [DataMember]
        private string prestador_uf = "";
        [DataMember]
        private string prestador_email = "";
        /// <summary>
        /// estado_documento and, further down, motivo_cancelamento also appear in Cancela_evrador
        /// under the same member names.
        /// </summary>
        [DataMember]
        private string estado_documento = "";
        [DataMember]
        private string codigo_atividade = "";
        [DataMember]
        private string cnae = "";
        [DataMember]
        private string desc_servico = "";
        [DataMember]
        private string natureza_operacao = "";
        /// <summary>
        /// valor_iss starts empty while valor_aliquota starts null, so a check for empty strings
        /// treats these two differently on a new instance.
        /// </summary>
        [DataMember]
        private string valor_iss = "";
        [DataMember]
        private string vl_ded_obra = "";
        [DataMember]
        private string numero_obra = "";
        [DataMember]
        private string motivo_cancelamento = "";
        /// <summary>
        /// itens_materiais and itens_servico are single strings; whatever structure their content
        /// has is neither built nor checked here.
        /// </summary>
        [DataMember]
        private string itens_materiais = "";
        [DataMember]
        private string itens_servico = "";
        /// <summary>
        /// lote_rps_id, nrolote and quantidaderps are kept side by side but never cross-checked.
        /// For example, quantidaderps may say 3 while only one rps_numero is held, and the class
        /// accepts it.
        /// </summary>
        [DataMember]
        private string lote_rps_id = "";
        [DataMember]
        private string nrolote = "";
        [DataMember]
        private string quantidaderps = "";
        /// <summary>
        /// Data member names are case-sensitive, so the other side must match the mixed-case
        /// infRps_id exactly; its property differs only by an uppercase first letter.
        /// </summary>
        [DataMember]
        private string infRps_id = "";
        [DataMember]
        private string rps_serie = "";
        [DataMember]
        private string rps_tipo = "";
        /// <summary>
        /// These three fields take any text and nothing limits them to a fixed set, so an empty
        /// string is stored and serialized like any other value.
        /// </summary>
        [DataMember]
        private string regime_especial_tributacao = "";
        [DataMember]
        private string optante_simples_nacional = "";
        [DataMember]
        private string incentivador_cultural = "";
        [DataMember]
        private string status = "";
        /// <summary>
        /// valor_servicos, base_calculo, valor_deducoes, aliquota and valor_iss are stored
        /// independently. For instance, valor_servicos 100.00 with valor_deducoes 10.00 does not
        /// fill base_calculo, which stays null unless set.
        /// </summary>
        [DataMember]
        private string valor_servicos = "";
        [DataMember]
        private string outras_retencoes = "";
        [DataMember]
        private string aliquota = "";
        [DataMember]
        private string item_lista_servico = "";
        [DataMember]
        private string valor_aliquota;
        /// <summary>
        /// Declaring new members here, at the end, does not put them last on the wire, because
        /// placement follows the alphabetical order of member names.
        /// </summary>
        [DataMember]
        private string c_trib_nac = "";
        [DataMember]
        private string c_nbs = "";
        [DataMember]
        private string trib_issqn = "";
        [DataMember]
        private string p_imunidade = "";

        /// <summary>
        /// Each property below simply gets or sets its backing field. The setter stores null or any
        /// text unchanged, and the order of properties has no effect on serialization.
        /// </summary>
        public string Lote_rps_id {
            get { return lote_rps_id; }
            set { lote_rps_id = value; }
        }
        public string Nrolote {
            get { return nrolote; }
            set { nrolote = value; }
        }
        public string Quantidaderps {
            get { return quantidaderps; }
            set { quantidaderps = value; }
        }
        public string InfRps_id {
            get { return infRps_id; }
            set { infRps_id = value; }
        }
        public string Rps_serie {
            get { return rps_serie; }
            set { rps_serie = value; }
        }
        public string Rps_tipo {
            get { return rps_tipo; }
            set { rps_tipo = value; }
        }
        public string Regime_especial_tributacao {
            get { return regime_especial_tributacao; }
            set { regime_especial_tributacao = value; }
        }
        public string Optante_simples_nacional {
            get { return optante_simples_nacional; }
            set { optante_simples_nacional = value; }
        }
        public string Incentivador_cultural {
            get { return incentivador_cultural; }
            set { incentivador_cultural = value; }
        }
        public string Status {
            get { return status; }
            set { status = value; }
        }
        public string Valor_servicos {
            get { return valor_servicos; }
            set { valor_servicos = value; }
        }
        public string Outras_retencoes {
            get { return outras_retencoes; }
            set { outras_retencoes = value; }
        }
        public string Aliquota {
            get { return aliquota; }
            set { aliquota = value; }
        }
        public string Item_lista_servico {
            get { return item_lista_servico; }
            set { item_lista_servico = value; }
        }
        public string Numero_obra {
            get { return numero_obra; }
            set { numero_obra = value; }
        }
        public string Vl_ded_obra {
            get { return vl_ded_obra; }
            set { vl_ded_obra = value; }
        }
        public string Valor_iss {
            get { return valor_iss; }
            set { valor_iss = value; }
        }
        public string Itens_servico {
            get { return itens_servico; }
            set { itens_servico = value; }
        }
        public string Itens_materiais {
            get { return itens_materiais; }
            set { itens_materiais = value; }
        }
        public string Motivo_cancelamento {
            get { return motivo_cancelamento; }
            set { motivo_cancelamento = value; }
        }
        public string Natureza_operacao {
            get { return natureza_operacao; }
            set { natureza_operacao = value; }
        }
        public string Tomador_nome {
            get { return tomador_nome; }
            set { tomador_nome = value; }
        }
        public string Tomador_cnpjcpf {
            get { return tomador_cnpjcpf; }
            set { tomador_cnpjcpf = value; }
        }
        public string Tomador_inscrmunicipal {
            get { return tomador_inscrmunicipal; }
            set { tomador_inscrmunicipal = value; }
        }
        public string Tomador_cep {
            get { return tomador_cep; }
            set { tomador_cep = value; }
        }
        public string Tomador_logradouro {
            get { return tomador_logradouro; }
            set { tomador_logradouro = value; }
        }
        public string Tomador_numero {
            get { return tomador_numero; }
            set { tomador_numero = value; }
        }
        public string Tomador_bairro {
            get { return tomador_bairro; }
            set { tomador_bairro = value; }
        }
        public string Tomador_email {
            get { return tomador_email; }
            set { tomador_email = value; }
        }
        public string Tomador_complemento {
            get { return tomador_complemento; }
            set { tomador_complemento = value; }
        }
        public string Tomador_uf {
            get { return tomador_uf; }
            set { tomador_uf = value; }
        }
        public string Tomador_municipio {
            get { return tomador_municipio; }
            set { tomador_municipio = value; }
        }
        public string Local_prestacao {
            get { return local_prestacao; }
            set { local_prestacao = value; }
        }
        public string Token {
            get { return token; }
            set { token = value; }
        }
        public string Dataemissao {
            get { return dataemissao; }
            set { dataemissao = value; }
        }
        public string Rps_numero {
            get { return rps_numero; }
            set { rps_numero = value; }
        }
        /// <summary>
        /// Returns null on a new instance because rps_data has no initializer; callers that need an
        /// empty string must supply their own default, for example with ??.
        /// </summary>
        public string Rps_data {
            get { return rps_data; }
            set { rps_data = value; }
        }
        public string Discriminacao {
            get { return discriminacao; }
            set { discriminacao = value; }
        }
        public string Observacao {
            get { return observacao; }
            set { observacao = value; }
        }
        /// <summary>
        /// From here to Aliq_cofins each getter returns null until assigned, except Iss_retido,
        /// which returns an empty string.
        /// </summary>
        public string Valor_csll {
            get { return valor_csll; }
            set { valor_csll = value; }
        }
        public string Aliq_csll {
            get { return aliq_csll; }
            set { aliq_csll = value; }
        }
        public string Valor_irrf {
            get { return valor_irrf; }
            set { valor_irrf = value; }
        }
        public string Aliq_irrf {
            get { return aliq_irrf; }
            set { aliq_irrf = value; }
        }
        public string Valor_inss {
            get { return valor_inss; }
            set { valor_inss = value; }
        }
        public string Aliq_inss {
            get { return aliq_inss; }
            set { aliq_inss = value; }
        }
        public string Valor_retencao_iss {
            get { return valor_retencao_iss; }
            set { valor_retencao_iss = value; }
        }
        public string Iss_retido {
            get { return iss_retido; }
            set { iss_retido = value; }
        }
        public string Base_calculo {
            get { return base_calculo; }
            set { base_calculo = value; }
        }
        public string Valor_deducoes {
            get { return valor_deducoes; }
            set { valor_deducoes = value; }
        }
        public string Valor_pis {
            get { return valor_pis; }
            set { valor_pis = value; }
        }
        public string Aliq_pis {
            get { return aliq_pis; }
            set { aliq_pis = value; }
        }
        public string Valor_cofins {
            get { return valor_cofins; }
            set { valor_cofins = value; }
        }
        public string Aliq_cofins {
            get { return aliq_cofins; }
            set { aliq_cofins = value; }
        }
        public string Prestador_nome {
            get { return prestador_nome; }
            set { prestador_nome = value; }
        }
        public string Prestador_razao {
            get { return prestador_razao; }
            set { prestador_razao = value; }
        }
        public string Prestador_cnpjcpf {
            get { return prestador_cnpjcpf; }
            set { prestador_cnpjcpf = value; }
        }
        public string Prestador_inscrmunicipal {
            get { return prestador_inscrmunicipal; }
            set { prestador_inscrmunicipal = value; }
        }
        public string Prestador_endereco {
            get { return prestador_endereco; }
            set { prestador_endereco = value; }
        }
        public string Prestador_logradouro {
            get { return prestador_logradouro; }
            set { prestador_logradouro = value; }
        }
        public string Prestador_numero {
            get { return prestador_numero; }
            set { prestador_numero = value; }
        }
        public string Prestador_complemento {
            get { return prestador_complemento; }
            set { prestador_complemento = value; }
        }
        public string Prestador_bairro {
            get { return prestador_bairro; }
            set { prestador_bairro = value; }
        }
        public string Prestador_cep {
            get { return prestador_cep; }
            set { prestador_cep = value; }
        }
        public string Prestador_municipio {
            get { return prestador_municipio; }
            set { prestador_municipio = value; }
        }
        public string Codigo_municipio_prestador {
            get { return codigo_municipio_prestador; }
            set { codigo_municipio_prestador = value; }
        }
        public string Prestador_uf {
            get { return prestador_uf; }
            set { prestador_uf = value; }
        }
        public string Prestador_email {
            get { return prestador_email; }
            set { prestador_email = value; }
        }
        /// <summary>
        /// This field and the one in Cancela_evrador belong to separate classes; their values are
        /// not shared, and only the serialized name matches.
        /// </summary>
        public string Estado_documento {
            get { return estado_documento; }
            set { estado_documento = value; }
        }
        public string Codigo_atividade {
            get { return codigo_atividade; }
            set { codigo_atividade = value; }
        }
        public string Cnae {
            get { return cnae; }
            set { cnae = value; }
        }
        public string Desc_servico {
            get { return desc_servico; }
            set { desc_servico = value; }
        }
        /// <summary>
        /// Valor_aliquota is the only getter at this end of the class that returns null on a new
        /// instance; the properties around it return empty strings.
        /// </summary>
        public string Valor_aliquota {
            get { return valor_aliquota; }
            set { valor_aliquota = value; }
        }
        public string C_trib_nac {
            get { return c_trib_nac; }
            set { c_trib_nac = value; }
        }
        public string C_nbs {
            get { return c_nbs; }
            set { c_nbs = value; }
        }
        public string Trib_issqn {
            get { return trib_issqn; }
            set { trib_issqn = value; }
        }
        /// <summary>
        /// Like every property here, P_imunidade performs no validation, so any check on its
        /// content has to happen in the code that reads or writes the instance.
        /// </summary>
        public string P_imunidade {
            get { return p_imunidade; }
            set { p_imunidade = value; }
        }
    }
}
