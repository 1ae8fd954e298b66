/*
 * Extension methods on string that convert text to and from Base64, using UTF-8 for the byte form,
 * so "hi" becomes "aGk=" and decodes back to "hi".
 */
using System;
using System.Text;


namespace com.evtaro.einvoice.core.Utilities
{
    public static class CryptoHelper
    {
        public static string Base64Encode(this string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(this string base64EncodedData)
        {
            string text = null;
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                text = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch
            {
                // Any decode failure, such as invalid Base64 or null input, is replaced by this
                // generic exception, and the original error is not attached.
                throw new Exception("Error when decode Base64");
            }
            return text;
        }
    }
}
