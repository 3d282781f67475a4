using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Base of the components held in the game's settings (GameApplication.Settings). It adds no
	/// state of its own; ExportSettingsAttribute marks which settings file and key each property is
	/// exported to.
	/// </summary>
	public abstract class AbstractSettingsComponent : Component
	{
		/// <summary>
		/// Names the file and the key path a settings property is exported to, e.g. Json, Glue and
		/// { "ads", "framesDelayAfterLoading" }.
		/// </summary>
		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
		public class ExportSettingsAttribute : Attribute
		{
			public ExporterSettingsComponent.FileType FileType { get; private set; }
			public ExporterSettingsComponent.FileId FileId { get; private set; }
			public string[] Keys { get; private set; }

			public ExportSettingsAttribute(ExporterSettingsComponent.FileType fileType, ExporterSettingsComponent.FileId fileId, string[] keys)
			{
				FileType = fileType;
				FileId = fileId;
				Keys = keys;
			}

			public ExportSettingsAttribute(ExporterSettingsComponent.FileType fileType, ExporterSettingsComponent.FileId fileId, string key)
				: this(fileType, fileId, new[] { key })
			{
			}
		}

		#region IFastAccess
		// This class holds no members: its level is passed on to Component one level down.
		protected new void SetFastValueAtLevel(int token, int level, object value)
		{
			if (level != 0)
				base.SetFastValueAtLevel(token, level - 1, value);
		}

		protected new object GetFastValueAtLevel(int token, int level)
		{
			if (level != 0)
				return base.GetFastValueAtLevel(token, level - 1);
			throw new FastAccessException(token);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetAbstractSettingsFastToken(FastTokenKey fastTokenKey, int level)
		{
			return Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
		}
		#endregion
	}
}
