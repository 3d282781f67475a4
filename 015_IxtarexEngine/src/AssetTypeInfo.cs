/*
 * Holds an immutable asset type record of a name, file extensions and a flag, and its string form
 * is the name.
 */
using System;
using Ixtarex.Util;
using NativeUtf8String = System.String;

namespace Ixtarex.Engine
{
	public struct AssetTypeInfo
	{
		public readonly NativeUtf8String name;
		public readonly String[] fileExtensions;
		public readonly bool isType;
		
		/// <summary>
		/// The flag is false unless passed.
		/// </summary>
		public AssetTypeInfo(NativeUtf8String name, String[] fileExtensions, bool isType = false) {
			this.name = name;
			this.fileExtensions = fileExtensions;
			this.isType = isType;
		}
		
		public override String ToString() {
			return name;
		}
	}
}
