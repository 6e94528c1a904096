/*
 * Data-contract classes for a serialized payload whose "nota" member holds a list of entries, each
 * with a "numeroNota" string.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace plugins.nota
{
    [DataContract]
    public class Resposta
    {
        /// <summary>
        /// Null until assigned, so callers must check before iterating.
        /// </summary>
        private List<Nota> notas;
        [DataMember(Name = "nota")]
        public List<Nota> Nota
        {
            get { return notas; }
            set { notas = value; }
        }
    }

    [DataContract]
    public class Nota
    {
        /// <summary>
        /// Kept as a string.
        /// </summary>
        private string numeroNota;
        [DataMember(Name = "numeroNota")]
        public string NumeroNota
        {
            get { return numeroNota; }
            set { numeroNota = value; }
        }
    }
}
