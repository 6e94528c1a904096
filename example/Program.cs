// The host program's part (the host can't be had here): creates plugins.plugin_evrador as a nfsecomum.IPluginSolucao,
// reads the request from an XML file into its nfsetipos type and prints the plug-in's reply.
// The host's working folder, with configurador.ini, municipios_codIBGE.txt and the lotes records, is this program's folder.
using System;
using System.IO;
using System.Xml.Serialization;
using nfsetipos;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3 && !(args.Length > 0 && (args[0] == "versao" || args[0] == "urls")))
        {
            Console.Error.WriteLine("uso: dotnet run --project example -- <versao|urls|enviar|consultarlote|consultarrps|cancelar> <url> [arquivo.xml]");
            return 2;
        }
        string arquivo = args.Length > 2 ? Path.GetFullPath(args[2]) : null;
        string url = args.Length > 1 ? args[1] : "";
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);

        nfsecomum.IPluginSolucao plugin = new plugins.plugin_evrador();
        string resposta = "";
        switch (args[0])
        {
            case "versao":
                plugin.Versao(ref resposta);
                break;
            case "urls":
                string homologacao = "";
                plugin.RetornaURLs(ref resposta, ref homologacao);
                resposta = "producao: " + resposta + "\nhomologacao: " + homologacao;
                break;
            case "enviar":
                plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(arquivo), url, null, ref resposta);
                break;
            case "consultarlote":
                plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(arquivo), url, null, ref resposta);
                break;
            case "consultarrps":
                plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(arquivo), url, null, ref resposta);
                break;
            case "cancelar":
                plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(arquivo), url, null, ref resposta);
                break;
            default:
                Console.Error.WriteLine("operacao desconhecida: " + args[0]);
                return 2;
        }
        Console.WriteLine(resposta);
        return 0;
    }

    static T Le<T>(string arquivo)
    {
        using (FileStream f = File.OpenRead(arquivo))
            return (T)new XmlSerializer(typeof(T)).Deserialize(f);
    }
}
