/*
 * Carries four text values (token, estado_documento, numero, motivo_cancelamento) as a data
 * contract: the serializer works on the private fields under their lowercase names, and each
 * public property passes straight through to its field.
 */
using System.Runtime.Serialization;

namespace nfse_cancela_evrador {
    [DataContract]
    public class Cancela_evrador {

        /// <summary>
        /// Fields start empty on a new instance, but deserialization skips initializers, so absent
        /// members come back null.
        /// </summary>
        [DataMember]
        private string token = "";
        [DataMember]
        private string estado_documento = "";
        [DataMember]
        private string numero = "";
        [DataMember]
        private string motivo_cancelamento = "";

        public string Token {
            get { return token; }
            set { token = value; }
        }
        public string Estado_documento {
            get { return estado_documento; }
            set { estado_documento = value; }
        }
        public string Numero {
            get { return numero; }
            set { numero = value; }
        }
        public string Motivo_cancelamento {
            get { return motivo_cancelamento; }
            set { motivo_cancelamento = value; }
        }
    }
}
