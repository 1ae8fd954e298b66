/*
 * Produces notice PDFs. Each public method reads the HTML template named by the input object,
 * fills its placeholders, turns the result into PDF bytes with iTextSharp's HTMLWorker, and then,
 * unless its isSign flag is false, passes those bytes to ETAXSign with the certificate loaded from
 * the PFX path and password. Placeholders are filled by splitting a localized key list and the
 * joined field values on '|' and pairing them by index. The ref body overloads also hand back the
 * filled HTML. The class also builds an XML DataObject from a resource template and splits text
 * into width-limited lines.
 */
namespace ESignLibrary
{
	using iTextSharp.text;
	using iTextSharp.text.html.simpleparser;
	using iTextSharp.text.pdf;
	using System;
	using System.Collections.Generic;
	using System.IO;

	public abstract partial class ESign
	{
		/// <summary>
		/// The text goes in before the date, so placeholder {2} receives the text and {3} the
		/// date.
		/// </summary>
		private static System.Security.Cryptography.Xml.DataObject BuildOfficeObject(object signatureId, object contentType,
			object date, object text)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(string.Format(ESignLibrary.Properties.Resources.OfficeObject,
				new object[] { signatureId, contentType, text, date }));
			System.Security.Cryptography.Xml.DataObject dataObject = new System.Security.Cryptography.Xml.DataObject();
			dataObject.LoadXml(doc.DocumentElement);
			// Setting Id after LoadXml makes DataObjectId the object's id, whatever Id attribute
			// the resource element carries.
			dataObject.Id = DataObjectId;
			return dataObject;
		}

		public static byte[] CreateTVAN_TO_DN_PDF(TVAN_To_DN_Pdf pdfStruct, string pfxPath, string pass)
		{
			byte[] byteBody = BuildTvanHtmlPdf(pdfStruct);
			byte[] byteSign = new byte[0];
			// The result is whatever ETAXSign leaves in byteSign, which stays the empty array if
			// ETAXSign never assigns it.
			ETAXSign(GetCertificate(pfxPath, pass), byteBody, ref byteSign);
			return byteSign;
		}

		public static byte[] CreateTVAN_TO_DN_PDF(Thue_To_DN_Pdf pdfStruct, string pfxPath, string pass, bool isSign)
		{
			byte[] byteBody = BuildThueHtmlPdf(pdfStruct);
			// When signing is skipped, the certificate is never loaded, so pfxPath and pass go
			// unused.
			if (!isSign)
			{
				return byteBody;
			}
			byte[] byteSign = new byte[0];
			ETAXSign(GetCertificate(pfxPath, pass), byteBody, ref byteSign);
			return byteSign;
		}

		public static byte[] CreateTVAN_TO_DN_PDF(Thue_To_DN_Pdf pdfStruct, string pfxPath, string pass, bool isSign, ref string body)
		{
			// body is filled even when isSign is false, so callers get the HTML in both cases.
			byte[] byteBody = BuildThueHtmlPdfWithBody(pdfStruct, ref body);
			if (!isSign)
			{
				return byteBody;
			}
			byte[] byteSign = new byte[0];
			ETAXSign(GetCertificate(pfxPath, pass), byteBody, ref byteSign);
			return byteSign;
		}

		public static byte[] CreatePhanHoi_TO_DN_PDF(PhanHoi_To_DN_Pdf pdfStruct, string pfxPath, string pass, bool isSign,
			ref string body)
		{
			byte[] byteBody = BuildPhanHoiHtmlPdf(pdfStruct, ref body);
			if (!isSign)
			{
				return byteBody;
			}
			byte[] byteSign = new byte[0];
			ETAXSign(GetCertificate(pfxPath, pass), byteBody, ref byteSign);
			return byteSign;
		}

		private static byte[] BuildTvanHtmlPdf(TVAN_To_DN_Pdf pdfStruct)
		{
			System.DateTime now = System.DateTime.Now;
			string html = File.ReadAllText(pdfStruct.htmlFile);
			string keys = Localizer.Runtime2.GetString(8246);
			string separator = Localizer.Runtime2.GetString(362);
			// string.Concat treats a null field as empty, so that field's placeholder is removed
			// from the HTML rather than causing an error.
			string values = string.Concat(new string[]
			{
				pdfStruct.maGD, separator, pdfStruct.maLoaiGD, separator, pdfStruct.noiDungGD, separator, pdfStruct.ngayTN, separator,
				pdfStruct.fullName, separator, pdfStruct.tIN, separator,
				string.Format(Localizer.Runtime2.GetString(8374), now.Day, now.Month, now.Year)
			});
			// Keys and values are paired by index. The value list therefore needs at least as many
			// entries as the key list, or an IndexOutOfRangeException is thrown, and a '|' inside
			// any field shifts every later value onto the wrong key.
			string[] keyList = keys.Split(new char[] { '|' }, StringSplitOptions.None);
			string[] valueList = values.Split(new char[] { '|' }, StringSplitOptions.None);
			for (int i = 0; i < keyList.Length; i++)
			{
				// Each Replace runs on the already-substituted HTML, so a value that happens to
				// contain a later key is itself rewritten.
				html = html.Replace(keyList[i], valueList[i]);
			}
			return ConvertHtmlToPdf(html);
		}

		private static byte[] BuildPhanHoiHtmlPdf(PhanHoi_To_DN_Pdf pdfStruct, ref string body)
		{
			string html = File.ReadAllText(pdfStruct.htmlFile);
			string keys = Localizer.Runtime2.GetString(8430);
			string separator = Localizer.Runtime2.GetString(362);
			string values = string.Concat(new string[]
			{
				pdfStruct.soCV, separator, pdfStruct.diaChi, separator, pdfStruct.msg, separator, pdfStruct.msgName, separator, pdfStruct.loaiTK, separator,
				pdfStruct.ngayTN, separator, pdfStruct.cqtNop, separator, pdfStruct.cqt, separator, pdfStruct.diaChiCqt, separator, pdfStruct.ngayGui
			});
			string[] keyList = keys.Split(new char[] { '|' }, StringSplitOptions.None);
			string[] valueList = values.Split(new char[] { '|' }, StringSplitOptions.None);
			for (int i = 0; i < keyList.Length; i++)
			{
				html = html.Replace(keyList[i], valueList[i]);
			}
			// The single & evaluates both sides, so pdfStruct.cqt.Trim() runs even when pdfStruct.cqt is empty.
			bool replaceCqt = pdfStruct.cqt != "" & !string.Equals(pdfStruct.cqt.Trim(), Localizer.Runtime2.GetString(8606));
			if (replaceCqt)
			{
				// This must run before the next Replace. Reversed, the text written by the second
				// Replace would then be overwritten with pdfStruct.cqt.
				html = html.Replace(Localizer.Runtime2.GetString(8632), pdfStruct.cqt.Trim());
				html = html.Replace(Localizer.Runtime2.GetString(1802), Localizer.Runtime2.GetString(8632));
			}
			// body is assigned before conversion, so the caller sees the filled HTML even if
			// ConvertHtmlToPdf then throws.
			body = html;
			return ConvertHtmlToPdf(html);
		}

		private static byte[] BuildThueHtmlPdf(Thue_To_DN_Pdf pdfStruct)
		{
			System.DateTime now = System.DateTime.Now;
			string html = File.ReadAllText(pdfStruct.htmlFile);
			string keys = Localizer.Runtime2.GetString(8682);
			string separator = Localizer.Runtime2.GetString(362);
			string values = string.Concat(new string[]
			{
				pdfStruct.maGD, separator, pdfStruct.maLoaiGD, separator, pdfStruct.noiDungGD, separator, pdfStruct.maketquaGD, separator,
				pdfStruct.ketquaGD, separator, pdfStruct.maloiGD, separator, pdfStruct.motaloiGD, separator, pdfStruct.ngayTN, separator,
				pdfStruct.fullName, separator, pdfStruct.tIN, separator,
				string.Format(Localizer.Runtime2.GetString(8374), now.Day, now.Month, now.Year)
			});
			string[] keyList = keys.Split(new char[] { '|' }, StringSplitOptions.None);
			string[] valueList = values.Split(new char[] { '|' }, StringSplitOptions.None);
			for (int i = 0; i < keyList.Length; i++)
			{
				html = html.Replace(keyList[i], valueList[i]);
			}
			return ConvertHtmlToPdf(html);
		}

		private static byte[] BuildThueHtmlPdfWithBody(Thue_To_DN_Pdf pdfStruct, ref string body)
		{
			System.DateTime now = System.DateTime.Now;
			string html = File.ReadAllText(pdfStruct.htmlFile);
			string keys = Localizer.Runtime2.GetString(8682);
			string separator = Localizer.Runtime2.GetString(362);
			string values = string.Concat(new string[]
			{
				pdfStruct.maGD, separator, pdfStruct.maLoaiGD, separator, pdfStruct.noiDungGD, separator, pdfStruct.maketquaGD, separator,
				pdfStruct.ketquaGD, separator, pdfStruct.maloiGD, separator, pdfStruct.motaloiGD, separator, pdfStruct.ngayTN, separator,
				pdfStruct.fullName, separator, pdfStruct.tIN, separator,
				string.Format(Localizer.Runtime2.GetString(8374), now.Day, now.Month, now.Year)
			});
			string[] keyList = keys.Split(new char[] { '|' }, StringSplitOptions.None);
			string[] valueList = values.Split(new char[] { '|' }, StringSplitOptions.None);
			for (int i = 0; i < keyList.Length; i++)
			{
				html = html.Replace(keyList[i], valueList[i]);
			}
			body = html;
			return ConvertHtmlToPdf(html);
		}

		private static byte[] ConvertHtmlToPdf(object html)
		{
			iTextSharp.text.Document document = new iTextSharp.text.Document();
			System.IO.MemoryStream msOutput = new System.IO.MemoryStream();
			// The writer variable is never read again, but GetInstance is what binds the document
			// to msOutput, so without it nothing is written to the stream.
			iTextSharp.text.pdf.PdfWriter writer = PdfWriter.GetInstance(document, msOutput);
			// The cast throws InvalidCastException if html is not a string.
			System.IO.StringReader sr = new System.IO.StringReader((string)html);
			iTextSharp.text.html.simpleparser.HTMLWorker ht = new iTextSharp.text.html.simpleparser.HTMLWorker(document);
			document.Open();
			ht.Parse(sr);
			// Close finishes the PDF and flushes it into msOutput, so ToArray must come after it
			// to return a complete file.
			document.Close();
			return msOutput.ToArray();
		}

		private static List<string> SplitTextIntoLines(object wrapText,int LinewidthInt)
		{
			List<string> ListGetWordWrap = new List<string>();
			try
			{
				// Splitting on single spaces with StringSplitOptions.None turns runs of spaces
				// into empty words.
				string[] words = ((string)wrapText).Split(new char[] { ' ' }, StringSplitOptions.None);
				Dictionary<int, string> ListWord = new Dictionary<int, string>();
				string WrapText_L = String.Empty;
				int wordcount = 0;
				foreach (string element in words)
				{
					if (WrapText_L.Length + element.Length < LinewidthInt)
					{
						WrapText_L = string.Concat(WrapText_L, string.IsNullOrEmpty(WrapText_L) ? element : string.Concat(Localizer.Runtime2.GetString(2984), element));
					}
					else
					{
						// wordcount is a line index, not a word count. It keys each finished line
						// in insertion order.
						ListWord.Add(wordcount, WrapText_L);
						WrapText_L = element;
						wordcount++;
					}
				}
				// This stores the last line, which the loop leaves pending.
				ListWord.Add(wordcount, WrapText_L);
				foreach (var line in ListWord)
				{
					// This drops the empty entries left by an overlong first word or by empty
					// words.
					if (line.Value != null && line.Value != "")
						ListGetWordWrap.Add(line.Value);
				}
				return ListGetWordWrap;
			}
			catch (Exception)
			{
				// A null or non-string wrapText fails before any line is added, so the caller gets
				// an empty list instead of an exception.
				return ListGetWordWrap;
			}
		}

	}
}
