/*
 * Signs an OPC package (an Office-style document) and reads signer data back out of one.
 * GetMSTFromSignature opens a file, takes the subject of the first signature and cuts a value out
 * of it by string markers, returning an empty string when the file is unsigned or any step fails.
 * BuildSignature walks every part reachable through the package's signature-origin relationships,
 * writes a value from the certificate subject into one chosen part, then signs all collected parts
 * and relationships with an extra Office data object.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace ESignLibrary
{
	public abstract partial class ESign
	{
		public static String GetMSTFromSignature(String filePath)
		{
			string mst = string.Empty;
			try
			{
				// The package is disposed in the finally block below, so it is closed whether or
				// not the signer lookup throws.
				Package package = PackageOpener.Invoke(filePath, PackageOpener.Open);
				try
				{
					PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager(package);
					bool isSigned = BoolGetter.Invoke(manager, BoolGetter.IsSigned);
					if (!isSigned)
					{
						mst = "";
					}
					else
					{
						// Only the first signature is read, even when the package holds several.
						string subject = TextGetter.Invoke(SignatureSigner.Invoke(SignatureCollectionAccessor.Invoke(manager, SignatureCollectionAccessor.Signatures)[0], SignatureSigner.Signer), TextGetter.Subject);
						int begin = TextIndexFinder.Invoke(subject, LookupResource(7834), TextIndexFinder.IndexOf);
						// The slice runs from the marker's start to the next delimiter after it.
						// If the marker or delimiter is missing, a negative index or length makes
						// the call throw, which the outer catch turns into an empty result.
						subject = TextSlicer.Invoke(subject, begin, TextIndexFinderFrom.Invoke(subject, LookupResource(7844), begin, TextIndexFinderFrom.IndexOf) - begin, TextSlicer.Substring);
						// The marker text kept by the slice is stripped here, leaving only the
						// value.
						subject = TextReplacer.Invoke(subject, LookupResource(4844), "", TextReplacer.Replace);
						mst = subject;
					}
				}
				finally
				{
					if (package != null)
					{
						ObjectAction.Invoke(package, ObjectAction.Dispose);
					}
				}
			}
			catch (Exception)
			{
				mst = "";
			}
			return mst;
		}

		private static void BuildSignature(object package, object certificate)
		{
			List<Uri> partUris = new List<Uri>();
			List<PackageRelationshipSelector> selectors = new List<PackageRelationshipSelector>();
			string existingText = "";
			PackagePart startPart = null;
			// Starts the recursive walk at the package-level relationships of the type held in
			// signaturePartPath, filling partUris, selectors and startPart.
			IEnumerator<PackageRelationship> enumerator = RelationshipEnumerator.Invoke(RelationshipsByType.Invoke(package, signaturePartPath, RelationshipsByType.GetRelationshipsByType), RelationshipEnumerator.GetEnumerator);
			try
			{
				while (BoolGetter.Invoke(enumerator, BoolGetter.MoveNext))
				{
					PackageRelationship relationship = enumerator.Current;
					AddRelationshipSelectors(relationship, partUris, selectors, ref startPart);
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
			if (startPart != null)
			{
				// The previous value is read before it is overwritten, so it can be carried into
				// the data object built below.
				existingText = (string)ReadSignatureValue(startPart, openXmlSignIndex);
				// This write happens before Sign, so the digest covers the new value rather than
				// the old one.
				WriteSignatureValue(startPart, GetSubjectValue(subject), openXmlSignIndex);
			}

			PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager((Package)package);
			// The certificate is embedded in the signature part itself, not stored as a separate
			// part.
			CertificateOptionSetter.Invoke(manager, CertificateEmbeddingOption.InSignaturePart, CertificateOptionSetter.CertificateOption);
			string signatureId = objectId;
			string signatureContentType = contentType;
			DateTime now = Clock.Invoke(Clock.Now);
			string date = StringFormatter.Invoke(LookupResource(7850), DateFormatter.Invoke(ref now, LookupResource(7870), DateFormatter.Format), StringFormatter.Format);
			DataObject dataObject = (DataObject)CreateOfficeObject(signatureId, signatureContentType, date, existingText);
			// The reference points at the custom data object by its Id, so that object is also
			// covered by the signature.
			Reference reference = new Reference(StringFormatter.Invoke(LookupResource(7894), DataObjectId, StringFormatter.Format));
			PackageSigner.Invoke(manager, partUris, (X509Certificate)certificate, selectors, signatureId, new DataObject[] { dataObject }, new Reference[] { reference }, PackageSigner.Sign);
		}

		private static string GetSubjectValue(object subject)
		{
			string value = string.Empty;
			try
			{
				// Extracts the text after a marker. Example: a marker at index 10 and a delimiter
				// at index 25 give Substring(13, 12), the text between the marker's three skipped
				// characters and the delimiter.
				int markerIndex = TextIndexFinder.Invoke(subject, LookupResource(7900), TextIndexFinder.IndexOf);
				if (markerIndex >= 0)
				{
					bool hasDelimiter = TextIndexFinderFrom.Invoke(subject, LookupResource(7844), markerIndex, TextIndexFinderFrom.IndexOf) > 0;
					if (hasDelimiter)
					{
						value = TextSlicer.Invoke(subject, markerIndex + 3, TextIndexFinderFrom.Invoke(subject, LookupResource(7844), markerIndex, TextIndexFinderFrom.IndexOf) - markerIndex - 3, TextSlicer.Substring);
					}
					else
					{
						// With no delimiter after the marker, the value runs to the end of the
						// subject.
						value = TextTail.Invoke(subject, markerIndex + 3, TextTail.Substring);
					}
				}
				else
				{
					value = "";
				}
			}
			catch (System.Exception)
			{
				value = "";
			}
			return value;
		}

		private static void AddRelationshipSelectors(object relationship, List<Uri> partUris, List<PackageRelationshipSelector> selectors, ref PackagePart startPart)
		{
			// Every relationship, internal or external, gets an Id selector on its source, so the
			// relationship itself is signed.
			PackageRelationshipSelector selector = new PackageRelationshipSelector(UriGetter.Invoke(relationship, UriGetter.SourceUri), System.IO.Packaging.PackageRelationshipSelectorType.Id, NameGetter.Invoke(relationship, NameGetter.Id));
			selectors.Add(selector);
			// External targets have no part in the package, so only internal ones are resolved and
			// walked.
			if (TargetModeGetter.Invoke(relationship, TargetModeGetter.TargetMode) == System.IO.Packaging.TargetMode.Internal)
			{
				PackagePart packagePart = PartGetter.Invoke(RelationshipPackage.Invoke(relationship, RelationshipPackage.Package), PartUriResolver.Invoke(UriGetter.Invoke(relationship, UriGetter.SourceUri), UriGetter.Invoke(relationship, UriGetter.TargetUri), PartUriResolver.ResolvePartUri), PartGetter.GetPart);

				if (ObjectEquality.Invoke(UriGetter.Invoke(packagePart, UriGetter.PartUri), Localizer.Runtime2.GetString(7910), ObjectEquality.AreEqual))
				{
					startPart = packagePart;
				}
				// The visited-URI check stops repeated or cyclic relationships from adding a part
				// twice or recursing forever.
				if (!partUris.Contains(UriGetter.Invoke(packagePart, UriGetter.PartUri)))
				{
					partUris.Add(UriGetter.Invoke(packagePart, UriGetter.PartUri));
					IEnumerator<PackageRelationship> enumerator = RelationshipEnumerator.Invoke(PartRelationships.Invoke(packagePart, PartRelationships.GetRelationships), RelationshipEnumerator.GetEnumerator);
					try
					{
						while (BoolGetter.Invoke(enumerator, BoolGetter.MoveNext))
						{
							PackageRelationship current = enumerator.Current;
							AddRelationshipSelectors(current, partUris, selectors, ref startPart);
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
