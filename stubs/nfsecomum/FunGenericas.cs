// Stand-in for the host program's library Funcoes: the look-ups in the host's Configurador (configurador.ini in the
// working folder: a section [<cnpj>] with chave=... and complements such as divideAliquotaPor100=sim) and in the RPS complements.
using System.IO;
using nfsetipos;

namespace Funcoes
{
    public static class FunGenericas
    {
        public static string BuscaChaveConfigurador(string cnpj)
        {
            return BuscaComplementosConfigurador(cnpj, "chave");
        }

        public static string BuscaComplementosConfigurador(string cnpj, string nome)
        {
            if (!File.Exists("configurador.ini"))
                return "";
            string secao = "";
            foreach (string linha in File.ReadAllLines("configurador.ini"))
            {
                string texto = linha.Trim();
                if (texto.StartsWith("[") && texto.EndsWith("]"))
                    secao = texto.Substring(1, texto.Length - 2).Trim();
                else if (secao == cnpj && texto.Contains("=") && texto.Substring(0, texto.IndexOf('=')).Trim() == nome)
                    return texto.Substring(texto.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        public static string BuscaCampoComplementoRps(BeltaroEnviarLoteRpsEnvio orig, string campo, string numero, string serie, sbyte tipo)
        {
            foreach (tcComplementoRps complemento in orig.ComplementoRps ?? new tcComplementoRps[0])
            {
                tcIdentificacaoRps rps = complemento.IdentificacaoRps;
                if (rps == null || rps.Numero != numero || rps.Serie != serie || rps.Tipo != tipo)
                    continue;
                foreach (tcCampoComplemento c in complemento.Campos ?? new tcCampoComplemento[0])
                {
                    if (c.Nome == campo)
                        return c.Valor ?? "";
                }
            }
            return "";
        }
    }
}
