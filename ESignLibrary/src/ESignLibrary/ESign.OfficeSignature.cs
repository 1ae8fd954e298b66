using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace ESignLibrary
{
	public abstract partial class ESign
	{
		/// <summary>
		/// Returns the extracted value from the first signature's certificate subject, or an empty
		/// string when the package cannot be opened, has no valid signature, or parsing throws.
		/// </summary>
		public static String GetMSTFromSignature(String filePath)
		{
			string folder = string.Empty;
			try
			{
				Package package = PackageOpener.Invoke(filePath, PackageOpener.Open);
				try
				{
					PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager(package);
					// Only a package whose signatures pass this check is read; otherwise the
					// result stays empty.
					bool flag = BoolGetter.Invoke(manager, BoolGetter.IsSigned);
					if (!flag)
					{
						folder = "";
					}
					else
					{
						// Only the first signature in the collection is read, even if the package
						// carries several.
						string subject = TextGetter.Invoke(SignatureSigner.Invoke(SignatureCollectionAccessor.Invoke(manager, SignatureCollectionAccessor.Signatures)[0], SignatureSigner.Signer), TextGetter.Subject);
						int begin = TextIndexFinder.Invoke(subject, (string)LookupResource(7834), TextIndexFinder.IndexOf);
						// Cuts the subject from the found start up to the next delimiter after it;
						// if no delimiter follows, the negative length throws and the catch
						// returns empty.
						subject = TextSlicer.Invoke(subject, begin, TextIndexFinderFrom.Invoke(subject, (string)LookupResource(7844), begin, TextIndexFinderFrom.IndexOf) - begin, TextSlicer.Substring);
						subject = TextReplacer.Invoke(subject, (string)LookupResource(4844), "", TextReplacer.Replace);
						folder = subject;
					}
				}
				finally
				{
					// The package is closed even when reading the signature throws, so the file is
					// not left locked.
					if (package != null)
					{
						ObjectAction.Invoke(package, ObjectAction.Dispose);
					}
				}
			}
			catch (Exception)
			{
				folder = "";
			}
			return folder;
		}

		/// <summary>
		/// Signs every part reachable from the package-level relationships, embeds the certificate
		/// in the signature part, and adds a signed data object carrying the signing date and any
		/// text already present in the start part.
		/// </summary>
		private static void BuildSignature(object package, object certificate)
		{
			List<Uri> list = new List<Uri>();
			List<PackageRelationshipSelector> list2 = new List<PackageRelationshipSelector>();
			string existingText = "";
			PackagePart StartPart = null;
			IEnumerator<PackageRelationship> enumerator = RelationshipEnumerator.Invoke(RelationshipsByType.Invoke(package, signaturePartPath, RelationshipsByType.GetRelationshipsByType), RelationshipEnumerator.GetEnumerator);
			try
			{
				while (BoolGetter.Invoke(enumerator, BoolGetter.MoveNext))
				{
					PackageRelationship sender = enumerator.Current;
					AddRelationshipSelectors(sender, list, list2, ref StartPart);
				}
			}
			finally
			{
				if (enumerator != null)
				{
					ObjectAction.Invoke(enumerator, ObjectAction.Dispose);
				}
			}

			string subject = NameGetter.Invoke(SubjectNameGetter.Invoke(certificate, SubjectNameGetter.SubjectName), NameGetter.Name);
			if (StartPart != null)
			{
				// The previous text is captured before the signer's value is written, so the data
				// object can carry it.
				existingText = (string)GetItemAt(StartPart, openXmlSignIndex);
				SetValue(StartPart, GetSubjectValue(subject), openXmlSignIndex);
			}

			PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager((Package)package);
			CertificateOptionSetter.Invoke(manager, CertificateEmbeddingOption.InSignaturePart, CertificateOptionSetter.CertificateOption);
			string signatureId = objectId;
			string signatureContentType = contentType;
			DateTime now = Clock.Invoke(Clock.Now);
			string date = StringFormatter.Invoke((string)LookupResource(7850), DateFormatter.Invoke(ref now, (string)LookupResource(7870), DateFormatter.Format), StringFormatter.Format);
			DataObject dataObject = (DataObject)InvokeWithArgs(signatureId, signatureContentType, date, existingText);
			Reference reference = new Reference(StringFormatter.Invoke((string)LookupResource(7894), DataObjectId, StringFormatter.Format));
			PackageSigner.Invoke(manager, list, (X509Certificate)certificate, list2, signatureId, new DataObject[] { dataObject }, new Reference[] { reference }, PackageSigner.Sign);
		}

		/// <summary>
		/// Returns the text after a three-character marker up to the next delimiter, or to the end
		/// when none follows; returns empty when the marker is absent or parsing fails.
		/// </summary>
		private static string GetSubjectValue(object element)
		{
			string innerText = string.Empty;
			try
			{
				int child = TextIndexFinder.Invoke(element, (string)LookupResource(7900), TextIndexFinder.IndexOf);
				if (child >= 0)
				{
					bool flag2 = TextIndexFinderFrom.Invoke(element, (string)LookupResource(7844), child, TextIndexFinderFrom.IndexOf) > 0;
					if (flag2)
					{
						innerText = TextSlicer.Invoke(element, child + 3, TextIndexFinderFrom.Invoke(element, (string)LookupResource(7844), child, TextIndexFinderFrom.IndexOf) - child - 3, TextSlicer.Substring);
					}
					else
					{
						innerText = TextTail.Invoke(element, child + 3, TextTail.Substring);
					}
				}
				else
				{
					innerText = "";
				}
			}
			catch (System.Exception)
			{
				innerText = "";
			}
			return innerText;
		}

		/// <summary>
		/// Walks the relationship graph depth-first, adding a selector for every relationship but
		/// visiting each internal part once.
		/// </summary>
		private static void AddRelationshipSelectors(object param, List<Uri> list, List<PackageRelationshipSelector> list2, ref PackagePart StartPart)
		{
			PackageRelationshipSelector selector = new PackageRelationshipSelector(UriGetter.Invoke(param, UriGetter.SourceUri), System.IO.Packaging.PackageRelationshipSelectorType.Id, NameGetter.Invoke(param, NameGetter.Id));
			list2.Add(selector);
			// External targets get a selector but are not resolved into parts or walked.
			if (TargetModeGetter.Invoke(param, TargetModeGetter.TargetMode) == System.IO.Packaging.TargetMode.Internal)
			{
				PackagePart packagePart = PartGetter.Invoke(RelationshipPackage.Invoke(param, RelationshipPackage.Package), PartUriResolver.Invoke(UriGetter.Invoke(param, UriGetter.SourceUri), UriGetter.Invoke(param, UriGetter.TargetUri), PartUriResolver.ResolvePartUri), PartGetter.GetPart);

				// When several parts match, the last one visited becomes the start part.
				if (ObjectEquality.Invoke(UriGetter.Invoke(packagePart, UriGetter.PartUri), Localizer.Runtime2.GetString(7910), ObjectEquality.AreEqual))
				{
					StartPart = packagePart;
				}
				// The visited-URI check stops cycles between parts from recursing forever.
				if (!list.Contains(UriGetter.Invoke(packagePart, UriGetter.PartUri)))
				{
					list.Add(UriGetter.Invoke(packagePart, UriGetter.PartUri));
					IEnumerator<PackageRelationship> enumerator = RelationshipEnumerator.Invoke(PartRelationships.Invoke(packagePart, PartRelationships.GetRelationships), RelationshipEnumerator.GetEnumerator);
					try
					{
						while (BoolGetter.Invoke(enumerator, BoolGetter.MoveNext))
						{
							PackageRelationship current = enumerator.Current;
							AddRelationshipSelectors(current, list, list2, ref StartPart);
						}
					}
					finally
					{
						if (enumerator != null)
						{
							ObjectAction.Invoke(enumerator, ObjectAction.Dispose);
						}
					}
				}
			}
		}
	}
}
