/*
 * Passes SetData and GetSetDataSignatureEiv on to a builder that is set through the write-only
 * SignatureEiv property, which must be assigned first.
 */
namespace EinvoiceSignLib
{
    public class DirectorSignatureEiv
    {
        private IBuilder builder;

        public IBuilder SignatureEiv
        {
            set { builder = value; }
        }
        public void SetData()
        {
            builder.SetData();

        }

        public SignatureEiv GetSetDataSignatureEiv()
        {
            return builder.GetSetDataSignatureEiv();
        }
    }
}
