/*
 * Pairs a signing certificate with a SignatureError through plain get/set properties; nothing here
 * validates or links the two values.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace com.evtaro.einvoice.core.Utilities
{
    public class Signature
    {
        /// <summary>
        /// The backing fields are hidden from the debugger, so its views list only the properties.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private X509Certificate2 certificate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SignatureError error;

        public X509Certificate2 Certificate
        {
            get => this.certificate;
            set => this.certificate = value;
        }

        public SignatureError Error
        {
            get => this.error;
            set => this.error = value;
        }

        public Signature()
		{
        }
    }
}
