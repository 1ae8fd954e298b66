/*
 * Reads digital signatures from Office Open XML packages and from PDFs, for checking and for
 * extracting the signer's date, serial number or certificate. Each package helper opens the file
 * with System.IO.Packaging, reads its signatures through a PackageDigitalSignatureManager, and
 * closes the package in a finally block. On any exception, each helper returns a fallback value
 * instead of throwing. The PDF helper uses iTextSharp to verify the last listed signature and
 * reports its certificate serial number.
 */
using Org.BouncyCastle.Math;
using System;
using System.Collections.Generic;
using System.IO.Packaging; 
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using iTextSharp.text.pdf;

namespace ESignLibrary
{
  public abstract partial class ESign
  {
    /// <summary>
    /// Returns an empty string when the package passes every check, and otherwise returns a message
    /// saying which check failed.
    /// </summary>
    public static string isSignedExcel1(string filePath, string mst)
    {
      string result = "";
      try
      {
        // The package is opened outside the inner try, so an unreadable or missing file goes
        // straight to the outer catch and is reported with the unsigned message.
        Package package = Package.Open(filePath);
        try
        {
          PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager(package);
          bool hasValidSignature = manager.Signatures.Count > 0;
          if (hasValidSignature)
          {
            // Only the first signature's certificate is checked for expiry, and this runs before
            // the count check, so a lone expired signature gets the invalid message rather than
            // the missing-signer message.
            string expirationDate = manager.Signatures[0].Signer.GetExpirationDateString();
            bool expired = DateTime.Now > Convert.ToDateTime(expirationDate);
            if (expired)
            {
              result = "Chữ ký số không hợp lệ!";
              return result;
            }
          }
          // At least two signatures are required, matching the missing-provider-or-customer
          // message.
          if (manager.Signatures.Count < 2)
          {
            result = "Thiếu chữ ký nhà cung cấp hoặc khách hàng!";
            return result;
          }
          if (manager.VerifySignatures(false) != VerifyResult.Success)
          {
            result = "Chữ ký số không hợp lệ!";
            return result;
          }
          string subject = manager.Signatures[0].Signer.Subject;
          // Commas are stripped from both strings before the substring test, so a subject "CN=A,
          // O=B" becomes "CN=A O=B" and must contain mst with its own commas removed.
          if (!subject.Replace(",", "").Contains(mst.Replace(",", "")))
          {
            result = string.Format("Certificate Số hóa đơn không khớp", mst);
            return result;
          }
          result = "";
          return result;
        }
        finally
        {
          if (package != null)
          {
            package.Close();
          }
        }
      }
      catch (Exception ex) 
      {
        // Any failure, including a corrupt package or a bad expiry date format, is reported as an
        // unsigned invoice.
        result = "Hóa đơn chưa được ký.";
      }
      return result;
    }
    /// <summary>
    /// Returns the current time when there is no signature or reading fails, so callers cannot tell
    /// a fallback from a real signing time.
    /// </summary>
    public static DateTime GetDateSignedExcel(string filePath)
    {
      DateTime result;
        result = DateTime.Now;
      try 
      {
          Package package = Package.Open(filePath);
          try
          {
            PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager(package);
                bool hasValidSignature = manager.Signatures.Count > 0;
                if (hasValidSignature)
                {
                    // The last signature in the collection is used, while the validation method
                    // checks the first.
                    result = manager.Signatures[manager.Signatures.Count - 1].SigningTime;
                }
          }
          finally
          {
            if (package != null)
            {
              package.Close();
            }
          }
      }
      catch (Exception ex)
      {
        result = DateTime.Now;
      }
      return result;
    }

    public static string GetSerialFromSignedExcel(string filePath)
    {
      string result;
        result = "";
      try
      {
        Package package = Package.Open(filePath);
        try
        {
          PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager(package);
          bool hasValidSignature = manager.Signatures.Count > 0;
          if (hasValidSignature)
          {
            // GetSerialNumberString gives the serial as hexadecimal, unlike the decimal string
            // from the PDF helper.
            result = manager.Signatures[manager.Signatures.Count - 1].Signer.GetSerialNumberString();
          }
        }
        finally
        {
          if (package != null)
          {
            package.Close();
          }
        }
      }
      catch (Exception ex)
      {
        result = "";
      }
      return result;
    }

    /// <summary>
    /// Returns the last signer's certificate, or null when the package has no signature or cannot
    /// be read.
    /// </summary>
    public static X509Certificate GetCerFromSignedExcel(string filePath)
    {
      X509Certificate result;
        result = null;
      try
      {
        Package package = Package.Open(filePath);
        try
        {
          PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager(package);
          bool hasValidSignature = manager.Signatures.Count > 0;
          if (hasValidSignature)
          {
            result = manager.Signatures[manager.Signatures.Count - 1].Signer;
          }
          else
          {
        result = null;
          }
        }
        finally
        {
          if (package != null)
          {
            package.Close();
          }
        }
      }
      catch (Exception ex) 
      {
        result = null;
      }
      return result;
    }

    /// <summary>
    /// Accepts either a file path string or the PDF bytes; for any other type the reader stays
    /// null, and the next access throws into the catch.
    /// </summary>
    public static string GetLastSignSerialFromPdf(object pdf)
    {
      PdfReader pdfReader = null;
        bool getPdfFromPath;
      try 
      { 
          getPdfFromPath = pdf is string;
          if(getPdfFromPath)
          {
                pdfReader = new PdfReader(pdf.ToString());
          }
          else if (pdf is byte[])
          {
                pdfReader = new PdfReader(pdf as byte[]);
          }
            AcroFields acroFields = pdfReader.AcroFields;
            IList<string> list = acroFields.GetSignatureNames();
            if (list.Count == 0)
            {
                return "";
            }
            // The last name in the list is treated as the most recent signature.
            string name = list[list.Count - 1];
            PdfPKCS7 pdfPKCS = acroFields.VerifySignature(name); 
            if (!pdfPKCS.Verify())
            {
                // A signature that fails verification yields the same empty string as an unsigned
                // PDF.
                return "";
            }
            BigInteger serialNumber = pdfPKCS.SigningCertificate.SerialNumber;
            // The BouncyCastle BigInteger prints in decimal by default.
            return serialNumber.ToString();
      }
      catch (Exception ex)
      {
        // Errors are shown in a Windows Forms dialog and the method then returns an empty string.
        MessageBox.Show(ex.Message);
      }
      finally
      {
        if(pdfReader != null)
        {
          pdfReader.Close();
        }
      }
      return "";
    }
  }
    
}
