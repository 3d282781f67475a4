/*
 * Opens game assets as TalrolinStream instances, either from the asset location or the built-asset
 * location, and adds whole-file read helpers and zip mounting on top. Reads go through OpenRead.
 * Its constructor throws FileNotFoundException when the base stream failed to open, so each read
 * helper fails on a missing file instead of returning empty data. OpenWrite resolves an absolute
 * path, creates the folder for it and clears the exists cache before it opens the stream.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public class AssetStream : TalrolinStream
	{
		/// <summary>
		/// Private, so instances come only from OpenRead and OpenWrite. assetBuiltWin selects the
		/// AssetBuiltWin location instead of Asset, and a base stream that did not open becomes a
		/// FileNotFoundException carrying the path.
		/// </summary>
		AssetStream(string relativePath, TalrolinStream_private.OpenMode mode, bool assetBuiltWin = false) 
			: base(relativePath, assetBuiltWin ? TalrolinStream_private.LocationType.AssetBuiltWin : TalrolinStream_private.LocationType.Asset, mode)
		{
			if (!IsOpen)
				throw new FileNotFoundException(relativePath);
		}

		/// <summary>
		/// The new modifier hides the base OpenRead, so callers get an AssetStream with the
		/// missing-file check applied.
		/// </summary>
		public static new AssetStream OpenRead(string relativePath, bool needsBuildOnWin = false)
		{
			// The needsBuildOnWin flag is passed on, so built assets are read from the built location.
			return new AssetStream(relativePath, TalrolinStream_private.OpenMode.Read, needsBuildOnWin);
		}

		public static AssetStream OpenWrite(string relativePath, bool compressed = false)
		{
			string path = GameApplication.GetAbsolutePath(relativePath);
			string dirpath = Path.GetDirectoryName(path);
			// CreateDirectory also builds any missing parent folders, so a deep relative path
			// needs no extra setup.
			if (!Directory.Exists(dirpath))
				Directory.CreateDirectory(dirpath);

			InvalidateExistsCache();
			// compressed selects WriteCompressed over Write, and the asset-built flag stays false,
			// so the Asset location type is used.
			return new AssetStream(path, compressed ? TalrolinStream_private.OpenMode.WriteCompressed : TalrolinStream_private.OpenMode.Write);
		}

		public static IEnumerable<string> ReadAllLines(string relativePath, bool needsBuildOnWin = false)
		{
			// This is an iterator, so the stream is opened only when enumeration starts. A missing
			// file therefore throws at that point rather than at the call, and both readers stay
			// open until enumeration ends or the enumerator is disposed.
			using (var gs = AssetStream.OpenRead(relativePath, needsBuildOnWin))
			using (var sr = new StreamReader(gs))
				while (sr.Peek() >= 0)
					yield return sr.ReadLine();
		}

		public static string ReadAllText(string relativePath, bool needsBuildOnWin = false)
		{
			using (var assetStream = AssetStream.OpenRead(relativePath, needsBuildOnWin))
			using (var streamReader = new StreamReader(assetStream))
				return streamReader.ReadToEnd();
		}
		public static byte[] ReadAllBytes(string relativePath, bool needsBuildOnWin = false)
		{
			using (var assetStream = AssetStream.OpenRead(relativePath, needsBuildOnWin))
			using (var reader = new BinaryReader(assetStream))
				return reader.ReadBytes((int)assetStream.Length);
		}


        /// <summary>
        /// push zip to pull msounted zips
        /// </summary>
        public static bool PushZip(string relativePath, bool needsBuildOnWin = false)
        {
			// The needsBuildOnWin flag is passed on, so built zips are mounted from the built location.
			return PushZip_protected(relativePath, needsBuildOnWin ? TalrolinStream_private.LocationType.AssetBuiltWin : TalrolinStream_private.LocationType.Asset);
        }

        public static DateTime LastModified(string relativePath)
        {
            // The path is resolved against the Asset location.
            var path = ResolvePath(relativePath, TalrolinStream_private.LocationType.Asset);
            // The directory API's UTC last-write time is used, and it also accepts a file path.
            return Directory.GetLastWriteTimeUtc(path);
        }


        /// <summary>
        /// Returns true regardless of the mode the stream was opened in.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
    }
}
