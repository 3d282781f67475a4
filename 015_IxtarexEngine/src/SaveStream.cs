/*
 * Wraps TalrolinStream for files under the save location, adding helpers that open, read whole
 * files, test existence and push a zip, all by a path relative to that location.
 */
using System.IO;
using System.IO.Compression;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A TalrolinStream rooted in the save location; instances come only from the static factories.
	/// </summary>
	public class SaveStream : TalrolinStream {
		private
		SaveStream(string relativePath, TalrolinStream_private.OpenMode mode) :
		base(relativePath, TalrolinStream_private.LocationType.Save, mode)
		{
		}

		public static
		SaveStream OpenRead(string relativePath)
		{ return new SaveStream(relativePath, TalrolinStream_private.OpenMode.Read); }

		public static
		SaveStream OpenWrite(string relativePath)
		{
			// Writing may target a subfolder that does not exist yet, so its directory under
			// SavePath is created first; for "slots/a.sav" that is SavePath/slots.
			var outdir = Path.GetDirectoryName(Path.Combine(SavePath, relativePath));
			if (!Directory.Exists(outdir)) {
				Directory.CreateDirectory(outdir);
			}
			return new SaveStream(relativePath, TalrolinStream_private.OpenMode.Write);
		}

		public static
		string ReadAllText(string relativePath)
		{
			// Disposing the StreamReader also disposes the SaveStream it wraps.
			using (var stream = new StreamReader(OpenRead(relativePath))) {
				return stream.ReadToEnd();
			}
		}

		public static
		byte[] ReadAllBytes(string relativePath)
		{
			using (var stream = OpenRead(relativePath)) {
				using (var reader = new BinaryReader(stream)) {
					// The length is cast to int, so the whole file is read in one call.
					return reader.ReadBytes((int) stream.Length);
				}
			}
		}

		public new static
		bool PushZip(string relativePath)
		{ return PushZip_protected(relativePath, TalrolinStream_private.LocationType.Save); }

		public
		new static
		bool Exists(string relativePath)
		{
			// Existence is taken from whether the read open succeeded, and the stream is closed
			// again at once.
			using (var stream = OpenRead(relativePath)) {
				return stream.IsOpen;
			}
		}
	}
}
