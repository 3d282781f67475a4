/*
 * Opens streams under the cache location, with a write opener that first creates the target folder
 * under CachePath and helpers that read a whole file as text or bytes. Unlike AssetStream, the
 * constructor here does not check IsOpen, which lets Exists open a file and report whether that
 * worked.
 */
using System.IO;

namespace Ixtarex.Engine
{
	public class CacheStream : TalrolinStream
	{
		CacheStream(string relativePath, TalrolinStream_private.OpenMode mode)
			: base(relativePath, TalrolinStream_private.LocationType.Cache, mode)
		{
		}

		public static new CacheStream OpenRead(string relativePath)
		{
			return new CacheStream(relativePath, TalrolinStream_private.OpenMode.Read);
		}

		public static CacheStream OpenWrite(string relativePath)
		{
			// CachePath is combined only to find the folder, and the stream itself still receives
			// the relative path.
			string dirpath = Path.GetDirectoryName(Path.Combine(CachePath, relativePath));

			if (!Directory.Exists(dirpath))
				Directory.CreateDirectory(dirpath);

			return new CacheStream(relativePath, TalrolinStream_private.OpenMode.Write);
		}

		public static string ReadAllText(string relativePath)
		{
			using (var streamReader = new StreamReader(OpenRead(relativePath)))
				return streamReader.ReadToEnd();
		}

		public static byte[] ReadAllBytes(string relativePath)
		{
			using (var assetStream = CacheStream.OpenRead(relativePath))
			using (var reader = new BinaryReader(assetStream))
				return reader.ReadBytes((int)assetStream.Length);
		}


        /// <summary>
        /// push zip to pull msounted zips
        /// </summary>
        public static bool PushZip(string relativePath)
        {
			return PushZip_protected(relativePath, TalrolinStream_private.LocationType.Cache);
        }

		public static bool Exists(string relativePath)
		{
			// The probe stream is disposed right after IsOpen is read.
			using (var strm = OpenRead(relativePath))
				return strm.IsOpen;
		}
	}
}
