/*
 * Implements an NFS-e plugin that turns the shared Beltaro request objects into form-encoded HTTP
 * POSTs to a municipal web service, and turns the replies back into ABRASF-style XML strings
 * returned through ref parameters. To send a batch, ConverteEnviarLoteRpsEnvio first fills an
 * Envio_evrador object and leaves a pipe-delimited item list in the items_Rps field.
 * RetornaDadosXml then builds the XML body that Transmite posts. A successful send writes a
 * six-line record under the relative lotes folder, keyed by provider CpfCnpj and the RPS
 * Numero.Serie.Tipo. Both query operations read that record back to fill fields the server reply
 * lacks, so a send must come before a query in the same working directory. Every operation looks
 * up an access token by CpfCnpj and sends it as the raw Authorization header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using nfsetipos;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.Serialization.Json;
using nfse_envio_evrador;
using nfse_cancela_evrador;
using nfsecomum;
using Funcoes;

namespace plugins
{
    /// <summary>
    /// Besides constants, the instance keeps only items_Rps, and municipality data lives in a
    /// static cache. An instance that serves several sends in turn therefore holds only the item
    /// list of its latest conversion.
    /// </summary>
    public class plugin_evrador : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Holds the pipe-delimited service items built by ConverteEnviarLoteRpsEnvio.
        /// BeltaroEnviarLoteRps reads it back and puts it in place of the #items_Rps# marker after
        /// JSON serialization. Each conversion overwrites it, so the substitution must follow the
        /// conversion of the same request.
        /// </summary>
        private string items_Rps = "";

        // Nova constante de versão
        private const string VERSAONOVA = "6";

        // Constantes de versão originais
        private const string VERSAO = "v6 26/01/2026";

        private static System.Net.Security.RemoteCertificateValidationCallback validacaoCertificado;

        /// <summary>
        /// Reports VERSAONOVA to the host. The longer VERSAO text is only written to the log at the
        /// start of each operation.
        /// </summary>
        public void Versao(ref string versao)
        {
            // Retorna a nova constante de versão
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Supplies the base addresses. Each operation appends its own .rule path and sys query
        /// string to whichever url the caller passes in, so these values must not end with a slash.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://MUNICIPIO.hm2solucoes.com.br/tributacao";
            homologacao = "http://hm2solucoes.com:8081/ws_nfe";
        }

        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature. It logs the server
        /// certificate name and accepts the certificate only when SslPolicyErrors is None, so a
        /// name mismatch, a missing certificate or an untrusted chain returns false.
        /// </summary>
        private static bool ValidaCertificado(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            nfsecomum.Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Replaces every occurrence of token in texto with ***, so a JSON containing "token":"abc"
        /// is logged as "token":"***". A null or empty texto or token returns texto unchanged; the
        /// guard is needed because string.Replace throws on an empty search value.
        /// </summary>
        private static string OcultaToken(string texto, string token)
        {
            if (string.IsNullOrEmpty(texto) || string.IsNullOrEmpty(token))
                return texto;
            return texto.Replace(token, "***");
        }

        /// <summary>
        /// Sends the first RPS of the batch. On success it answers with an EnviarLoteRpsResposta
        /// whose Protocolo is that RPS's Numero.Serie.Tipo; otherwise it returns a
        /// ListaMensagemRetorno built from the raw reply. Only ListaRps[0] is read here and in the
        /// conversion, while the item list comes from ComplementoServicos.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_evrador BeltaroEnviarLoteRps " + VERSAO);
            
            // The conversion must run before the serialization below, because it also fills the
            // items_Rps field that the marker substitution depends on.
            nfse_envio_evrador.Envio_evrador json = ConverteEnviarLoteRpsEnvio(envio);
            string jsonString = ConverteObjectParaJSon(json);
            // This first serialization serves only the log, with the token masked. The XML built
            // next is the body that Transmite posts.
            nfsecomum.Log.WriteLine("ENVIO convertido: \r\n" + OcultaToken(jsonString, json.Token));

            // RetornaDadosXml never writes the token, so this XML is logged as it is.
            string xml = RetornaDadosXml(json);
            nfsecomum.Log.WriteLine("XML: \r\n" + xml);

            // Serializes again and then puts the raw item list in place of the #items_Rps# marker.
            // The logged JSON therefore shows the items as text that the serializer never escaped.
            var serializer = new DataContractJsonSerializer(typeof(Envio_evrador));
            var ms = new MemoryStream();
            serializer.WriteObject(ms, json);
            jsonString = Encoding.UTF8.GetString(ms.ToArray());
            jsonString = jsonString.Replace("#items_Rps#", items_Rps);
            nfsecomum.Log.WriteLine("JSON: \r\n" + OcultaToken(jsonString, json.Token));

            // The same endpoint path is appended for production ("p") and homologation. Only the
            // base url supplied by the caller tells them apart.
            if (!envio.Ambiente.Equals("p"))
            {
                url = url + "/RecepcionarLoteRps.rule?sys=TRB";
            }
            else
            {
                url = url + "/RecepcionarLoteRps.rule?sys=TRB";
            }

            // The header token is looked up by LoteRps.CpfCnpj, while the token inside the
            // converted object was looked up by the provider CpfCnpj in ComplementoLote.
            string token = FunGenericas.BuscaChaveConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item);
            // Logs only whether a token exists, never its value.
            nfsecomum.Log.WriteLine("Authorization:" + (string.IsNullOrEmpty(token) ? "" : "***"));
            // Transmite sends the XML as the form field xml, URL-encoded. When the server answers
            // with an HTTP error, Transmite returns the error body, so the check below also sees
            // server error text.
            string retorno = Transmite(url, certificado, "BeltaroEnviarLoteRps", token, xml);
            nfsecomum.Log.WriteLine("RESPOSTA: \r\n" + retorno);

            // Success is detected by an exact substring match. A reply with a space after the
            // colon or a different case falls into the error branch.
            if (retorno.Contains("\"status\":\"sucesso\""))
            {
                // The protocol key joins Numero, Serie and Tipo of the first RPS with dots: 15, A
                // and 1 give "15.A.1". BeltaroConsultarLoteRps later receives this value back as
                // Protocolo and rebuilds the same file name from it.
                string protocolo = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
                // Stays empty so that the record keeps its fixed six positions. The readers take
                // each line by position.
                string situacao = "";
                // DataRecebimento carries the RPS emission date in yyyy-MM-ddTHH:mm:ss form, not
                // the moment the server received the batch.
                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\n " +
                    "<NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote>\n " +
                    "<DataRecebimento>" + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataRecebimento>\n " +
                    "<Protocolo>" + protocolo + "</Protocolo>\n" +
                    "</EnviarLoteRpsResposta>";

                // The path is relative, so the folder is created under the process working
                // directory. The query methods read from the same relative location.
                if (!Directory.Exists("lotes"))
                {
                    Directory.CreateDirectory("lotes");
                }
                // The file name is the provider CpfCnpj followed by the protocol, for example
                // <cnpj>.15.A.1. BeltaroConsultarNfseRps rebuilds exactly this key from Prestador
                // and IdentificacaoRps.
                string arquivo = envio.ComplementoLote.DadosPrestador.IdentificacaoPrestador.CpfCnpj.Item + "." + protocolo;
                // This StreamWriter constructor truncates an existing file, so resending the same
                // RPS for the same provider replaces the earlier record.
                System.IO.StreamWriter sw = new System.IO.StreamWriter("lotes\\" + arquivo);
                //gravar o retorno em linhas na ordem
                //0-chave protocolo (chave nota gerada) CodigoVerificacao
                //1-situação
                //2-data emissao
                //3-numero rps;
                //4-série rsp
                //5-tipo rps
                sw.WriteLine(protocolo);
                sw.WriteLine(situacao);
                // The emission date is written with time, and the query responses reuse this text
                // for DataEmissao and Competencia.
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss"));
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                // Tipo is written as its integer value here, while the protocol and file name use
                // Tipo's ToString text.
                sw.WriteLine(Convert.ToInt32(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo));
                sw.Close();
            }
            else
            {
                // Example of the error parse: a reply {"status":"erro","dados":"x"} splits into
                // {"status":"erro" and "dados":"x"}. Only the second piece is kept; braces and
                // quotes are removed and dados becomes Erro, which gives the message Erro:x with
                // code E91.
                string[] resposta_parse = retorno.Split(',');
                string nmmensagem = "";
                string listaMensagemRetorno = "";
                // Starts at index 1 when there are several pieces, so the first comma-separated
                // piece is dropped. A reply without any comma is kept whole as the single message
                // E90.
                for (int i = resposta_parse.Length > 1 ? 1 : 0; i < resposta_parse.Length; i++)
                {
                    nmmensagem = resposta_parse[i];
                    // Text inside a value that contains commas is split across several messages,
                    // because the split ignores JSON quoting.
                    nmmensagem = nmmensagem.Replace("{", "").Replace("}", "").Replace("dados", "Erro");
                    nmmensagem = nmmensagem.Replace("\"", "");

                    // Each code is E9 followed by the piece index, so pieces 1, 2 and 3 give E91,
                    // E92 and E93.
                    listaMensagemRetorno = listaMensagemRetorno + "<MensagemRetorno><Codigo>E9" + i + "</Codigo><Mensagem>" + nmmensagem + "</Mensagem></MensagemRetorno>";

                }

                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + listaMensagemRetorno + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
            }
        }

        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_evrador BeltaroEnviarLoteRpsSincrono - Operação não implementada" + VERSAO);
        }

        /// <summary>
        /// Answers a batch query by replaying the stored send record. The Protocolo received is
        /// turned back into the lotes file name, and the RPS number from that file is posted. A
        /// found note becomes a Situacao 4 response, and any other reply becomes Situacao 3 with
        /// the parsed error.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_evrador BeltaroConsultarLoteRps " + VERSAO);
            // Uses the same endpoint in both environments, and the same endpoint as
            // BeltaroConsultarNfseRps.
            if (!envio.Ambiente.Equals("p"))
            {
                url = url + "/ConsultarNfsePorRps.rule?sys=TRB";
            }
            else
            {
                url = url + "/ConsultarNfsePorRps.rule?sys=TRB";
            }

            string token = "";
            // The token is keyed by the provider CpfCnpj of the query.
            token = FunGenericas.BuscaChaveConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);

            // Rebuilds the name written by BeltaroEnviarLoteRps: Protocolo "15.A.1" gives
            // <cnpj>.15.A.1.
            string nmprotocolo = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
            //gravar o retorno em linhas na ordem
            //0-chave protocolo (chave nota gerada) CodigoVerificacao
            //1-situação
            //2-data emissao
            //3-numero rps;
            //4-série rsp
            //5-tipo rps
            System.IO.StreamReader sr = new System.IO.StreamReader("lotes\\" + nmprotocolo);
            // If no record exists for the key, the StreamReader constructor has already thrown
            // FileNotFoundException, which this method does not catch. The lines are read in the
            // order the writer used.
            string codigoVerificacao = sr.ReadLine();
            string situacao = sr.ReadLine();
            string dataEmissao = sr.ReadLine();
            string numeroRps = sr.ReadLine();
            string serieRps = sr.ReadLine();
            string tipoRps = sr.ReadLine();
            sr.Close();

            // Only the RPS number goes to the server. Series and type from the record are used
            // only to fill the response.
            string xmlString = numeroRps;
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xmlString);
            string retorno = "";
            // Transmite posts this as numeroRPS=<number> without URL encoding.
            retorno = Transmite(url, certificado, "BeltaroConsultarLoteRps", token, xmlString);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + retorno);
            
            // Any reply that contains the key "nota": counts as found and is deserialized with the
            // DataContract types in plugins.nota. An empty Nota array would make the [0] index
            // throw IndexOutOfRangeException.
            if (retorno.Contains("\"nota\":"))
            {
                plugins.nota.Resposta resp = ConverteJsonParaObject<plugins.nota.Resposta>(retorno);
                string nmnota = resp.Nota[0].NumeroNota;
                resposta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>"
                    + nmnota + "</Numero><CodigoVerificacao>" + codigoVerificacao + "</CodigoVerificacao><DataEmissao>" + dataEmissao + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + "</Numero><Serie>" + serieRps + "</Serie><Tipo>" +
                    tipoRps + "</Tipo></IdentificacaoRps><DataEmissao>" + dataEmissao + "</DataEmissao> <Status>0</Status></Rps><Competencia>" + dataEmissao + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                
            }
            else
            {
                // Example: {"erros":[{"codigo":"10","mensagem":"x"}]} gives the code "codigo":"10"
                // and the message "mensagem":"x". The quotes and key names stay in both values.
                string[] resposta_parse = retorno.Split(',');
                string nmCodigoErro = resposta_parse[0];
                // With a single piece, the message is the same text as the code.
                string nmmensagem = resposta_parse[resposta_parse.Length > 1 ? 1 : 0];
                nmmensagem = nmmensagem.Replace("{", "").Replace("}", "").Replace("]", "");
                // Removes the opening of the erros array, leaving the first key/value pair as the
                // code.
                nmCodigoErro = nmCodigoErro.Replace("{\"erros\":[{", "");

                resposta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao>\n<ListaMensagemRetorno>\n<MensagemRetorno>\n<Codigo>" +
                    nmCodigoErro + "</Codigo>\n<Mensagem>" + nmmensagem + "</Mensagem>\n<Correcao>Verifcar erro retornado!</Correcao>\n</MensagemRetorno>\n</ListaMensagemRetorno>\n</ConsultarLoteRpsResposta>";
            }

        }

        /// <summary>
        /// Queries one RPS by number, series and type. It combines the stored send record with the
        /// note number cut directly out of the raw reply text, rather than deserializing the reply.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_evrador BeltaroConsultarNfseRps " + VERSAO);
            if (!envio.Ambiente.Equals("p"))
            {
                url = url + "/ConsultarNfsePorRps.rule?sys=TRB";
            }
            else
            {
                url = url + "/ConsultarNfsePorRps.rule?sys=TRB";
            }

            string token = "";
            token = FunGenericas.BuscaChaveConfigurador(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
            // Logs only whether a token exists, never its value.
            nfsecomum.Log.WriteLine("Authorization:" + (string.IsNullOrEmpty(token) ? "" : "***"));

            // This key must match the name written at send time, <cnpj>.Numero.Serie.Tipo, with
            // each part in the same ToString form.
            string nmprotocolo = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." +
                envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
            //gravar o retorno em linhas na ordem
            //0-chave protocolo (chave nota gerada) CodigoVerificacao
            //1-situação
            //2-data emissao
            //3-numero rps;
            //4-série rsp
            //5-tipo rps
            System.IO.StreamReader sr = new System.IO.StreamReader("lotes\\" + nmprotocolo);
            // A missing record makes the StreamReader constructor above throw
            // FileNotFoundException to the caller.
            string codigoVerificacao = sr.ReadLine();
            string situacao = sr.ReadLine();
            string dataEmissao = sr.ReadLine();
            string numeroRps = sr.ReadLine();
            string serieRps = sr.ReadLine();
            string tipoRps = sr.ReadLine();
            sr.Close();

            // Posts the number from the request rather than the one read from the record. The two
            // are equal whenever the key matched.
            string xmlString = envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xmlString);

            //transmitir a consulta
            string retorno = "";

            retorno = Transmite(url, certificado, "BeltaroConsultarNfseRps", token, xmlString);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + retorno);

            // Locates "numeroNota": in the raw reply. Without that key, numeroNota stays empty,
            // even if the reply still contains "nota": below.
            int inicioNota = retorno.IndexOf("\"numeroNota\":");
            string numeroNota = "";
            if (inicioNota >= 0)
            {
                numeroNota = retorno.Substring(inicioNota);
                // 21 is the length of ,"naturezaPrestacao": and 13 is the length of "numeroNota":.
                // So Substring(13, markerIndex - 13) keeps only the value between them. For
                // example, "numeroNota":123,"naturezaPrestacao": yields 123, and a quoted value
                // keeps its quotes.
                int fimNota = numeroNota.LastIndexOf(",\"naturezaPrestacao\":") + 21;
                // When the marker is absent, LastIndexOf gives -1, the computed length is -14, and
                // the empty string is used. Because the last marker is taken, a reply holding
                // several notes spans from the first number to the final marker.
                numeroNota = fimNota - 13 - 21 >= 0 ? numeroNota.Substring(13, fimNota - 13 - 21) : "";
            }



            // Uses the same found test as the batch query. The extracted text fills both Numero
            // and CodigoVerificacao.
            if (retorno.Contains("\"nota\":"))
            {
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>"
                    + numeroNota + "</Numero><CodigoVerificacao>" + numeroNota + "</CodigoVerificacao><DataEmissao>" + dataEmissao + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + "</Numero><Serie>" + serieRps + "</Serie><Tipo>" +
                    tipoRps + "</Tipo></IdentificacaoRps><DataEmissao>" + dataEmissao + "</DataEmissao> <Status>0</Status></Rps><Competencia>" + dataEmissao + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
            }
            else
            {
                // Uses the same comma-split error parse as BeltaroConsultarLoteRps, without a
                // Situacao element in the response.
                string[] resposta_parse = retorno.Split(',');
                string nmCodigoErro = resposta_parse[0];
                string nmmensagem = resposta_parse[resposta_parse.Length > 1 ? 1 : 0];
                nmmensagem = nmmensagem.Replace("{", "").Replace("}", "").Replace("]", "");
                nmCodigoErro = nmCodigoErro.Replace("{\"erros\":[{", "");

                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>\n<MensagemRetorno>\n<Codigo>" +
                    nmCodigoErro + "</Codigo>\n<Mensagem>" + nmmensagem + "</Mensagem>\n</MensagemRetorno>\n</ListaMensagemRetorno>\n</ConsultarNfseRpsResposta>";
            }
        }

        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_evrador BeltaroConsultarNfse - Operação nao implementada " + VERSAO);
        }

        /// <summary>
        /// Cancels one note. The number is trimmed by ConverteCancelarNfseEnvio, a form body is
        /// posted, and either a confirmation echoing the request or a parsed error list is
        /// returned.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_evrador BeltaroCancelarNfse " + VERSAO);

            // The conversion supplies the trimmed note number and the reason text. Its Token and
            // Estado_documento are not used in the body below.
            nfse_cancela_evrador.Cancela_evrador json = ConverteCancelarNfseEnvio(envio);

            if (!envio.Ambiente.Equals("p"))
            {
                url = url + "/CancelarNfse.rule?sys=TRB";
            }
            else
            {
                url = url + "/CancelarNfse.rule?sys=TRB";
            }

            //pesquisa token
            string token = "";
            // The token is keyed by the CpfCnpj inside the note identification.
            token = FunGenericas.BuscaChaveConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);
            // Logs only whether a token exists, never its value.
            nfsecomum.Log.WriteLine("Authorization:" + (string.IsNullOrEmpty(token) ? "" : "***"));

            // Taken from the local clock before transmitting, and returned as the confirmation
            // DataHora. No time is read from the server reply.
            string dataCancelamento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // For number 456 and code 1, this gives
            // numeronotacancelamento=456&motivocancelamento="Erro na
            // emissão"&descricaocancelamento="Erro na emissão". The quotes are literal, the text
            // is not URL-encoded, and the reason fills both fields.
            string xmlString = "numeronotacancelamento=" + json.Numero + "&motivocancelamento=\"" + json.Motivo_cancelamento + "\"&descricaocancelamento=\"" + json.Motivo_cancelamento + "\"";
            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xmlString);

            // Transmite posts this string unchanged as the form body.
            string retorno = Transmite(url, certificado, "BeltaroCancelarNfse", token, xmlString);
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + retorno);
            // Unlike the send check, this match also requires a comma right after sucesso.
            if (retorno.Contains("\"status\":\"sucesso\","))
            {
                // Echoes the request's identification, municipality and cancellation code back as
                // the confirmation. The InfPedidoCancelamento Id attribute is left empty.
                resposta = "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento Id=\"\"><IdentificacaoNfse><Numero>"
                    + json.Numero + "</Numero><CpfCnpj><Cnpj>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item + "</Cnpj></CpfCnpj><InscricaoMunicipal>"
                    + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "</InscricaoMunicipal><CodigoMunicipio>"
                    + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>"
                    + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento + "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>"
                    + dataCancelamento + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
            }
            else
            {
                // Uses the same comma-split error parse as the query methods.
                string[] resposta_parse = retorno.Split(',');
                string nmCodigoErro = resposta_parse[0];
                string nmmensagem = resposta_parse[resposta_parse.Length > 1 ? 1 : 0];
                nmmensagem = nmmensagem.Replace("{", "").Replace("}", "").Replace("]", "");
                nmCodigoErro = nmCodigoErro.Replace("{\"erros\":[{", "");


                resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>"
                    + nmCodigoErro + "</Codigo><Mensagem>" + nmmensagem + "</Mensagem><Correcao>Verifcar erro retornado!</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
        }

        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado)
        {
            string retorno = "";
            return retorno;
        }

        /// <summary>
        /// Maps the first RPS and the lote and prestador complements onto Envio_evrador. It applies
        /// two per-provider switches read from the configurator, and as a side effect stores the
        /// item list in the items_Rps field.
        /// </summary>
        public Envio_evrador ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            //IMPORTANTE!!!! Essa versão é para a evrador. Ela se utiliza do Configurador para Busca Chave de Acesso.
            // Preencher também algumas variáveis que a EVRADOR necessita para se conectar a API.

            string divideAliquotaPor100 = FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "divideAliquotaPor100");
            // Both switches take effect only for the text sim, compared case-insensitively. Any
            // other value keeps the default behaviour.
            string enviarCodigoMunicipioIbgeTomador = FunGenericas.BuscaComplementosConfigurador(orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "enviarCodigoMunicipioIbgeTomador");

            // Converte o envio para o tipo da biblioteca
            nfse_envio_evrador.Envio_evrador jsonEnvio = new nfse_envio_evrador.Envio_evrador();
            // -----------------Tomador
            nfsetipos.tcDadosTomador tomador = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador;
            // Only ListaRps[0] and ComplementoRps[0] are read, so further RPS in the batch do not
            // reach the request.
            jsonEnvio.Tomador_nome = tomador.RazaoSocial;
            jsonEnvio.Tomador_cnpjcpf = tomador.IdentificacaoTomador.CpfCnpj.Item;
            jsonEnvio.Tomador_inscrmunicipal = tomador.IdentificacaoTomador.InscricaoMunicipal;
            jsonEnvio.Tomador_cep = tomador.Endereco.Cep;
            jsonEnvio.Tomador_logradouro = tomador.Endereco.Endereco;
            jsonEnvio.Tomador_numero = tomador.Endereco.Numero;
            jsonEnvio.Tomador_bairro = tomador.Endereco.Bairro;
            jsonEnvio.Tomador_email = tomador.Contato.Email;
            jsonEnvio.Tomador_complemento = tomador.Endereco.Complemento;
            jsonEnvio.Tomador_uf = tomador.Endereco.Uf;
            // Defaults to the municipality name from the complement. The switch below can replace
            // it with the IBGE code.
            jsonEnvio.Tomador_municipio = orig.ComplementoRps[0].NomeMunicipioTomador; // Original

            //enviarCodigoMunicipioIbgeTomador
            if (enviarCodigoMunicipioIbgeTomador.Equals("sim", System.StringComparison.OrdinalIgnoreCase))
            {
                // A code whose text is empty keeps the name.
                if (tomador.Endereco != null && !string.IsNullOrEmpty(tomador.Endereco.CodigoMunicipio.ToString()))
                {
                    jsonEnvio.Tomador_municipio = tomador.Endereco.CodigoMunicipio.ToString();
                }
            }

            // ----------------- Token
            // Busca a chave do configurador
            jsonEnvio.Token = FunGenericas.BuscaChaveConfigurador(orig.ComplementoLote.DadosPrestador.IdentificacaoPrestador.CpfCnpj.Item);

            // ----------------- dados RPS
            // Predifinindo as variáveis para tratamentos lógicos dos dados
            nfsetipos.tcInfRps Rps = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps;
            // Dataemissao and Rps_data carry only the date, without time.
            jsonEnvio.Dataemissao = Rps.DataEmissao.ToString("yyyy-MM-dd");
            jsonEnvio.Rps_numero = Rps.IdentificacaoRps.Numero;
            jsonEnvio.Rps_serie = Rps.IdentificacaoRps.Serie;
            jsonEnvio.Rps_tipo = Rps.IdentificacaoRps.Tipo.ToString();
            jsonEnvio.Rps_data = Rps.DataEmissao.ToString("yyyy-MM-dd");

            // ----------------- Lote
            jsonEnvio.Lote_rps_id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            jsonEnvio.InfRps_id = orig.EnviarLoteRpsEnvio.LoteRps.Id; // ID da INfRps recebendo o mesmo número do Lote
            jsonEnvio.Nrolote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;



            //------ Serviço
            nfsetipos.tcDadosServico servico = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico;
            nfsetipos.tcIBSCBS IBSCBS = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.IBSCBS;
            
            jsonEnvio.Quantidaderps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps.ToString();

            // Local da Prestação
            string nmmunicipio = "";
            // Loads the code list from disk once per process. Later calls return at once.
            plugin_evrador.Municipios.CarregaMunicipios();
            // nmmunicipio is empty, so an IBGE code that is absent from the list yields an empty
            // Local_prestacao. A failure inside the search yields "0".
            jsonEnvio.Local_prestacao = plugin_evrador.Municipios.Pesquisa(nmmunicipio, servico.CodigoMunicipio.ToString());

            // -----------------Natureza da Operação
            Dictionary<sbyte, sbyte> operacoes = new Dictionary<sbyte, sbyte>()
            {
                { 1, 1 }, //1- Em tributação no município
                { 2, 3 }, //2- Tributação em outra praça
                { 3, 3 }, //3- Dedução/Redução de Vla.Deduzidos
                { 4, 1 }, //4- Em tributação no município (ISS devido)
                { 5, 4 }, //5 - Com suspensão decisão judicial
                { 6, 5 }, //6- Isenção
                { 7, 6 }, //7- Imunidade
            };

            // The ExigibilidadeISS of each service complement is translated through operacoes. For
            // example, 2 maps to 3 and 6 maps to 5.
            nfsetipos.tcComplementoServico[] complemento_servicos = orig.ComplementoServicos;
            foreach (nfsetipos.tcComplementoServico complemento in complemento_servicos)
            {
                // Each complement overwrites the value, so the last one decides. An
                // ExigibilidadeISS outside 1..7 throws KeyNotFoundException, and an empty
                // complement list leaves the field unset.
                jsonEnvio.Natureza_operacao = operacoes[complemento.Servico.ExigibilidadeISS].ToString();
            }

            // Dados do Servico
            jsonEnvio.Discriminacao = servico.Discriminacao;
            jsonEnvio.Observacao = orig.ComplementoRps[0].Observacao;
            // Takes CodigoTributacaoMunicipio as it stands.
            jsonEnvio.Regime_especial_tributacao = servico.CodigoTributacaoMunicipio;
            jsonEnvio.Optante_simples_nacional = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional.ToString();
            jsonEnvio.Incentivador_cultural = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.IncentivoFiscal.ToString();
            jsonEnvio.Status = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.Status.ToString();

            // Valores
            nfsetipos.tcValoresDeclaracaoServico valores = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores;
            // ToString follows the current culture, so a comma decimal separator is turned into a
            // dot: 1234,50 becomes 1234.50.
            jsonEnvio.Valor_deducoes = valores.ValorDeducoes.ToString().Replace(",", ".");
            jsonEnvio.Outras_retencoes = valores.OutrasRetencoes.ToString().Replace(",", ".");
            jsonEnvio.Valor_servicos = valores.ValorServicos.ToString().Replace(",", ".");
            // Base_calculo is the gross ValorServicos. Deductions are sent separately in
            // Valor_deducoes.
            jsonEnvio.Base_calculo = valores.ValorServicos.ToString().Replace(",", ".");
            jsonEnvio.Valor_iss = valores.ValorIss.ToString().Replace(",", ".");
            // Writes the divided rate back into the input's Valores. Valor_aliquota below
            // therefore sees it too, and converting the same input twice divides twice. For
            // example, 5 becomes 0.05.
            if (divideAliquotaPor100.Equals("sim", System.StringComparison.OrdinalIgnoreCase))
                valores.Aliquota = DivideAliquotaPor100(valores.Aliquota);
            jsonEnvio.Aliquota = valores.Aliquota.ToString().Replace(",", ".");

            jsonEnvio.Item_lista_servico = servico.ItemListaServico.ToString();
            jsonEnvio.Iss_retido = servico.IssRetido.ToString();
            // A retained ISS repeats ValorIss; otherwise a fixed 0.00 is sent.
            if (servico.IssRetido == 1)
            {
                jsonEnvio.Valor_retencao_iss = valores.ValorIss.ToString().Replace(",", ".");
            }
            else
            {
                jsonEnvio.Valor_retencao_iss = "0.00";
            }
            jsonEnvio.Valor_inss = valores.ValorInss.ToString().Replace(",", ".");
            jsonEnvio.Valor_irrf = valores.ValorIr.ToString().Replace(",", ".");
            jsonEnvio.Valor_csll = valores.ValorCsll.ToString().Replace(",", ".");
            jsonEnvio.Valor_cofins = valores.ValorCofins.ToString().Replace(",", ".");
            jsonEnvio.Valor_pis = valores.ValorPis.ToString().Replace(",", ".");

            //Busca Complementos das Aliquotas
            jsonEnvio.Aliq_inss = FunGenericas.BuscaCampoComplementoRps(orig, "AliqInss", Rps.IdentificacaoRps.Numero, Rps.IdentificacaoRps.Serie, Rps.IdentificacaoRps.Tipo);
            jsonEnvio.Aliq_irrf = FunGenericas.BuscaCampoComplementoRps(orig, "AliqIrrf", Rps.IdentificacaoRps.Numero, Rps.IdentificacaoRps.Serie, Rps.IdentificacaoRps.Tipo);
            jsonEnvio.Aliq_csll = FunGenericas.BuscaCampoComplementoRps(orig, "AliqCsll", Rps.IdentificacaoRps.Numero, Rps.IdentificacaoRps.Serie, Rps.IdentificacaoRps.Tipo);
            jsonEnvio.Aliq_cofins = FunGenericas.BuscaCampoComplementoRps(orig, "AliqCofins", Rps.IdentificacaoRps.Numero, Rps.IdentificacaoRps.Serie, Rps.IdentificacaoRps.Tipo);
            jsonEnvio.Aliq_pis = FunGenericas.BuscaCampoComplementoRps(orig, "AliqPis", Rps.IdentificacaoRps.Numero, Rps.IdentificacaoRps.Serie, Rps.IdentificacaoRps.Tipo);

            // ↓ aplica padrão se vier vazio/nulo
            if (string.IsNullOrEmpty(jsonEnvio.Aliq_inss)) jsonEnvio.Aliq_inss = "0.00";
            if (string.IsNullOrEmpty(jsonEnvio.Aliq_irrf)) jsonEnvio.Aliq_irrf = "0.00";
            if (string.IsNullOrEmpty(jsonEnvio.Aliq_csll)) jsonEnvio.Aliq_csll = "0.00";
            if (string.IsNullOrEmpty(jsonEnvio.Aliq_cofins)) jsonEnvio.Aliq_cofins = "0.00";
            if (string.IsNullOrEmpty(jsonEnvio.Aliq_pis)) jsonEnvio.Aliq_pis = "0.00";





            // ------------Prestador
            nfsetipos.tcDadosPrestador prestador = orig.ComplementoLote.DadosPrestador;
            // Both the name and the razao field take RazaoSocial, and both endereco and logradouro
            // take Endereco.
            jsonEnvio.Prestador_nome = prestador.RazaoSocial;
            jsonEnvio.Prestador_razao = prestador.RazaoSocial;
            jsonEnvio.Prestador_cnpjcpf = prestador.IdentificacaoPrestador.CpfCnpj.Item;
            jsonEnvio.Prestador_inscrmunicipal = prestador.IdentificacaoPrestador.InscricaoMunicipal;
            jsonEnvio.Prestador_endereco = prestador.Endereco.Endereco;
            jsonEnvio.Prestador_logradouro = prestador.Endereco.Endereco;

            jsonEnvio.Prestador_numero = prestador.Endereco.Numero;
            jsonEnvio.Prestador_complemento = prestador.Endereco.Complemento;
            jsonEnvio.Prestador_bairro = prestador.Endereco.Bairro;
            jsonEnvio.Prestador_cep = prestador.Endereco.Cep;
            jsonEnvio.Codigo_municipio_prestador = prestador.Endereco.CodigoMunicipio.ToString();
            // A null municipality name is sent as an empty string.
            if (orig.ComplementoLote.NomeMunicipioPrestador != null)
            {
                jsonEnvio.Prestador_municipio = orig.ComplementoLote.NomeMunicipioPrestador;
            }
            else
            {
                jsonEnvio.Prestador_municipio = "";
            }
            jsonEnvio.Prestador_uf = prestador.Endereco.Uf;
            jsonEnvio.Prestador_email = prestador.Contato.Email;

            // Any environment other than "p" marks the document H, and production marks it N.
            if (!orig.Ambiente.Equals("p"))
                jsonEnvio.Estado_documento = "H";
            else
                jsonEnvio.Estado_documento = "N";

            //------------Codigo da Atividade
            jsonEnvio.Codigo_atividade = servico.ItemListaServico; // Alteração provisória para acertar caso o municipio exija a tag CodigoCNAE
            jsonEnvio.Cnae = servico.CodigoCnae.ToString();
            jsonEnvio.Desc_servico = servico.Discriminacao;
            // Read after the optional division, so it matches Aliquota.
            jsonEnvio.Valor_aliquota = valores.Aliquota.ToString().Replace(",", ".");

            // Acerto layout 28/10/2025 - São Jose do Belmonte
            jsonEnvio.C_nbs = servico.CodigoNbs;
            // C_trib_nac reuses ItemListaServico, as Codigo_atividade does.
            jsonEnvio.C_trib_nac = servico.ItemListaServico;

            // tag tribIssqn - obrigatória nos layouts novos daí acerto provisório portal em 28/10/2025 para São José do Belmonte
            switch (servico.ExigibilidadeISS)
            {
                // ExigibilidadeISS 2 and 3 both map to 4. Values outside 1..5 leave Trib_issqn
                // null, and RetornaDadosXml then omits the tribISSQN tag.
                case 1: //Exigivel "tribIssqn": "1",
                    jsonEnvio.Trib_issqn = "1";
                    break;
                case 2:  //Não Incidência //modificado em 31/10/2025
                    jsonEnvio.Trib_issqn = "4";
                    break;
                case 3:  //Isenta   //modificado em 31/10/2025
                    jsonEnvio.Trib_issqn = "4";
                    break;
                case 4:  //Exportação
                    jsonEnvio.Trib_issqn = "3";
                    break;
                case 5:  //Imune
                    jsonEnvio.Trib_issqn = "2";
                    break;
            }
            //tag pImunidade - São José do Belmonte - acerto em 28/10/2025 - portal
            string tpImunidadeISS = FunGenericas.BuscaCampoComplementoRps(orig, "tpImunidadeISS", Rps.IdentificacaoRps.Numero, Rps.IdentificacaoRps.Serie, Rps.IdentificacaoRps.Tipo);

            // pImunidade is sent only when Trib_issqn is "2", which only ExigibilidadeISS 5
            // produces, and only when the complement has a value.
            if (!string.IsNullOrEmpty(tpImunidadeISS) && jsonEnvio.Trib_issqn == "2")
            {
                jsonEnvio.P_imunidade = tpImunidadeISS;
            }

            //------------itens    
            string items_Rps = "";
            // Builds one segment per service complement, each starting with | and ending with #.
            // The segments are concatenated in array order.
            for (int i = 0; i < orig.ComplementoServicos.Length; i++)
            {
                // Net value of each item, for example 100.00 - 10.00 - 0.00 = 90.00.
                decimal valorServico = orig.ComplementoServicos[i].Servico.Valores.ValorServicos - orig.ComplementoServicos[i].Servico.Valores.DescontoCondicionado - orig.ComplementoServicos[i].Servico.Valores.DescontoIncondicionado;
                // Retention is decided by the main service's IssRetido, not per item. Retained
                // items repeat the rate and ISS in the last two fields, while the others send 0.00
                // there.
                if (servico.IssRetido == 1)
                {
                    // Example segment: |item|text|90.00|2.00|1.80|2.00|1.80#. The text is inserted
                    // verbatim, so a | or # inside Discriminacao shifts the fields.
                    items_Rps = items_Rps + "|" + orig.ComplementoServicos[i].Servico.ItemListaServico +
                    "|" + orig.ComplementoServicos[i].Servico.Discriminacao +
                     "|" + valorServico.ToString().Replace(",", ".") +
                      "|" + orig.ComplementoServicos[i].Servico.Valores.Aliquota.ToString().Replace(",", ".") +
                       "|" + orig.ComplementoServicos[i].Servico.Valores.ValorIss.ToString().Replace(",", ".") +
                       "|" + orig.ComplementoServicos[i].Servico.Valores.Aliquota.ToString().Replace(",", ".") +
                        "|" + orig.ComplementoServicos[i].Servico.Valores.ValorIss.ToString().Replace(",", ".") + "#";

                }
                else
                {
                    items_Rps = items_Rps + "|" + orig.ComplementoServicos[i].Servico.ItemListaServico +
                    "|" + orig.ComplementoServicos[i].Servico.Discriminacao +
                     "|" + valorServico.ToString().Replace(",", ".") +
                      "|" + orig.ComplementoServicos[i].Servico.Valores.Aliquota.ToString().Replace(",", ".") +
                       "|" + orig.ComplementoServicos[i].Servico.Valores.ValorIss.ToString().Replace(",", ".") +
                       "|0.00" +
                        "|0.00#";

                }


            }
            // The real list goes to the field, and the object gets only the #items_Rps# marker.
            // BeltaroEnviarLoteRps replaces the marker after serialization, so the list lands in
            // the JSON without the serializer's escaping.
            this.items_Rps = items_Rps;
            items_Rps = "#items_Rps#";
            jsonEnvio.Itens_servico = items_Rps;

            jsonEnvio.Vl_ded_obra = "0.00";


            return jsonEnvio;
        }

        /// <summary>
        /// Fills the token, the environment flag, the trimmed note number and the reason text for
        /// BeltaroCancelarNfse.
        /// </summary>
        public Cancela_evrador ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            nfse_cancela_evrador.Cancela_evrador jsonCancelar = new nfse_cancela_evrador.Cancela_evrador();

            //Busca Chave de acesso
            jsonCancelar.Token = FunGenericas.BuscaChaveConfigurador(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);

            // Production marks the document C, and any other environment marks it H.
            if (!orig.Ambiente.Equals("p"))
                jsonCancelar.Estado_documento = "H";
            else
                jsonCancelar.Estado_documento = "C";

            string numero = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            // Numbers longer than 11 characters lose their first four characters and then any
            // leading zeros. For example, 123400000456 becomes 00000456 and then 456. Shorter
            // numbers pass unchanged.
            if (numero.Length > 11)
            {
                numero = numero.Substring(4);
                while (numero.Substring(0, 1) == "0")
                {
                    numero = numero.Substring(1);
                }
            }
            jsonCancelar.Numero = numero;

            // Only code 1 maps to the emission-error text. Every other code is sent as service not
            // rendered.
            if (orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento == 1)
            {
                jsonCancelar.Motivo_cancelamento = "Erro na emissão";
            }
            else
            {
                jsonCancelar.Motivo_cancelamento = "Serviço não prestado";
            }


            return jsonCancelar;
        }

        /// <summary>
        /// Serializes obj using the DataContract attributes of T into memory and decodes the bytes
        /// as UTF-8. Exceptions from the serializer reach the caller unchanged.
        /// </summary>
        public string ConverteObjectParaJSon<T>(T obj)
        {
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                MemoryStream ms = new MemoryStream();
                serializer.WriteObject(ms, obj);
                string jsonString = Encoding.UTF8.GetString(ms.ToArray());
                ms.Close();
                return jsonString;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The inverse of ConverteObjectParaJSon. A reply that does not fit T makes ReadObject
        /// throw a SerializationException to the caller.
        /// </summary>
        public T ConverteJsonParaObject<T>(string jsonString)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            T obj = (T)serializer.ReadObject(ms);
            ms.Close();
            return obj;
        }

        /// <summary>
        /// Builds a flat JSON object by concatenation in a fixed key order, with each value
        /// inserted verbatim between quotes. Fields such as Rps_serie, Valor_servicos and
        /// Itens_servico are not part of it.
        /// </summary>
        public string RetornaDadosJson(nfse_envio_evrador.Envio_evrador json)
        {
            string linha = "{\"tomador_nome\":\"" + json.Tomador_nome + "\",\"tomador_cnpjcpf\":\"" + json.Tomador_cnpjcpf + "\",\"tomador_inscrmunicipal\":\"" + json.Tomador_inscrmunicipal + "\",\"tomador_cep\":\"" + json.Tomador_cep + "\",\"tomador_logradouro\":\"" + json.Tomador_logradouro + "\",\"tomador_numero\":\"" + json.Tomador_numero + "\",\"tomador_bairro\":\"" + json.Tomador_bairro + "\",\"tomador_email\":\"" + json.Tomador_email + "\",\"tomador_complemento\":\"" + json.Tomador_complemento + "\",\"tomador_uf\":\"" + json.Tomador_uf + "\",\"tomador_municipio\":\"" + json.Tomador_municipio + "\",\"local_prestacao\":\"" + json.Local_prestacao + "\",\"token\":\"" + json.Token + "\",\"datahoraemissao\":\"" + json.Dataemissao + "\",\"rps_numero\":\"" + json.Rps_numero + "\",\"rps_data\":\"" + json.Rps_data + "\",\"discriminacao\":\"" + json.Discriminacao + "\",\"valor_deducoes\":\"" + json.Valor_deducoes + "\",\"base_calculo\":\"" + json.Base_calculo + "\",\"valor_retencao_iss\":\"" + json.Valor_retencao_iss + "\",\"aliq_inss\":\"" + json.Aliq_inss + "\",\"aliq_irrf\":\"" + json.Aliq_irrf + "\",\"valor_irrf\":\"" + json.Valor_irrf + "\",\"aliq_csll\":\"" + json.Aliq_csll + "\",\"valor_csll\":\"" + json.Valor_csll + "\",\"aliq_cofins\":\"" + json.Aliq_cofins + "\",\"valor_cofins\":\"" + json.Valor_cofins + "\",\"aliq_pis\":\"" + json.Aliq_pis + "\",\"valor_pis\":\"" + json.Valor_pis + "\",\"prestador_nome\":\"" + json.Prestador_nome + "\",\"prestador_razao\":\"" + json.Prestador_razao + "\",\"prestador_cnpjcpf\":\"" + json.Prestador_cnpjcpf + "\",\"prestador_inscrmunicipal\":\"" + json.Prestador_inscrmunicipal + "\",\"prestador_endereco\":\"" + json.Prestador_endereco + "\",\"prestador_logradouro\":\"" + json.Prestador_logradouro + "\",\"prestador_numero\":\"" + json.Prestador_numero + "\",\"prestador_complemento\":\"" + json.Prestador_complemento + "\",\"prestador_bairro\":\"" + json.Prestador_bairro + "\",\"prestador_cep\":\"" + json.Prestador_cep + "\",\"prestador_municipio\":\"" + json.Prestador_municipio + "\",\"prestador_uf\":\"" + json.Prestador_uf + "\",\"prestador_email\":\"" + json.Prestador_email + "\",\"estado_documento\":\"" + json.Estado_documento + "\",\"codigo_atividade\":\"" + json.Codigo_atividade + "\",\"desc_servico\":\"" + json.Desc_servico + "\",\"valor_aliquota\":\"" + json.Valor_aliquota + "\",\"natureza_operacao\":\"" + json.Natureza_operacao + "\",\"valor_iss\":\"" + json.Valor_iss + "\",\"vl_ded_obra\":\"" + json.Vl_ded_obra + "\",\"numero_obra\":\"" + json.Numero_obra + "\"}";
            return (linha);
        }

        /// <summary>
        /// Builds the EnviarLoteRpsEnvio body that Transmite posts. Only Discriminacao and the
        /// tomador name and address parts pass through SecurityElement.Escape; all other values go
        /// in verbatim. The optional cTribNac, cNBS, tribISSQN and pImunidade tags appear only when
        /// their value is non-empty, and the tomador document always goes inside a Cnpj tag.
        /// </summary>
        public string RetornaDadosXml(nfse_envio_evrador.Envio_evrador xml)
        {
            // The declaration names no encoding. WebUtility.UrlEncode in Transmite percent-encodes
            // non-ASCII characters as their UTF-8 bytes.
            string linha = "<?xml version=\"1.0\"?>" +
                "<EnviarLoteRpsEnvio xmlns=\"\">" +
                "<LoteRps Id=\"" + xml.Lote_rps_id + "\">" +
                   "<NumeroLote>" + xml.Nrolote + "</NumeroLote>" +
                      "<Cnpj>" + xml.Prestador_cnpjcpf + "</Cnpj>" +
                      "<InscricaoMunicipal>" + xml.Prestador_inscrmunicipal + "</InscricaoMunicipal>" +
                     "<QuantidadeRps>" + xml.Quantidaderps + "</QuantidadeRps>" +
                      "<ListaRps>" +
                       "<Rps>" +
                       "<InfRps Id=\"" + xml.InfRps_id + "\">" +
                              "<IdentificacaoRps>" +
                                  "<Numero>" + xml.Rps_numero + "</Numero>" +
                                    "<Serie>" + xml.Rps_serie + "</Serie>" +
                                    "<Tipo>" + xml.Rps_tipo + "</Tipo>" +
                                 "</IdentificacaoRps>" +
                                   "<DataEmissao>" + xml.Dataemissao + "</DataEmissao>" +
                                     "<NaturezaOperacao>" + xml.Natureza_operacao + "</NaturezaOperacao>" +
                                   "<RegimeEspecialTributacao>" + xml.Regime_especial_tributacao + "</RegimeEspecialTributacao>" +
                                     "<OptanteSimplesNacional>" + xml.Optante_simples_nacional + "</OptanteSimplesNacional>" +
                                    "<IncentivadorCultural>" + xml.Incentivador_cultural + "</IncentivadorCultural>" +
                                  "<Status>" + xml.Status + "</Status>" +
                                    "<Servico>" +
                            "<Valores>" +
                            "<ValorServicos>" + xml.Valor_servicos + "</ValorServicos>" +
                             "<ValorPis>" + xml.Valor_pis + "</ValorPis>" +
                            "<ValorCofins>" + xml.Valor_cofins + "</ValorCofins>" +
                            "<ValorInss>" + xml.Valor_inss + "</ValorInss>" +
                           "<ValorIr>" + xml.Valor_irrf + "</ValorIr>" +
                            "<ValorCsll>" + xml.Valor_csll + "</ValorCsll>" +
                            "<IssRetido>" + xml.Iss_retido + "</IssRetido>" +
                            "<ValorIss>" + xml.Valor_iss + "</ValorIss>" +
                            "<OutrasRetencoes>" + xml.Outras_retencoes + "</OutrasRetencoes>" +
                            "<BaseCalculo>" + xml.Base_calculo + "</BaseCalculo>" +
                            "<Aliquota>" + xml.Aliquota + "</Aliquota>" +
                            "</Valores>" +
                            "<ItemListaServico>" + xml.Item_lista_servico + "</ItemListaServico>" +
                            "<CodigoCnae>" + xml.Cnae + "</CodigoCnae>" +
                            "<Discriminacao>" + System.Security.SecurityElement.Escape(xml.Discriminacao) + "</Discriminacao>" +
                            "<CodigoMunicipio>" + xml.Codigo_municipio_prestador + "</CodigoMunicipio>" +
                            //OBS: a tagm cTribNac, tribIssqn e pImunidade devem vir depois das tags de Cnae, Discriminacao e Codigo Municipio
                            (!string.IsNullOrEmpty(xml.C_trib_nac) ? "<cTribNac>" + xml.C_trib_nac + "</cTribNac>" : "") +
                            (!string.IsNullOrEmpty(xml.C_nbs) ? "<cNBS>" + xml.C_nbs + "</cNBS>" : "") +
                            (!string.IsNullOrEmpty(xml.Trib_issqn) ? "<tribISSQN>" + xml.Trib_issqn + "</tribISSQN>" : "") +
                            (!string.IsNullOrEmpty(xml.P_imunidade) ? "<pImunidade>" + xml.P_imunidade + "</pImunidade>" : "") +
                            "</Servico>" +

                            //Prestador só ter CNPJ e InscMunicipal
                            "<Prestador>" +
                            "<Cnpj>" + xml.Prestador_cnpjcpf + "</Cnpj>" +
                            "<InscricaoMunicipal>" + xml.Prestador_inscrmunicipal + "</InscricaoMunicipal>" +
                            "</Prestador>" +

                            "<Tomador>" +
                            "<IdentificacaoTomador>" +
                            "<CpfCnpj>" +
                            "<Cnpj>" + xml.Tomador_cnpjcpf + "</Cnpj>" +
                            "</CpfCnpj>" +
                            "<InscricaoMunicipal/>" +
                            "</IdentificacaoTomador>" +
                            "<RazaoSocial>" + System.Security.SecurityElement.Escape(xml.Tomador_nome) + "</RazaoSocial>" +
                            "<Endereco>" +
                            "<Endereco>" + System.Security.SecurityElement.Escape(xml.Tomador_logradouro) + "</Endereco>" +
                            "<Numero>" + System.Security.SecurityElement.Escape(xml.Tomador_numero) + "</Numero>" +
                            "<Complemento>" + System.Security.SecurityElement.Escape(xml.Tomador_complemento) + "</Complemento>" +
                            "<Bairro>" + System.Security.SecurityElement.Escape(xml.Tomador_bairro) + "</Bairro>" +
                            "<CodigoMunicipio>" + xml.Tomador_municipio + "</CodigoMunicipio>" +
                            "<Uf>" + xml.Tomador_uf + "</Uf>" +
                            "<Cep>" + xml.Tomador_cep + "</Cep>" +
                            "</Endereco>" +
                            "<Contato>" +
                            "<Email>" + xml.Tomador_email + "</Email>" +
                            "</Contato>" +
                            "</Tomador>" +


                            "<ConstrucaoCivil>" +
                            "<CodigoObra/>" +
                            "<Art/>" +
                            "</ConstrucaoCivil>" +
                            "</InfRps>" +
                            "</Rps>" +
                            "</ListaRps>" +
                            "</LoteRps>" +
                            "</EnviarLoteRpsEnvio>";
            return (linha);
        }

        /// <summary>
        /// Posts dadosParametro as a form body shaped by the operation name, and returns the
        /// response text. It never throws: transport and HTTP failures come back as a string that
        /// callers parse like any other reply.
        /// </summary>
        private string Transmite(string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, string operacao, string token, string dadosParametro)
        {
            string retorno = "";
            nfsecomum.Log.WriteLine("Url: " + url);

            try
            {
                // Sets the protocol for every later ServicePointManager connection in the process,
                // not just for this request.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //O método será definido dependendo da operação
                string corpo = "";
                // An operation name not listed here leaves the body empty.
                switch (operacao)
                {
                    case "BeltaroEnviarLoteRps":
                        // Only the batch XML is URL-encoded. Query and cancel bodies go out
                        // exactly as given.
                        corpo = "xml=" + WebUtility.UrlEncode(dadosParametro);
                        break;

                    case "BeltaroConsultarLoteRps":
                        corpo = "numeroRPS=" + dadosParametro;
                        break;

                    case "BeltaroConsultarNfseRps":
                        corpo = "numeroRPS=" + dadosParametro;
                        break;

                    case "BeltaroCancelarNfse":
                        corpo = dadosParametro;
                        break;

                }


                byte[] data = UTF8Encoding.UTF8.GetBytes(corpo);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, which must equal the number of bytes
                // written to the request stream below.
                request.ContentLength = data.Length;
                request.UserAgent = "RequisicaoWebDemo";

                // An empty token sends no Authorization header. Otherwise the token is the whole
                // header value, with no scheme prefix.
                if ((!token.Equals("")))
                {
                    request.Headers["Authorization"] = token;
                }

                using (System.IO.Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                // GetResponse throws a WebException for non-success HTTP status codes, which sends
                // control to the catch.
                WebResponse response = request.GetResponse();
                {
                    Stream stream2 = response.GetResponseStream();
                    StreamReader sr = new StreamReader(stream2);
                    {
                        retorno = sr.ReadToEnd();
                        stream2.Close();
                        response.Close();

                        return retorno;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A WebException carrying a response returns the server's error body, as if it
                // were a normal reply. Any other failure returns the exception message, which
                // callers then treat as an error reply.
                nfsecomum.Log.WriteLine("WebException: " + ex.Message);
                WebException wex = ex as WebException;
                if (wex != null && wex.Response != null)
                    return new StreamReader(wex.Response.GetResponseStream()).ReadToEnd();
                return (ex.Message);
            }
        }

        /// <summary>
        /// Removes every non-digit character, so 12.345/67-8 becomes 12345678.
        /// </summary>
        private string ApenasNumeros(string str)
        {
            Regex regex = new Regex("[^\\d]");
            return regex.Replace(str, "");
        }

        /// <summary>
        /// Holds IBGE code and upper-cased name pairs in a static list that all plugin instances
        /// share.
        /// </summary>
        private class Municipios
        {

            /// <summary>
            /// Stays null until CarregaMunicipios succeeds. After that, the file is not read again.
            /// </summary>
            static ArrayList listaMunicipios = null;

            public string codigo;
            public string nome;

            /// <summary>
            /// Reads municipios_codIBGE.txt from the working directory, one code;name pair per
            /// line. Lines with fewer than two fields are skipped, and fields after the second are
            /// ignored.
            /// </summary>
            public static void CarregaMunicipios()
            {
                if (listaMunicipios != null)
                    return;

                // The reader is opened before the list is assigned. A missing file therefore
                // throws here and leaves the list null, so the next call tries again.
                System.IO.StreamReader sr = new System.IO.StreamReader("municipios_codIBGE.txt");
                listaMunicipios = new ArrayList();
                string linha;
                while ((linha = sr.ReadLine()) != null)
                {
                    string[] vetor = linha.Split(new char[] { ';' });
                    if (vetor.Length < 2)
                        continue;
                    Municipios m = new Municipios();
                    // Trims both fields and upper-cases the name, so " 1234567 ; Cidade Nova"
                    // gives code 1234567 and name CIDADE NOVA.
                    m.codigo = vetor[0].Trim();
                    m.nome = vetor[1].Trim().ToUpper();
                    listaMunicipios.Add(m);
                }
                sr.Close();
            }

            /// <summary>
            /// Searches linearly by exact code text, and the first match wins. psNome is returned
            /// when nothing matches, and "0" when the search itself throws, as it does when the
            /// list was never loaded.
            /// </summary>
            public static string Pesquisa(string psNome, string piIbge)
            {
                try
                {
                    foreach (Municipios mun in listaMunicipios)
                    {
                        if (mun.codigo.Equals(piIbge))
                        {
                            return mun.nome;
                        }
                    }
                    return psNome;
                }
                catch
                {
                    nfsecomum.Log.WriteLine("ERRO na Pesquisa() de municipios: nome: " + psNome + "; ibge: " + piIbge);
                    return "0";
                }
            }
        }

        /// <summary>
        /// Zero is returned as it is, and any other value is divided by 100, so 2.5 becomes 0.025.
        /// </summary>
        public decimal DivideAliquotaPor100(decimal valor)
        {
            if (valor != 0)
                return valor / 100;  // Dividir por 100 se a condição for atendida
            return valor;  // Caso contrário, retorna o valor original
        }

        /// <summary>
        /// Strings longer than nine characters drop their first four characters and are parsed as
        /// int, which removes leading zeros: 12340000123 becomes 0000123 and then 123. A remainder
        /// that is not a valid int, including one too large, leaves TryParse at 0, so "0" is
        /// returned.
        /// </summary>
        private string FormataNumero(string psnumero)
        {
            //retornar a chave tirando o 999999999999
            if (psnumero.Length > 9)
            {
                try
                {
                    int numero = 0;
                    int.TryParse(psnumero.Substring(4), out numero);
                    return numero.ToString();
                }
                catch
                {
                    return psnumero.Substring(4);
                }
            }
            else
            {
                return psnumero;
            }
        }
    }
}
