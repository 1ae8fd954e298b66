/*
 * Holds one named setting with its value, kind and comment text, stored as a plain value type
 * inside XmlSettings.
 */
namespace Config
{
	internal partial class XmlSettings
	{
		public struct SettingEntry
		{
			public string Name;

			public string Value;

			public SettingKind Kind;

			public string Comment;

			public SettingEntry(string name, string value, SettingKind kind)
			{
				this.Name = name;
				this.Value = value;
				this.Kind = kind;
				this.Comment = "";
			}
		}
	}
}
