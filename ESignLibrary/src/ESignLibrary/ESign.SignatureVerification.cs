/*
 * Checks digital signatures on PDF files and on Open Packaging Convention files. Each PDF overload
 * opens a reader from a path or a byte array, takes the signature entry just before the last one,
 * verifies its PKCS#7 block and checks each certificate's validity window. Failures are reported
 * as message strings, and an empty string means every check passed. The second overload also
 * requires the first certificate's subject to hold a value equal to mst. Errors go to LogError
 * with the shared fileLog, and the reader is closed in finally; the package check verifies only
 * the first signature.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using System.IO.Packaging;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        /// <summary>
        /// Returns "" when the chosen signature verifies and every certificate in its block is
        /// currently valid; otherwise it returns the fixed message for the first check that failed.
        /// </summary>
        public static string GetLastCertFromPdf(object pdf)
        {
            iTextSharp.text.pdf.PdfReader reader = null;
            string name = "";
            try
            {
                // The type name test treats a string as a file path; if pdf is neither a string
                // nor a byte[], reader stays null and the next member access throws, which lands
                // in the catch block.
                if (pdf.GetType().Name == "String")
                {
                    reader = new iTextSharp.text.pdf.PdfReader(pdf.ToString());
                }
                else if (pdf is byte[])
                {
                    reader = new iTextSharp.text.pdf.PdfReader(pdf as byte[]);
                }

                iTextSharp.text.pdf.AcroFields af = reader.AcroFields;
                IList<string> names = af.GetSignatureNames();
                // Logs the signature count on every call, not only when an error occurs.
                LogError(fileLog, names.Count.ToString(), "Signature count", "GetLastCertFromPdf");
                if (names.Count < 2) //Check is there any signature exist on PDF
                {
                    name = "Certificate does not exist!";
                    return name;
                }

                // With names [A, B, C], Count is 3 and names[1] = B is checked, which is why fewer
                // than two names returns early.
                string pdfname = names[names.Count - 2];
                iTextSharp.text.pdf.PdfPKCS7 pkcs7 = af.VerifySignature(pdfname);
                bool verified1 = pkcs7.Verify(); //Check Signature is valid or not (Expired...)!
                if (verified1 == false)
                {
                    name = "Signature is Expire!";
                    return name;
                }

                Org.BouncyCastle.X509.X509Certificate[] s = pkcs7.Certificates; //Get all certificate on PKCS7 block
                for (int i = 0; i < s.Length; i++)
                {
                    // Both bounds are evaluated with |, against local time; a certificate that is
                    // not yet valid or has already expired counts as out of date.
                    bool isOutOfDate = s[i].NotBefore > DateTime.Now | s[i].NotAfter < DateTime.Now;
                    if (isOutOfDate)
                    {
                        name = "This Certificate Doesn't contain Key Encipherment!";
                        return name;
                    }
                }

                return name;
            }
            catch (Exception ex)
            {
                LogError(fileLog, ex.Message, ex.StackTrace, "GetLastCertFromPdf");
                // Any exception, such as a malformed PDF or an unreadable path, is logged with its
                // stack trace and then returned as this fixed string instead of being rethrown.
                return "Q|Data must be byte[] or Path to Pdf File!";
            }
            finally
            {
                // reader is null when construction threw or the input type was not handled.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// True only when the package is signed and its first signature verifies; any exception
        /// while opening or verifying gives false, and FileMode.Open requires the file to exist.
        /// </summary>
        public static bool isVerifySignedExcel(string filePath)
        {
            try
            {
                using (Package package = Package.Open(filePath, FileMode.Open))
                {
                    // Wrap the package in a PackageDigitalSignatureManager
                    PackageDigitalSignatureManager dsm = new PackageDigitalSignatureManager(package);
                    // Verify the first signature when the package is signed
                    if (dsm.IsSigned)
                    {

                        return dsm.Signatures[0].Verify() == VerifyResult.Success;
                    }
                    return false;
                }

            }
            catch(Exception)
            { return false; }
        }
        
        /// <summary>
        /// Runs the same checks as the single-argument overload, plus a subject match against mst
        /// on the first certificate.
        /// </summary>
        public static string GetLastCertFromPdf(object pdf, string mst)
        {
            iTextSharp.text.pdf.PdfReader reader = null;
            string name = "";
            try
            {
                if (pdf.GetType().Name == "String")
                {
                    reader = new iTextSharp.text.pdf.PdfReader(pdf.ToString());
                }
                else if (pdf is byte[])
                {
                    reader = new iTextSharp.text.pdf.PdfReader(pdf as byte[]);
                }

                iTextSharp.text.pdf.AcroFields af = reader.AcroFields;
                IList<string> names = af.GetSignatureNames();
                LogError(fileLog, names.Count.ToString(), "Signature count", "GetLastCertFromPdf");
                if (names.Count < 2) //Check is there any signature exist on PDF
                {
                    name = "Certificate does not exist!";
                    return name;
                }

                string pdfname = names[names.Count - 2];
                iTextSharp.text.pdf.PdfPKCS7 pkcs7 = af.VerifySignature(pdfname);
                bool verified1 = pkcs7.Verify(); //Check Signature is valid or not (Expired...)!
                if (verified1 == false)
                {
                    name = "Signature is Expire!";

                    return name;
                }

                Org.BouncyCastle.X509.X509Certificate[] s = pkcs7.Certificates; //Get all certificate on PKCS7 block
                for (int i = 0; i < s.Length; i++)
                {
                    // GetValueList gives the subject's attribute values without their keys, so mst
                    // is compared against each bare value.
                    IList<string> valueList = s[i].SubjectDN.GetValueList();
                    if (i == 0)
                    {
                        int h = 0;
                        while (h < valueList.Count)
                        {
                            // Double quotes are removed on both sides, so "0101" and 0101 compare
                            // equal.
                            if (valueList[h].ToString().Replace("\"", "") == mst.Replace("\"", "")) //Compare MST with the certificate
                            {
                                break;
                            }
                            h++;
                        }

                        // h reaches Count only when no value matched, and the result is "MST: "
                        // followed by mst; this runs before the first certificate's date check.
                        if (h == valueList.Count)
                        {
                            name = "MST: " + mst;
                            return name;
                        }
                    }

                    // The date check applies to every certificate, including the first one once
                    // its mst match has passed.
                    bool isOutOfDate = s[i].NotBefore > DateTime.Now | s[i].NotAfter < DateTime.Now;
                    if (isOutOfDate)
                    {
                        name = "This Certificate Doesn't contain Key Encipherment!";
                        return name;
                    }
                }

                return name;
            }
            catch (Exception ex)
            {
                LogError(fileLog, ex.Message, ex.StackTrace, "GetLastCertFromPdf");
                return "Q|Data must be byte[] or Path to Pdf File!";
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

    }
}
