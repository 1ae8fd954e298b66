/*
 * Holds one invoice for JSON exchange through Newtonsoft.Json, with each property's wire name
 * fixed by its JsonProperty attribute. It carries content, manifest, ids, dates, an XML document
 * and result, error and success fields, so renaming a property leaves the JSON unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;
using static System.Net.Mime.MediaTypeNames;

namespace com.evtaro.einvoice.core.Models
{
    public class Invoice
    {
        [JsonProperty("id")]
        public decimal Id { get; set; }
        [JsonProperty("guid")]
        public string Guid { get; set; }
        [JsonProperty("content")]
        public string Content { get; set; }      
        [JsonProperty("manifest")]
        public string Manifest { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        [JsonProperty("isBangKe")]
        public bool IsBangKe { get; set; }
        [JsonProperty("listId")]
        public List<decimal> listID { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the offset of the invoice date, while SignDate is a plain DateTime.
        /// </summary>
        [JsonProperty("ngayHoaDon")]
        public DateTimeOffset NGAY_HOA_DON { get; set; }
        [JsonProperty("error")]
        public string Error { get; set; }
        [JsonProperty("isSuccess")]
        public bool IsSuccess { get; set; }
        [JsonProperty("xmlDoc")]
        public XmlDocument XmlDoc { get; set; }
        [JsonProperty("signDate")]
        public DateTime SignDate { get; set; }
    }
}
