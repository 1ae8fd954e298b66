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
			// The Id is set after LoadXml so that it is the one in effect on the returned object.
			dataObject.Id = DataObjectId;
			return dataObject;
		}

		public static byte[] CreateTVAN_TO_DN_PDF(TVAN_To_DN_Pdf pdfStruct, string pfxPath, string pass)
		{
			byte[] byteBody = BuildTvanHtmlPdf(pdfStruct);
			byte[] byteSign = new byte[0];
			ETAXSign(GetCertificate(pfxPath, pass), byteBody, ref byteSign);
			return byteSign;
		}

		public static byte[] CreateTVAN_TO_DN_PDF(Thue_To_DN_Pdf pdfStruct, string pfxPath, string pass, bool isSign)
		{
			byte[] byteBody = BuildThueHtmlPdf(pdfStruct);
			// When isSign is false, the unsigned PDF is returned and the certificate arguments are
			// never read.
			bool isPH = !isSign;
			if (isPH)
			{
				return byteBody;
			}
			byte[] byteSign = new byte[0];
			ETAXSign(GetCertificate(pfxPath, pass), byteBody, ref byteSign);
			return byteSign;
		}

		public static byte[] CreateTVAN_TO_DN_PDF(Thue_To_DN_Pdf pdfStruct, string pfxPath, string pass, bool isSign, ref string body)
		{
			byte[] byteBody = BuildThueHtmlPdfWithBody(pdfStruct, ref body);
			bool isPH = !isSign;
			if (isPH)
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
			bool isPH = !isSign;
			if (isPH)
			{
				return byteBody;
			}
			byte[] byteSign = new byte[0];
			ETAXSign(GetCertificate(pfxPath, pass), byteBody, ref byteSign);
			return byteSign;
		}

		private static byte[] BuildTvanHtmlPdf(TVAN_To_DN_Pdf o)
		{
			System.DateTime now = System.DateTime.Now;
			string html = File.ReadAllText(o.htmlFile);
			string keys = Localizer.Runtime2.GetString(8246);
			string separator = Localizer.Runtime2.GetString(362);
			string values = string.Concat(new string[]
			{
				o.maGD, separator, o.maLoaiGD, separator, o.noiDungGD, separator, o.ngayTN, separator,
				o.fullName, separator, o.tIN, separator,
				string.Format(Localizer.Runtime2.GetString(8374), now.Day, now.Month, now.Year)
			});
			string[] keyList = keys.Split(new char[] { '|' }, StringSplitOptions.None);
			// Values are split on '|'. A field that contains '|' yields extra pieces and shifts
			// every later value onto the wrong key. If there are fewer pieces than keys,
			// valueList[i] throws.
			string[] valueList = values.Split(new char[] { '|' }, StringSplitOptions.None);
			for (int i = 0; i < keyList.Length; i++)
			{
				// Each key is replaced everywhere in the template, in key order. A value that
				// contains a later key is itself replaced by that later pass.
				html = html.Replace(keyList[i], valueList[i]);
			}
			return ConvertHtmlToPdf(html);
		}

		private static byte[] BuildPhanHoiHtmlPdf(PhanHoi_To_DN_Pdf o, ref string body)
		{
			string html = File.ReadAllText(o.htmlFile);
			string keys = Localizer.Runtime2.GetString(8430);
			string separator = Localizer.Runtime2.GetString(362);
			string values = string.Concat(new string[]
			{
				o.soCV, separator, o.diaChi, separator, o.msg, separator, o.msgName, separator, o.loaiTK, separator,
				o.ngayTN, separator, o.cqtNop, separator, o.cqt, separator, o.diaChiCqt, separator, o.ngayGui
			});
			string[] keyList = keys.Split(new char[] { '|' }, StringSplitOptions.None);
			string[] valueList = values.Split(new char[] { '|' }, StringSplitOptions.None);
			for (int i = 0; i < keyList.Length; i++)
			{
				html = html.Replace(keyList[i], valueList[i]);
			}
			// The single & evaluates both sides, so o.cqt.Trim() runs even when o.cqt is empty.
			bool replaceCqt = o.cqt != "" & !string.Equals(o.cqt.Trim(), Localizer.Runtime2.GetString(8606));
			if (replaceCqt)
			{
				// This must run before the next Replace. Reversed, the text written by the second
				// Replace would then be overwritten with o.cqt.
				html = html.Replace(Localizer.Runtime2.GetString(8632), o.cqt.Trim());
				html = html.Replace(Localizer.Runtime2.GetString(1802), Localizer.Runtime2.GetString(8632));
			}
			body = html;
			return ConvertHtmlToPdf(html);
		}

		private static byte[] BuildThueHtmlPdf(Thue_To_DN_Pdf o)
		{
			System.DateTime now = System.DateTime.Now;
			string html = File.ReadAllText(o.htmlFile);
			string keys = Localizer.Runtime2.GetString(8682);
			string separator = Localizer.Runtime2.GetString(362);
			string values = string.Concat(new string[]
			{
				o.maGD, separator, o.maLoaiGD, separator, o.noiDungGD, separator, o.maketquaGD, separator,
				o.ketquaGD, separator, o.maloiGD, separator, o.motaloiGD, separator, o.ngayTN, separator,
				o.fullName, separator, o.tIN, separator,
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

		private static byte[] BuildThueHtmlPdfWithBody(Thue_To_DN_Pdf o, ref string body)
		{
			System.DateTime now = System.DateTime.Now;
			string html = File.ReadAllText(o.htmlFile);
			string keys = Localizer.Runtime2.GetString(8682);
			string separator = Localizer.Runtime2.GetString(362);
			string values = string.Concat(new string[]
			{
				o.maGD, separator, o.maLoaiGD, separator, o.noiDungGD, separator, o.maketquaGD, separator,
				o.ketquaGD, separator, o.maloiGD, separator, o.motaloiGD, separator, o.ngayTN, separator,
				o.fullName, separator, o.tIN, separator,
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
			iTextSharp.text.pdf.PdfWriter writer = PdfWriter.GetInstance(document, msOutput);
			System.IO.StringReader sr = new System.IO.StringReader((string)html);
			iTextSharp.text.html.simpleparser.HTMLWorker ht = new iTextSharp.text.html.simpleparser.HTMLWorker(document);
			document.Open();
			ht.Parse(sr);
			// Close flushes the PDF into msOutput. ToArray still works on the closed MemoryStream.
			document.Close();
			return msOutput.ToArray();
		}

		private static List<string> SplitTextIntoLines(object wrapText,int LinewidthInt)
		{
			List<string> ListGetWordWrap = new List<string>();
			try
			{
				string[] words = ((string)wrapText).Split(new char[] { ' ' }, StringSplitOptions.None);
				Dictionary<int, string> ListWord = new Dictionary<int, string>();
				string WrapText_L = String.Empty;
				int wordcount = 0;
				foreach (string element in words)
				{
					// The strict < keeps a line's raw length below LinewidthInt. For example, with
					// width 10, "abcd" plus "efg" is 7 and joins, while "abcd" plus "efghij" is 10
					// and starts a new line. A word at least as long as the width ends up on a
					// line of its own.
					if (WrapText_L.Length + element.Length < LinewidthInt)
					{
						WrapText_L = string.Concat(WrapText_L, string.IsNullOrEmpty(WrapText_L) ? element : string.Concat(Localizer.Runtime2.GetString(2984), element));
					}
					else
					{
						// If the first word already fails the test, an empty string is stored
						// here. The filter below drops it.
						ListWord.Add(wordcount, WrapText_L);
						WrapText_L = element;
						wordcount++;
					}
				}
				// The last line that is still open is stored after the loop ends.
				ListWord.Add(wordcount, WrapText_L);
				// Keys are added in order 0, 1, 2…, and the lines are read back in that insertion
				// order.
				foreach (var words3 in ListWord)
				{
					if (words3.Value != null && words3.Value != "")
						ListGetWordWrap.Add(words3.Value);
				}
				return ListGetWordWrap;
			}
			catch (Exception)
			{
				return ListGetWordWrap;
			}
		}

	}
}
