/*
 * Reads and rewrites one attribute of a signature element inside an OPC package part, and only for
 * parts of one localized content type. Both methods read the part stream as UTF-8 XML with
 * external resolution disabled. They count the root's children whose name matches one localized
 * name and, at the requested count, take the first child element with a second localized name.
 * Exceptions are logged to fileLog. The writer also edits the serialized text and advances the
 * shared openXmlSignIndex counter.
 */
using System;
using System.Xml;
using System.IO;
using System.IO.Packaging;
using System.Threading;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        /// <summary>
        /// Matching elements are counted from 1, and the scan stops at the selected element even if
        /// it has no such child. The method returns an empty string on a wrong content type, no
        /// match or any exception, and it logs the value it finds.
        /// </summary>
        static string ReadOpenXmlSignatureValue(object part, int index) { string strSignValue = ""; try { PackagePart packagePart = (PackagePart)part; if (!packagePart.ContentType.Equals(Localizer.Runtime2.GetString(7910))) return ""; System.IO.Stream fs = packagePart.GetStream(); byte[] ss = new byte[(int)fs.Length]; fs.Read(ss, 0, (int)fs.Length); string strContentXml = System.Text.Encoding.UTF8.GetString(ss); XmlDocument xmlFile = new XmlDocument(); xmlFile.XmlResolver = null; xmlFile.LoadXml(strContentXml); XmlNode root = xmlFile.DocumentElement; int i = 0; foreach (XmlNode xn in root.ChildNodes) { if (xn.Name == Localizer.Runtime2.GetString(7970)) i++; if (i == index) { foreach (XmlNode child in xn.ChildNodes) { if (child.Name == Localizer.Runtime2.GetString(7988)) { strSignValue = child.Attributes[Localizer.Runtime2.GetString(8022)].Value; LogError(fileLog, strSignValue, "", Localizer.Runtime2.GetString(8030)); break; } } break; } } return strSignValue; } catch(Exception ex) { LogError(fileLog, ex.Message, ex.StackTrace, Localizer.Runtime2.GetString(8040)); } return ""; }
        /// <summary>
        /// Only index values below 2 are written. After the DOM update, the text between the next
        /// two delimiter occurrences following the attribute name is replaced everywhere with
        /// signValue. Two increments of openXmlSignIndex turn, say, counter 4 into replacing token5
        /// plus suffix with token6. The stream is truncated so old bytes cannot trail the shorter
        /// output.
        /// </summary>
        static void WriteOpenXmlSignatureValue(object part, object signValue, int index) { if (index >= 2) return; try { PackagePart packagePart = (PackagePart)part; if (!packagePart.ContentType.Equals(Localizer.Runtime2.GetString(7910))) return; System.IO.Stream fs = packagePart.GetStream(); byte[] ss = new byte[(int)fs.Length]; fs.Read(ss, 0, (int)fs.Length); string strContentXml = System.Text.Encoding.UTF8.GetString(ss); XmlDocument xmlFile = new XmlDocument(); xmlFile.XmlResolver = null; xmlFile.LoadXml(strContentXml); XmlNode root = xmlFile.DocumentElement; int i = 0; foreach (XmlNode xn in root.ChildNodes) { if (xn.Name == Localizer.Runtime2.GetString(7970)) i++; if (i == index) { foreach (XmlNode child in xn.ChildNodes) { if (child.Name == Localizer.Runtime2.GetString(7988)) { child.Attributes[Localizer.Runtime2.GetString(8072)].Value = (string)signValue; break; } } break; } } strContentXml = xmlFile.OuterXml; int attrPos = strContentXml.IndexOf(Localizer.Runtime2.GetString(8072)); int startPos = strContentXml.IndexOf(Localizer.Runtime2.GetString(8110), attrPos); int endPos = strContentXml.IndexOf(Localizer.Runtime2.GetString(8110), startPos + 1); string oldValue = strContentXml.Substring(startPos + 1, endPos - startPos - 1); strContentXml = strContentXml.Replace(oldValue, (string)signValue); strContentXml = strContentXml.Replace(Localizer.Runtime2.GetString(8116) + Interlocked.Increment(ref openXmlSignIndex).ToString() + Localizer.Runtime2.GetString(8136), Localizer.Runtime2.GetString(8116) + Interlocked.Increment(ref openXmlSignIndex).ToString()); byte[] bytData = System.Text.Encoding.UTF8.GetBytes(strContentXml); fs.Position = 0; fs.SetLength(bytData.Length); fs.Write(bytData, 0, bytData.Length); } catch(Exception ex) { LogError(fileLog, ex.Message, ex.StackTrace, Localizer.Runtime2.GetString(8176)); } }
    }
}
