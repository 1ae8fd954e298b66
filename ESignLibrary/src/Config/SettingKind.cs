namespace Config
{
	/// <summary>
	/// The kind of a setting entry; the entries read so far all take the default.
	/// </summary>
	internal enum SettingKind
	{
	}
}
