/*
 * Declares an enum of five named result codes.
 */
namespace com.evtaro.einvoice.core.Utilities
{
    public enum SignatureError
    {
        /// <summary>
        /// Value zero, so default and uninitialized fields read as Ok.
        /// </summary>
        Ok,
        NoCert,
        Cancel,
        Expired,
        Orther
    }
}
