/*
 * Bundles one signing request or its reply for JSON exchange. It names the signer (seller or
 * buyer), the tax code, the invoices or PDF data to sign, the API address with credentials, and
 * fields for a note, result and notification. The JsonProperty keys fix the wire names, so they
 * must match the other side.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace com.evtaro.einvoice.core.Models
{
    public class SignerEnum
    {
        /// <summary>
        /// Newtonsoft writes this enum as its number by default, so Seller travels as 0 and Buyer
        /// as 1, and renumbering changes the JSON.
        /// </summary>
        public enum Signer
        {
            Seller = 0,
            Buyer = 1
        }
    }
    public class SignJson
    {

        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("signer")]
        public SignerEnum.Signer Signer { get; set; }
        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }
        [JsonProperty("eivs")]
        public List<Invoice> Eivs { get; set; }
        [JsonProperty("note")]
        public string Note { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        [JsonProperty("certificate")]
        public X509Certificate2 Certificate { get; set; }
        [JsonProperty("pdfData")]
        public byte[] PdfData { get; set; }
        [JsonProperty("pdfDatas")]
        public List<EContract> PdfDatas { get; set; }
        [JsonProperty("urlApi")]
        public Uri UrlApi { get; set; }
        [JsonProperty("username")]
        public string UserName { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("notify")]
        public Notify Notify { get; set; }
        [JsonProperty("signVersion")]
        public string SignVersion { get; set; }
        [JsonProperty("cccd")]
        public string CCCD { get; set; }
    }
}
