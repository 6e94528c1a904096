// Stand-in for the provider's NFS-e web service (RecepcionarLoteRps.rule, ConsultarNfsePorRps.rule, CancelarNfse.rule),
// which can't be had here. It keeps in memory the notes it issues for the RPS it receives and answers in the JSON forms
// the plug-in reads (a wrong key with HTTP 401), from URL-encoded form fields. Start: dotnet run --project stubs/servidor -- <porta> <token>  (listens on 127.0.0.1 only, any path prefix).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace servidor
{
    public class ServidorNfse
    {
        private class NotaEmitida
        {
            public int Numero;
            public string Natureza;
            public bool Cancelada;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string token;
        private readonly Dictionary<string, NotaEmitida> notasPorRps = new Dictionary<string, NotaEmitida>();
        private readonly Dictionary<int, NotaEmitida> notas = new Dictionary<int, NotaEmitida>();

        public ServidorNfse(int porta, string token)
        {
            this.token = token;
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("uso: dotnet run --project stubs/servidor -- <porta> <token>");
                Environment.Exit(2);
            }
            new ServidorNfse(int.Parse(args[0]), args[1]).Inicia();
            Console.WriteLine("Servidor NFS-e (stand-in) ouvindo em http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // parado
                }
                string corpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string resposta = Responde(contexto.Request.Url.AbsolutePath, contexto.Request.Headers["Authorization"], corpo);
                byte[] dados = Encoding.UTF8.GetBytes(resposta ?? "");
                contexto.Response.StatusCode = resposta == null ? 404 : contexto.Request.Headers["Authorization"] != token ? 401 : 200;
                contexto.Response.ContentType = "application/json; charset=utf-8";
                contexto.Response.OutputStream.Write(dados, 0, dados.Length);
                contexto.Response.Close();
            }
        }

        private string Responde(string caminho, string autorizacao, string corpo)
        {
            bool envio = caminho.EndsWith("/RecepcionarLoteRps.rule");
            bool consulta = caminho.EndsWith("/ConsultarNfsePorRps.rule");
            if (!envio && !consulta && !caminho.EndsWith("/CancelarNfse.rule"))
                return null;
            if (autorizacao != token)
                return envio ? ErroEnvio("Token de acesso invalido") : Erro("E401", "Token de acesso invalido");
            Dictionary<string, string> campos = corpo.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.First()[1]).Trim('"'));
            if (envio)
                return Recepciona(campos);
            return consulta ? Consulta(campos) : Cancela(campos);
        }

        private string Recepciona(Dictionary<string, string> campos)
        {
            XDocument lote;
            string xml;
            try
            {
                lote = XDocument.Parse(campos.TryGetValue("xml", out xml) ? xml : "");
            }
            catch (System.Xml.XmlException)
            {
                return ErroEnvio("XML do lote invalido");
            }
            List<XElement> listaRps = lote.Descendants("InfRps").ToList();
            if (listaRps.Count == 0)
                return ErroEnvio("Lote sem RPS");
            foreach (XElement rps in listaRps)
            {
                string numero = (string)rps.Element("IdentificacaoRps")?.Element("Numero");
                if (string.IsNullOrWhiteSpace(numero))
                    return ErroEnvio("RPS sem Numero");
                if (string.IsNullOrWhiteSpace((string)rps.Element("Prestador")?.Element("Cnpj")))
                    return ErroEnvio("RPS " + numero + " sem Cnpj do prestador");
                if (string.IsNullOrWhiteSpace((string)rps.Element("Servico")?.Element("Discriminacao")))
                    return ErroEnvio("RPS " + numero + " sem Discriminacao");
                if (notasPorRps.ContainsKey(numero))
                    return ErroEnvio("RPS " + numero + " ja recebido");
            }
            List<string> emitidas = new List<string>();
            foreach (XElement rps in listaRps)
            {
                NotaEmitida nota = new NotaEmitida { Numero = notas.Count + 1, Natureza = (string)rps.Element("NaturezaOperacao") ?? "" };
                notas[nota.Numero] = nota;
                notasPorRps[(string)rps.Element("IdentificacaoRps").Element("Numero")] = nota;
                emitidas.Add("{\"numeroNota\":" + nota.Numero + "}");
            }
            return "{\"status\":\"sucesso\",\"notas\":[" + string.Join(",", emitidas) + "]}";
        }

        private string Consulta(Dictionary<string, string> campos)
        {
            string numeroRps;
            NotaEmitida nota;
            if (!campos.TryGetValue("numeroRPS", out numeroRps) || !notasPorRps.TryGetValue(numeroRps, out nota))
                return Erro("E404", "RPS " + numeroRps + " nao encontrado");
            return "{\"nota\":[{\"numeroNota\":" + nota.Numero + ",\"naturezaPrestacao\":" + Texto(nota.Natureza) +
                ",\"situacao\":\"" + (nota.Cancelada ? "cancelada" : "normal") + "\"}]}";
        }

        private string Cancela(Dictionary<string, string> campos)
        {
            string numero;
            int n;
            NotaEmitida nota;
            if (!campos.TryGetValue("numeronotacancelamento", out numero) || !int.TryParse(numero, out n) || !notas.TryGetValue(n, out nota))
                return Erro("E404", "Nota " + numero + " nao encontrada");
            if (nota.Cancelada)
                return Erro("E409", "Nota " + numero + " ja cancelada");
            nota.Cancelada = true;
            string motivo;
            campos.TryGetValue("motivocancelamento", out motivo);
            return "{\"status\":\"sucesso\",\"dados\":" + Texto("Nota " + n + " cancelada: " + motivo) + "}";
        }

        private static string ErroEnvio(string mensagem)
        {
            return "{\"status\":\"erro\",\"dados\":" + Texto(mensagem) + "}";
        }

        private static string Erro(string codigo, string mensagem)
        {
            return "{\"erros\":[{\"codigo\":\"" + codigo + "\",\"mensagem\":" + Texto(mensagem) + "}]}";
        }

        private static string Texto(string valor)
        {
            return "\"" + (valor ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
