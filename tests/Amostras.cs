using System.IO;
using System.Xml.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    // The example's sample requests, read as the host reads them, fresh for each test.
    static class Amostras
    {
        /// <summary>
        /// Each call reads the file anew, so a test may change the result without touching other
        /// tests.
        /// </summary>
        public static T Le<T>(string arquivo)
        {
            using (FileStream f = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(f);
        }
    }
}
