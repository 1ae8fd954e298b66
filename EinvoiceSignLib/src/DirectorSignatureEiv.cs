namespace EinvoiceSignLib
{
    /// <summary>
    /// Drives an IBuilder; the SignatureEiv property must be set before either method is called.
    /// </summary>
    public class DirectorSignatureEiv
    {
        private IBuilder SignatureEivId;

        public IBuilder SignatureEiv
        {
            set { SignatureEivId = value; }
        }
        public void SetData()
        {
            SignatureEivId.SetData();

        }

        public SignatureEiv GetSetDataSignatureEiv()
        {
            SignatureEiv SignatureEivs = null;
            SignatureEivs = (SignatureEiv)SignatureEivId.GetSetDataSignatureEiv();
            return SignatureEivs;
        }
    }
}
