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
				Package package = Holder57.WARQV3stC(filePath, Holder57.Slot1);
				try
				{
					PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager(package);
					// Only a package whose signatures pass this check is read; otherwise the
					// result stays empty.
					bool flag = SignatureVerifier.WARQV3stC(manager, SignatureVerifier.MmZXOFWgJ0);
					if (!flag)
					{
						folder = "";
					}
					else
					{
						// Only the first signature in the collection is read, even if the package
						// carries several.
						string subject = Holder62.WARQV3stC(Holder13.WARQV3stC(SignatureCollectionAccessor.WARQV3stC(manager, SignatureCollectionAccessor.Y0WXXlN9Vd)[0], Holder13.Slot1), Holder62.Slot19);
						int begin = Holder02.WARQV3stC(subject, (string)LookupResource(7834), Holder02.Slot1);
						// Cuts the subject from the found start up to the next delimiter after it;
						// if no delimiter follows, the negative length throws and the catch
						// returns empty.
						subject = c1Vh6BXMalgAaH3Mqid.WARQV3stC(subject, begin, Holder70.WARQV3stC(subject, (string)LookupResource(7844), begin, Holder70.Slot1) - begin, c1Vh6BXMalgAaH3Mqid.EG5XfWVCeB);
						subject = StringTransformer.WARQV3stC(subject, (string)LookupResource(4844), "", StringTransformer.JDbU8bITUU);
						folder = subject;
					}
				}
				finally
				{
					// The package is closed even when reading the signature throws, so the file is
					// not left locked.
					if (package != null)
					{
						Holder14.WARQV3stC(package, Holder14.Slot12);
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
			IEnumerator<PackageRelationship> enumerator = Holder54.WARQV3stC(Holder20.WARQV3stC(package, signaturePartPath, Holder20.Slot1), Holder54.Slot1);
			try
			{
				while (SignatureVerifier.WARQV3stC(enumerator, SignatureVerifier.xDyFumbXZS))
				{
					PackageRelationship sender = enumerator.Current;
					AddRelationshipSelectors(sender, list, list2, ref StartPart);
				}
			}
			finally
			{
				if (enumerator != null)
				{
					Holder14.WARQV3stC(enumerator, Holder14.Slot12);
				}
			}

			string subject = QPvZV1XaRwJ611LxGdB.WARQV3stC(FPnqvHXmXsVDg8XrwMc.WARQV3stC(certificate, FPnqvHXmXsVDg8XrwMc.SxAX7qdERH), QPvZV1XaRwJ611LxGdB.DPiX6hRlkf);
			if (StartPart != null)
			{
				// The previous text is captured before the signer's value is written, so the data
				// object can carry it.
				existingText = (string)GetItemAt(StartPart, openXmlSignIndex);
				SetValue(StartPart, GetSubjectValue(subject), openXmlSignIndex);
			}

			PackageDigitalSignatureManager manager = new PackageDigitalSignatureManager((Package)package);
			bODYy3XTqGtsShGfMUv.WARQV3stC(manager, CertificateEmbeddingOption.InSignaturePart, bODYy3XTqGtsShGfMUv.pDfXrP61ue);
			string signatureId = objectId;
			string signatureContentType = contentType;
			DateTime now = Holder06.WARQV3stC(Holder06.Slot1);
			string date = StringFormatter.WARQV3stC((string)LookupResource(7850), Gu35KRXkqhTmjJyHi9y.WARQV3stC(ref now, (string)LookupResource(7870), Gu35KRXkqhTmjJyHi9y.uDTX2UHvZy), StringFormatter.XpkJLVjqw);
			DataObject dataObject = (DataObject)InvokeWithArgs(signatureId, signatureContentType, date, existingText);
			Reference reference = new Reference(StringFormatter.WARQV3stC((string)LookupResource(7894), DataObjectId, StringFormatter.XpkJLVjqw));
			V2yPG4XGIZmKjmJidjp.WARQV3stC(manager, list, (X509Certificate)certificate, list2, signatureId, new DataObject[] { dataObject }, new Reference[] { reference }, V2yPG4XGIZmKjmJidjp.m0vX44J65x);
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
				int child = Holder02.WARQV3stC(element, (string)LookupResource(7900), Holder02.Slot1);
				if (child >= 0)
				{
					bool flag2 = Holder70.WARQV3stC(element, (string)LookupResource(7844), child, Holder70.Slot1) > 0;
					if (flag2)
					{
						innerText = c1Vh6BXMalgAaH3Mqid.WARQV3stC(element, child + 3, Holder70.WARQV3stC(element, (string)LookupResource(7844), child, Holder70.Slot1) - child - 3, c1Vh6BXMalgAaH3Mqid.EG5XfWVCeB);
					}
					else
					{
						innerText = Holder11.WARQV3stC(element, child + 3, Holder11.Slot1);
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
			PackageRelationshipSelector selector = new PackageRelationshipSelector(Holder50.WARQV3stC(param, Holder50.Slot1), System.IO.Packaging.PackageRelationshipSelectorType.Id, QPvZV1XaRwJ611LxGdB.WARQV3stC(param, QPvZV1XaRwJ611LxGdB.QeiXdMxMn0));
			list2.Add(selector);
			// External targets get a selector but are not resolved into parts or walked.
			if (Holder52.WARQV3stC(param, Holder52.Slot1) == System.IO.Packaging.TargetMode.Internal)
			{
				PackagePart packagePart = Holder37.WARQV3stC(RJQAeCXSLYAGIrPRSfA.WARQV3stC(param, RJQAeCXSLYAGIrPRSfA.LTgX91Taul), chgPrOXigCM3wfRA1lx.WARQV3stC(Holder50.WARQV3stC(param, Holder50.Slot1), Holder50.WARQV3stC(param, Holder50.Slot2), chgPrOXigCM3wfRA1lx.hsZXRNLubH), Holder37.Slot1);

				// When several parts match, the last one visited becomes the start part.
				if (Holder17.WARQV3stC(Holder50.WARQV3stC(packagePart, Holder50.Slot3), Localizer.Runtime2.EqAGSbLr7O(7910), Holder17.Slot2))
				{
					StartPart = packagePart;
				}
				// The visited-URI check stops cycles between parts from recursing forever.
				if (!list.Contains(Holder50.WARQV3stC(packagePart, Holder50.Slot3)))
				{
					list.Add(Holder50.WARQV3stC(packagePart, Holder50.Slot3));
					IEnumerator<PackageRelationship> enumerator = Holder54.WARQV3stC(Holder48.WARQV3stC(packagePart, Holder48.Slot1), Holder54.Slot1);
					try
					{
						while (SignatureVerifier.WARQV3stC(enumerator, SignatureVerifier.xDyFumbXZS))
						{
							PackageRelationship current = enumerator.Current;
							AddRelationshipSelectors(current, list, list2, ref StartPart);
						}
					}
					finally
					{
						if (enumerator != null)
						{
							Holder14.WARQV3stC(enumerator, Holder14.Slot12);
						}
					}
				}
			}
		}
	}
}
