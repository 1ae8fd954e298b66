/*
 * Loads an XML settings file and builds a list of entries, one per attribute name, which acts as
 * the column layout for record elements named by keyName. CountMatchingNodes loads the document,
 * LoadEntries fills the entries, and the record nodes are kept in entryNodes, which the Read
 * methods index. WriteEntries finds or creates a record, and SaveDocument writes the document to a
 * new file. FindCurrentEntry picks the marker entry named by DefaultValue and appends it when it
 * is absent; after that, entryAdded shifts stamps and lets SaveDocument blank them. Errors are
 * shown in a message box and rethrown as AccessViolationException only when RethrowOnError is set.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using FileValidation;

namespace Config
{
	internal partial class XmlSettings
	{
		/// <summary>
		/// Replaced on every CountMatchingNodes call; LoadEntries, WriteEntries and SaveDocument
		/// all work on this instance.
		/// </summary>
		private XmlDocument document;

		private XmlNode rootNode;

		/// <summary>
		/// Record elements from the last CountMatchingNodes call; the index argument of the Read
		/// methods points into this list.
		/// </summary>
		private XmlNodeList entryNodes;

		private string sectionPath;

		private bool fileExists;

		private string keyName;

		/// <summary>
		/// Entry order fixes the order of the values arrays used by ReadEntryValues, ReadAllValues
		/// and WriteEntries.
		/// </summary>
		private SettingEntry[] entries;

		/// <summary>
		/// Name of the marker attribute; FindCurrentEntry rewrites it to the casing found in the
		/// file.
		/// </summary>
		private string defaultValue;

		/// <summary>
		/// True only when FindCurrentEntry had to append the marker entry.
		/// </summary>
		private bool entryAdded;

		/// <summary>
		/// Stays -1 until FindCurrentEntry has run.
		/// </summary>
		private int currentIndex;

		private bool rethrowOnError;

		public bool FileExists
		{
			get { return this.fileExists; }
			set { this.fileExists = value; }
		}

		public int CurrentIndex
		{
			get { return this.currentIndex; }
			set { this.currentIndex = value; }
		}

		public string DefaultValue
		{
			get { return this.defaultValue; }
			set { this.defaultValue = value; }
		}

		public SettingEntry[] Entries
		{
			get { return this.entries; }
			set { this.entries = value; }
		}

		public string SectionPath
		{
			get { return this.sectionPath; }
			set { this.sectionPath = value; }
		}

		public string KeyName
		{
			get { return this.keyName; }
			set { this.keyName = value; }
		}

		public bool RethrowOnError
		{
			get { return this.rethrowOnError; }
			set { this.rethrowOnError = value; }
		}

		private XmlSettings()
		{
			this.document = null;
			this.rootNode = null;
			this.entryNodes = null;
			this.sectionPath = "";
			this.fileExists = false;
			this.keyName = "";
			this.entries = null;
			this.defaultValue = GetString(4286);
			this.entryAdded = false;
			this.currentIndex = -1;
			this.rethrowOnError = false;
		}

		public XmlSettings(string path)
		{
			this.document = null;
			this.rootNode = null;
			this.entryNodes = null;
			this.sectionPath = "";
			this.fileExists = false;
			this.keyName = "";
			this.entries = null;
			this.defaultValue = GetString(4286);
			this.entryAdded = false;
			this.currentIndex = -1;
			this.rethrowOnError = false;
			this.sectionPath = path;
			// Checked once here and not refreshed later.
			this.fileExists = FileChecker.CheckFileReadable(path);
		}

		internal static string GetString(int id)
		{
			return Localizer.Runtime2.GetString(id);
		}

		/// <summary>
		/// Matches names case-insensitively and keeps the first hit. For example, entries "Id" and
		/// "STAMP" with DefaultValue "stamp" give index 1 and DefaultValue "STAMP". With no match,
		/// the marker is appended with the same name and value and becomes the last index. A true
		/// result means an entry was appended.
		/// </summary>
		private bool FindCurrentEntry()
		{
			this.currentIndex = -1;
			bool found = false;
			this.entryAdded = false;
			for (int index = 0; index < this.entries.Length; index++)
			{
				if (!found)
				{
					if (string.Equals(this.entries[index].Name.ToUpper(), this.DefaultValue.ToUpper()))
					{
						found = true;
						this.DefaultValue = this.entries[index].Name;
						this.currentIndex = index;
					}
				}
			}
			if (!found)
			{
				SettingEntry entry = new SettingEntry(this.DefaultValue, this.DefaultValue, default(SettingKind));
				this.AddEntry(entry);
				this.entryAdded = true;
				this.currentIndex = this.entries.Length - 1;
			}
			return this.entryAdded;
		}

		/// <summary>
		/// Returns the number of entries, or 0 for a null document or on failure. The record list
		/// is selected from the document field, so that field must already be loaded.
		/// </summary>
		public int LoadEntries(XmlDocument xmlDocument)
		{
			int count = 0;
			this.currentIndex = -1;
			this.entryAdded = false;
			try
			{
				if (xmlDocument != null)
				{
					this.rootNode = xmlDocument.SelectSingleNode(GetString(4294));
					if (this.rootNode != null)
					{
						// keyName comes from an attribute of the root node found above.
						this.keyName = ((XmlElement)this.rootNode).GetAttribute(GetString(4314));
						XmlNodeList nodes = this.document.SelectNodes(GetString(4342));
						if (nodes != null)
						{
							this.entries = new SettingEntry[nodes.Count];
							int index = 0;
							foreach (XmlElement element in nodes)
							{
								this.entries[index].Name = element.GetAttribute(GetString(4374));
								this.entries[index].Value = element.GetAttribute(GetString(4386));
								this.entries[index].Kind = default(SettingKind);
								// Comment is later parsed as a number by ParseEntryValue.
								this.entries[index].Comment = element.GetAttribute(GetString(4400));
								index++;
							}
							this.FindCurrentEntry();
							count = this.entries.Length;
						}
					}
					else
					{
						// With no root node, the attributes of the document element's first child
						// become the entries. If that child is not an element, the cast throws and
						// control goes to the catch.
						XmlNodeList children = this.document.DocumentElement.ChildNodes;
						if (children != null && children.Count > 0)
						{
							XmlElement first = (XmlElement)children[0];
							this.keyName = first.Name;
							int attributeCount = first.Attributes.Count;
							this.entries = new SettingEntry[attributeCount];
							for (int i = 0; i < attributeCount; i++)
							{
								this.entries[i].Name = first.Attributes[i].Name;
								// Each name doubles as its value; Comment stays null in this
								// branch.
								this.entries[i].Value = this.entries[i].Name;
								this.entries[i].Kind = default(SettingKind);
							}
							this.FindCurrentEntry();
							count = this.entries.Length;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// count is set only after a branch succeeds, so a failure returns 0, but entries
				// may already be partly filled.
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return count;
		}

		public int CountMatches()
		{
			return this.CountMatchingNodes(this.sectionPath, this.keyName);
		}

		public int CountMatchesForKey(string key)
		{
			this.keyName = key;
			return this.CountMatchingNodes(this.sectionPath, key);
		}

		/// <summary>
		/// Reloads the file each time, which discards any unsaved edits to the in-memory document.
		/// Setting XmlResolver to null stops external resources from being resolved. When there are
		/// no entries, count stays 0 and entryNodes keeps its earlier value.
		/// </summary>
		public int CountMatchingNodes(string path, string key)
		{
			int count = 0;
			this.sectionPath = path;
			this.keyName = key;
			try
			{
				this.document = new XmlDocument();
				this.document.XmlResolver = null;
				this.document.Load(this.sectionPath);
				this.LoadEntries(this.document);
				if (this.Entries.Length != 0)
				{
					this.entryNodes = this.document.SelectNodes(GetString(4414) + this.keyName);
					count = this.entryNodes.Count;
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return count;
		}

		/// <summary>
		/// Grows the array by one and copies it, so each call costs time proportional to its
		/// length.
		/// </summary>
		private void AppendString(ref string[] items, string item)
		{
			string[] array = new string[items.Length + 1];
			items.CopyTo(array, 0);
			array[items.Length] = item;
			items = array;
		}

		/// <summary>
		/// Needs entries to be non-null, as FindCurrentEntry's caller ensures.
		/// </summary>
		private void AddEntry(SettingEntry entry)
		{
			SettingEntry[] array = new SettingEntry[this.entries.Length + 1];
			this.entries.CopyTo(array, 0);
			array[this.entries.Length] = entry;
			this.entries = array;
		}

		private void AppendEntry(ref SettingEntry[] items, SettingEntry entry)
		{
			SettingEntry[] array = new SettingEntry[items.Length + 1];
			items.CopyTo(array, 0);
			array[items.Length] = entry;
			items = array;
		}

		/// <summary>
		/// Returns the current UTC tick count. The offset is added only when the marker was
		/// appended: ReadAttributes(3) gives ticks + 3, so rows stamped within one tick still
		/// differ.
		/// </summary>
		public long MeasureElapsed(int offset)
		{
			DateTime now = DateTime.Now;
			DateTime universal = now.ToUniversalTime();
			long ticks = universal.Ticks;
			if (this.entryAdded)
			{
				ticks += offset;
			}
			return ticks;
		}

		public string FormatElapsed(int offset)
		{
			long value = this.MeasureElapsed(offset);
			string text = value.ToString();
			return text;
		}

		/// <summary>
		/// GetAttribute returns "" for a missing attribute, so an unstamped record gets a stamp
		/// written into the in-memory document. The values follow the element's attribute order,
		/// not the entry order. The result is null when the index is out of range or the element is
		/// null.
		/// </summary>
		public string[] ReadAttributes(int index)
		{
			string[] values = null;
			try
			{
				XmlElement element = (XmlElement)this.entryNodes[index];
				if (element != null)
				{
					if (string.Equals(element.GetAttribute(this.DefaultValue), ""))
					{
						string stamp = this.FormatElapsed(index);
						element.SetAttribute(this.DefaultValue, stamp);
					}
					XmlAttributeCollection attributes = element.Attributes;
					int count = attributes.Count;
					if (values == null)
					{
						values = new string[count];
					}
					for (int i = 0; i < count; i++)
					{
						values[i] = attributes[i].Value;
					}
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return values;
		}

		/// <summary>
		/// Stamps a record the same way, but returns values in entry order; a missing attribute
		/// yields "".
		/// </summary>
		public string[] ReadEntryValues(int index)
		{
			string[] values = null;
			try
			{
				XmlElement element = (XmlElement)this.entryNodes[index];
				if (element != null)
				{
					if (string.Equals(element.GetAttribute(this.DefaultValue), ""))
					{
						string stamp = this.FormatElapsed(index);
						element.SetAttribute(this.DefaultValue, stamp);
					}
					values = new string[this.entries.Length];
					for (int i = 0; i < this.entries.Length; i++)
					{
						string value = element.GetAttribute(this.entries[i].Name);
						values[i] = value;
					}
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return values;
		}

		/// <summary>
		/// Only reads; unlike the two methods above, it writes no stamp.
		/// </summary>
		public string ReadElementText(int index, string attributeName)
		{
			string result = "";
			try
			{
				XmlElement element = (XmlElement)this.entryNodes[index];
				if (element != null)
				{
					result = element.GetAttribute(attributeName);
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a blank row in which only the marker position gets a fresh stamp (offset 0).
		/// Returns null when there are no entries.
		/// </summary>
		public string[] ReadAllValues()
		{
			string[] values = null;
			try
			{
				if (this.Entries.Length != 0)
				{
					int count = this.Entries.Length;
					values = new string[count];
					for (int i = 0; i < count; i++)
					{
						if (i != this.currentIndex)
						{
							values[i] = "";
						}
						else
						{
							values[i] = this.FormatElapsed(0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return values;
		}

		/// <summary>
		/// values must have at least as many items as Entries, or the loop throws into the catch
		/// and the result is false.
		/// </summary>
		public bool WriteEntries(int index, string[] values)
		{
			bool result = false;
			try
			{
				XmlElement element = null;
				if (this.currentIndex >= 0)
				{
					int current = this.currentIndex;
					string value = values[current];
					string attributeName = this.defaultValue;
					// Builds the lookup from localized pieces around keyName, the marker name and
					// the row's marker value, to find an existing record with that stamp.
					string xpath = string.Concat(new string[]
					{
						GetString(4414),
						this.keyName,
						GetString(4422),
						attributeName,
						GetString(4430),
						value,
						GetString(4438)
					});
					element = (XmlElement)this.document.SelectSingleNode(xpath);
				}
				if (element == null)
				{
					// No matching record found, so a new element named keyName is appended under
					// the document element.
					element = (XmlElement)this.document.CreateNode(GetString(4446), this.keyName, "");
					XmlElement root = this.document.DocumentElement;
					root.AppendChild(element);
				}
				if (element != null)
				{
					for (int i = 0; i < this.Entries.Length; i++)
					{
						// Every entry attribute is overwritten from values, in entry order.
						element.SetAttribute(this.Entries[i].Name, values[i]);
					}
					result = true;
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return result;
		}

		/// <summary>
		/// Never overwrites: if the target is readable, it shows a notice and returns 0.
		/// </summary>
		public int SaveDocument(string path, bool clearMarkers)
		{
			int count = 0;
			try
			{
				if (FileChecker.CheckFileReadable(path))
				{
					Ui.MsgBox.Info(GetString(4464));
					return count;
				}
				if (this.document != null)
				{
					// Both operands are evaluated; marker blanking happens only when the marker
					// was appended and the caller asks for it.
					if (this.entryAdded & clearMarkers)
					{
						// The copy goes through a temporary file, so the in-memory document keeps
						// its stamps while the saved file has them blanked. The return value is
						// the number of records blanked, otherwise 0.
						string tempPath = GetString(4544);
						this.document.Save(tempPath);
						XmlDocument copy = new XmlDocument();
						copy.XmlResolver = null;
						copy.Load(tempPath);
						XmlNodeList nodes = copy.SelectNodes(GetString(4414) + this.KeyName);
						if (nodes != null && nodes.Count > 0)
						{
							foreach (XmlElement element in nodes)
							{
								element.SetAttribute(this.DefaultValue, "");
								count++;
							}
						}
						copy.Save(path);
						FileChecker.DeleteFile(tempPath);
					}
					else
					{
						this.document.Save(path);
					}
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
				MessageBox.Show(message);
				if (this.rethrowOnError)
				{
					throw new AccessViolationException(message);
				}
			}
			return count;
		}

		/// <summary>
		/// Entries with an empty Comment add 0. For example, comments "1.5", "" and "2" sum to 3.5.
		/// </summary>
		public float SumValues()
		{
			float total = 0f;
			for (int i = 0; i < this.Entries.Length; i++)
			{
				total += this.ParseEntryValue(i);
			}
			return total;
		}

		public float ParseEntryValue(int index)
		{
			float result = 0f;
			try
			{
				bool hasValue = false;
				if (0 <= index && index < this.Entries.Length)
				{
					hasValue = this.Entries[index].Comment != null && this.Entries[index].Comment.Length > 0;
				}
				if (hasValue)
				{
					result = (float)Convert.ToDouble(this.Entries[index].Comment);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				result = 0f;
			}
			return result;
		}
	}
}
