/*
 * Shared constants for signing and XML date formatting, plus one mutable static seller value.
 */
namespace EinvoiceSignLib.Common

{
    public abstract class Const

    {

        public static string Seller = "";

        public const string CERT_SIGN_VALUE = "CERT_SIGN_VALUE";



        #region static 

        public const string FindSystemTimeZoneById = "SE Asia Standard Time";

        /// <summary>
        /// The quoted T is literal; the format writes no fractional seconds or offset.
        /// </summary>
        public const string DateFormatXml = "yyyy-MM-dd'T'HH:mm:ss";

        #endregion

    }

}
