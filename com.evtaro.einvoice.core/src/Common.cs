/*
 * Holds process-wide settings and text constants shared by the rest of the library. The logger
 * reads IsLog to decide whether informational entries are written. The other members are result,
 * notification and input messages plus small default values. Most are mutable static fields;
 * DefaultData and DefaultTrue are constants.
 */
using System;
using System.Collections.Generic;


namespace com.evtaro.einvoice.core
{
    public abstract class Common
    {
        /// <summary>
        /// Only Logger.Infor checks this flag; Logger.Error writes whether it is set or not.
        /// </summary>
        public static bool IsLog { get; set; }
        public static string Uri { get; set; }
        public static List<string> ProviderUsbTokenList = new List<string>();
        public static string ProviderPFX = "PFX";

        //Result
        public static string ResultOk = "Result OK";
        /// <summary>
        /// The CERT strings below all begin with this text, so a starts-with test against
        /// ResultErrorPrefix also matches them.
        /// </summary>
        public static string ResultErrorPrefix = "Result ERROR";
        public static string ResultErrorCertPrefix = "Result ERROR CERT";
        public static string ResultErrorCertCancel = "Result ERROR CERT CANCEL";
        public static string ResultErrorCertBBInspire = "Result ERROR CERT BB INSPIRE";
        public static string ResultErrorCertInspire = "Result ERROR CERT INSPIRE";

        //Notify when the update fails
        public static string Notikey0000 = "Cap nhat ket qua ky";
        public static string Notify0000 = "Khong cap nhat duoc ket qua ky len he thong.";
        
        //Done run app
        public static string LogDone = "Ket thuc ung dung";
        //INPUT
        public static string ETaxCodeNotFound = "Khong tim thay them ma so thue tu dong.";
        public static string ETaxCodeEmpty = "Chua nhap ma so thue.";
        public static string ECCCDNotFound = "Khong tim thay them CCCD tu dong.";
        public static string ECCCDEmpty = "Chua nhap CCCD.";
        
        /// <summary>
        /// As a const this value is copied into calling code at compile time, unlike the static
        /// fields around it, which can be reassigned at run time.
        /// </summary>
        public const string DefaultData = "data";
        public static int DefaultZero = 0;
        public static int DefaultOne = 1;
        public static int DefaultTwo = 2;
        public static int MinDate = 0;

        public const bool DefaultTrue = true;
    }
}
