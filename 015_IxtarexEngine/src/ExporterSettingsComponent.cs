namespace Ixtarex.Engine
{
	/// <summary>
	/// The kinds and names of the files that settings properties are exported to (see
	/// AbstractSettingsComponent.ExportSettingsAttribute).
	/// </summary>
	public static class ExporterSettingsComponent
	{
		public enum FileType
		{
			/// <summary>A JSON document: the keys are the path of nested objects down to the value.</summary>
			Json,
			/// <summary>A plain key/value file.</summary>
			File,
		}

		public enum FileId
		{
			GlitchConfig,
			TalrolinMakeConfig,
			Glue,
			Profile,
		}
	}
}
