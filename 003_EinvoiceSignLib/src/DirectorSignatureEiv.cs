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
            // Together with the call below, SetData runs twice, so the second pass sees any node
            // change made by the first.
            SetData(); 
            SignatureEivs = (SignatureEiv)SignatureEivId.GetSetDataSignatureEiv();
            return SignatureEivs;
        }
    }
}
