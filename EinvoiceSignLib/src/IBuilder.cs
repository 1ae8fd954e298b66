namespace EinvoiceSignLib
{
    /// <summary>
    /// Builds the SignatureEiv of one XML message; DirectorSignatureEiv drives it.
    /// </summary>
    public interface IBuilder
    {
        void SetData();

        SignatureEiv GetSetDataSignatureEiv();
    }
}
