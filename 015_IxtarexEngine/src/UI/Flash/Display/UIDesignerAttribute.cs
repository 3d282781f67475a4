namespace Ixtarex.Engine.UI.Flash.Display {
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Specifies source code related to a DisplayObjectContainer and points to a file/member where it's mentioned. Has no functionality; serves as in-code designer documentation.
	/// </summary>
	public class UIDesignerAttribute : Attribute {
		public readonly string File;
		public readonly string Member;
		public readonly int Line;

		/// <summary>
		/// The compiler fills these in at the point where the attribute is applied.
		/// </summary>
		public UIDesignerAttribute([CallerFilePath]string file = "", [CallerMemberName]string member = "", [CallerLineNumber]int line = 0) {
			File = file; Member = member;
			Line = line;
		}

		public override string ToString() {
			// Formats as file(line):member, for example a.cs(12):Init.
			return File + '(' + Line + "):" + Member;
		}
	}
}
