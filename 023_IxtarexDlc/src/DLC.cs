/*
 * Downloads optional content from ranged archive URLs, decompresses it into a local DLC folder,
 * and keeps that folder in step with a table of contents (TOC). DlcComponent is the game-facing
 * part: it keeps a set of active tags saved to activeTags.json, raises start, progress, complete
 * and error events, and forwards each call to the shared DlcSystem. DlcSystem loads the TOC
 * through the IDlcProvider and works out which files are missing or dirty. It then groups those
 * files into contiguous byte ranges per archive and downloads the ranges with bounded concurrency,
 * parsing each ZIP local header and inflating the data into place. A TOC must be loaded with
 * DownloadToc before GetRequestInfos, DownloadFiles or ReleaseFiles can do any work.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Ixtarex.Engine;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO.Compression;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Runtime.CompilerServices;

namespace Ixtarex.Dlc
{
	[Component("Online Platform/DLC")]
	public class DlcComponent : Component, IDownloadObserver
	{
		[TemplateIgnore(true)]
		public IDlcProvider DlcProvider
		{
			get { return DlcSystem.DlcProvider; }
			set { DlcSystem.DlcProvider = value; }
		}
		/// <summary>
		/// Looked up on every access, so the component and every other caller share the one
		/// DlcSystem that the application owns.
		/// </summary>
		private DlcSystem DlcSystem
		{
			get { return GameApplication.Instance.GetSystem<DlcSystem>(); }
		}

		public event EventHandler<ProgressEventData> Progress;
		public event EventHandler DownloadStarted;
		public event EventHandler DownloadComplete;
		public event EventHandler<DownloadException> DownloadError;
		public event EventHandler<DownloadFileInfo> UncompressFileValidation;
		public event EventHandler<string> TocDownloadStarted;
		public event EventHandler<string> TocDownloadComplete;
		public event EventHandler<TocException> TocDownloadError;

		/// <summary>
		/// The message embeds the inner exception's text and the requested revision, so
		/// TocDownloadError handlers can log it without reading InnerException.
		/// </summary>
		public class TocException : Exception
		{
			public TocException(Exception innerException, string revision) :
				base(string.Format("TOC download for revision {0} failed with error {1}", revision, innerException), innerException)
			{
				Revision = revision;
			}

			public string Revision { get; }
		}

		public class DownloadException : Exception
		{
			public DownloadException(Exception innerException) :
				base(string.Format("File synchronization failed with error {0}", innerException), innerException)
			{
			}
		}

		/// <summary>
		/// Tags the player has asked to keep. They are saved to the cache after every change and
		/// reloaded in OnCreate, so the selection survives restarts.
		/// </summary>
		private HashSet<string> activeTags = new HashSet<string>();
		/// <summary>
		/// Set anew by each DownloadFiles call; the progress callbacks use its totals as the
		/// denominators.
		/// </summary>
		private RequestInfos currentDownloadRequest; //progress tracking is optimized for downloading those tags
		/// <summary>
		/// Running totals for the current download, reset to default at the start of each
		/// DownloadFiles call and increased once per finished file.
		/// </summary>
		private RequestInfos progressData;
		/// <summary>
		/// Number of ranged archive requests reported by OnDownloadStart, passed along unchanged in
		/// every progress event.
		/// </summary>
		private long progressArchiveCount;

		protected override void OnCreate()
		{
			LoadActiveTags();
		}

		/// <summary>
		/// Raises TocDownloadStarted, then either TocDownloadComplete or TocDownloadError. Any
		/// failure is turned into a false result rather than rethrown. TocDownloadComplete also
		/// fires when the loader returns false, for example when the provider gives no etag.
		/// </summary>
		public async Task<bool> DownloadToc(string revision, CancellationToken ct)
		{
			TocDownloadStarted?.Invoke(this, revision);
			try
			{
				bool tocLoaded = await DlcSystem.LoadTocAsync(revision, ct);
				TocDownloadComplete?.Invoke(this, revision);
				return tocLoaded;
			}
			catch (Exception e)
			{
				TocDownloadError?.Invoke(this, new TocException(e, revision));
			}
			return false;
		}

		public void ReleaseFiles(string tag)
		{
			ReleaseFiles(new[] { tag });
		}

		/// <summary>
		/// Deletes downloaded files only when at least one tag was actually removed. Files are kept
		/// only if one of the remaining active tags references them, so a file shared with a
		/// still-active tag stays on disk.
		/// </summary>
		public void ReleaseFiles(IEnumerable<string> tags)
		{
			if (tags == null)
			{
				return;
			}
			bool changed = false;
			foreach (string tag in tags)
			{
				changed |= activeTags.Remove(tag);
			}
			if (changed)
			{
				SaveActiveTags();
				DlcSystem.SynchronizeWorkingCopy(activeTags);
			}
		}

		/// <summary>
		/// Deletes the whole working copy even when no tags were active, so stray files are removed
		/// as well.
		/// </summary>
		public void ReleaseAllFiles()
		{
			if (activeTags.Count > 0)
			{
				activeTags.Clear();
				SaveActiveTags();
			}
			DlcSystem.DeleteWorkingCopy();
		}

		public Task<bool> DownloadFiles(string tag = "", bool downloadIfNotWifi = false, CancellationToken ct = default(CancellationToken))
		{
			return DownloadFiles(new[] { tag }, downloadIfNotWifi, ct);
		}

		/// <summary>
		/// A null sequence counts as nothing to do and succeeds. Tags are added and saved before
		/// downloading starts, so they stay active even if the download fails or is cancelled.
		/// </summary>
		public async Task<bool> DownloadFiles(IEnumerable<string> tags, bool downloadIfNotWifi = false, CancellationToken ct = default(CancellationToken))
		{
			if (tags == null)
			{
				return true;
			}
			bool changed = false;
			foreach (string tag in tags)
			{
				changed |= activeTags.Add(tag);
			}
			if (changed)
			{
				SaveActiveTags();
			}
			DownloadStarted?.Invoke(this, EventArgs.Empty);
			try
			{
				// Clears the counters left by an earlier download before the new request's totals
				// are computed.
				progressData = default(RequestInfos);
				currentDownloadRequest = DlcSystem.GetRequestInfos(tags);
				bool downloaded = await DlcSystem.DownloadFilesAsync(currentDownloadRequest, downloadIfNotWifi, this, ct);
				// Fires whenever no exception escapes, even if the result is false because a range
				// request returned a non-success status.
				DownloadComplete?.Invoke(this, EventArgs.Empty);
				return downloaded;
			}
			catch (Exception e)
			{
				DownloadError?.Invoke(this, new DownloadException(e));
			}
			return false;
		}

		/// <summary>
		/// Called from the download code before any archive request starts. The event is posted
		/// through the application context so that handlers run there and not on a download task.
		/// </summary>
		void IDownloadObserver.OnDownloadStart(DownloadStartEventData eventData)
		{
			progressArchiveCount = eventData.ArchiveCount;
			GameApplication.Instance.Context.Post(
			state => Progress?.Invoke(this, new ProgressEventData(currentDownloadRequest.Tags, 0, 0, 0, currentDownloadRequest.TotalDownloadSize, currentDownloadRequest.TotalDiskSizeNeeded, currentDownloadRequest.TotalFiles, progressArchiveCount)),
			null);
		}

		/// <summary>
		/// Each call stands for one fully written file. The posted lambda reads progressData when
		/// it runs, not when it is posted, so the numbers in an event can already include later
		/// files.
		/// </summary>
		void IDownloadObserver.OnDownloadUpdate(DownloadEventData eventData)
		{
			progressData.TotalDownloadSize += eventData.DownloadedSize;
			progressData.TotalDiskSizeNeeded += eventData.InstalledSize;
			progressData.TotalFiles++;
			GameApplication.Instance.Context.Post(
			state => Progress?.Invoke(this, new ProgressEventData(currentDownloadRequest.Tags, progressData.TotalDownloadSize, progressData.TotalDiskSizeNeeded, progressData.TotalFiles, currentDownloadRequest.TotalDownloadSize, currentDownloadRequest.TotalDiskSizeNeeded, currentDownloadRequest.TotalFiles, progressArchiveCount)),
			null);
		}

		void IDownloadObserver.OnFileValidation(DownloadFileInfo fileInfo)
		{
			UncompressFileValidation?.Invoke(this, fileInfo);
		}

		public IEnumerable<string> GetTags()
		{
			return DlcSystem.Tags;
		}

		public IEnumerable<string> ActiveTags { get { return activeTags; } }

		/// <summary>
		/// Kept next to the TOC cache files so that the active tags and the downloaded data share
		/// one location.
		/// </summary>
		private string ActiveTagsAbsFilename { get { return System.IO.Path.Combine(DlcSystem.CachePath, "activeTags.json"); } }

		public RequestInfos GetActiveTagsRequestInfos()
		{
			return DlcSystem.GetRequestInfos(activeTags);
		}

		public RequestInfos GetRequestInfos(IEnumerable<string> tags = null)
		{
			return DlcSystem.GetRequestInfos(tags);
		}

		public RequestInfos GetRequestInfos(string tag = "")
		{
			return DlcSystem.GetRequestInfos(new[] { tag });
		}

		/// <summary>
		/// Writes the whole set each time as a flat JSON array of strings, replacing the earlier
		/// file.
		/// </summary>
		private void SaveActiveTags()
		{
			JArray activeTagsJson = new JArray();
			foreach (string tag in activeTags)
			{
				activeTagsJson.Add(new JValue(tag));
			}
			using (FileStream outStream = File.Create(ActiveTagsAbsFilename))
			using (JsonWriter writer = new JsonTextWriter(new StreamWriter(outStream)))
			{
				activeTagsJson.WriteTo(writer);
			}
		}

		private void LoadActiveTags()
		{
			activeTags.Clear();
			if (File.Exists(ActiveTagsAbsFilename))
			{
				using (FileStream tagsStream = File.OpenRead(ActiveTagsAbsFilename))
				using (JsonReader reader = new JsonTextReader(new StreamReader(tagsStream)))
				{
					JArray activeTagsJson = JArray.Load(reader);
					foreach (JToken tagJson in activeTagsJson)
					{
						// Assumes each entry is a JSON string; any other value adds null to the
						// set.
						activeTags.Add((tagJson as JValue).Value as string);
					}
				}
			}
		}
	}

	public static class DLCExtensions
	{
		/// <summary>
		/// Gives access to the DLC component registered as a global component of the world.
		/// </summary>
		public static DlcComponent GetDlc(this World world)
		{
			return world.GetGlobalComponent<DlcComponent>();
		}
	}

	public class NativeDlcDll
	{
		public NativeDlcDll()
		{
		}
	}
	/// <summary>
	/// Owns the HTTP client, the loaded TOC and the DLC folder. It is created through the
	/// application's system registry, and DlcComponent holds no state of its own for the download.
	/// </summary>
	public class DlcSystem : ISystem
	{
		#region Public interface

		/// <summary>
		/// Delegates to the HttpClient, which exists only between OnCreate and OnDestroy, so the
		/// timeout can only be read or set in that window.
		/// </summary>
		public TimeSpan DownloadTimeout
		{
			get { return client.Timeout; }
			set { client.Timeout = value; }
		}

		/// <summary>
		/// True while a TOC load or a file download is running; it is reset on both normal and
		/// exceptional exit.
		/// </summary>
		public bool InAsyncOperation { get; private set; }

		public string CachePath
		{
			get
			{
				return TalrolinStream.CachePath;
			}
		}

		public string DlcPath
		{
			get
			{
				return Path.Combine(TalrolinStream.CachePath, DlcFolder);
			}
		}

		public IDlcProvider DlcProvider
		{
			get;
			set;
		}

		public IEnumerable<string> Tags
		{
			get
			{
				return toc?.Tags.Keys ?? Enumerable.Empty<string>();
			}
		}

		/// <summary>
		/// Upper limit on the number of archive range requests in flight at the same time.
		/// </summary>
		public int MaxConcurrentDownloads { get; set; } = 1;

		[Preserve]
		public DlcSystem()
		{
			// The editor and the Nx platform skip creating the DLC folder and registering it as a
			// data path.
			if (!MainLoop.IsEditor && PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Nx)
			{
				//DlcPath will be added to the data paths on platforms from where they are downloaded
				if (!Directory.Exists(DlcPath))
				{
					Directory.CreateDirectory(DlcPath);
				}
				GameApplication.Instance.GetSystem<FileSystemManager>().AddDataPath(DlcPath, true, false, true);
			}
		}

		void ISystem.OnCreate()
		{
			client = new HttpClient();
		}

		void ISystem.OnDestroy()
		{
			client.Dispose();
			client = null;
		}

		void ISystem.OnUpdate(double dt)
		{
		}

		/// <summary>
		/// Builds the download plan for the given tags. Files are listed once even when several
		/// tags share them, in the order the tags and their TOC index arrays give. With no TOC
		/// loaded, the result lists the tags but has no files and zero totals. A null tag sequence
		/// throws at ToArray.
		/// </summary>
		public RequestInfos GetRequestInfos(IEnumerable<string> tags)
		{
			RequestInfos infos = new RequestInfos
			{
				FileIndicesToDownload = new List<int>(),
				Tags = tags.ToArray(),
				TotalFiles = 0,
				TotalDownloadSize = 0,
				TotalDiskSizeNeeded = 0
			};
			if (toc != null)
			{
				HashSet<int> addedIndices = new HashSet<int>();
				foreach (string tag in tags)
				{
					int[] fileIndices;
					if (toc.Tags.TryGetValue(tag, out fileIndices))
					{
						foreach (int i in fileIndices)
						{
							if (!addedIndices.Contains(i))
							{
								addedIndices.Add(i);
								FileInfo fileInfo = toc.Files[i];
								string archiveRelativeName = toc.Folders[fileInfo.Folder] + "/" + fileInfo.OutputName;
								string fileName = Path.Combine(DlcPath, archiveRelativeName);
								string dirtyFileName = GetDirtyMarkerPath(fileName);
								// A file counts as present only if it exists and has no .dirty
								// marker next to it. A file the TOC load marked as changed is
								// therefore downloaded again.
								bool inWorkingCpy = File.Exists(fileName) && !File.Exists(dirtyFileName);
								if (!inWorkingCpy)
								{
									// Only entries with a non-negative Weight are downloadable;
									// the others never add to the totals.
									if (fileInfo.Weight >= 0)
									{
										infos.FileIndicesToDownload.Add(i);
										// Size is the compressed byte count fetched from the
										// archive, and OriginalSize is the size after inflation on
										// disk.
										infos.TotalDownloadSize += fileInfo.Size;
										infos.TotalDiskSizeNeeded += fileInfo.OriginalSize;
										++infos.TotalFiles;
									}
								}
							}
						}
					}
				}
			}
			return infos;
		}

		#endregion Public interface

		#region Private implementation

		private const string UncExt = ".unc";
		/// <summary>
		/// 300 &lt;&lt; 20 is 314,572,800 bytes, the point after which a range stops taking more
		/// files.
		/// </summary>
		private const int DefaultSizeLimitPerArchive = 300 << 20;
		/// <summary>
		/// Byte offset of the CRC-32 field within a ZIP local file header.
		/// </summary>
		private const int LocalFileHeaderStart = 14;

		private HttpClient client;
		private TOC toc;

		private const string TocTmpFilename = "toc.tmp";
		private const string TocFilename = "toc.zip";
		private const string TocEtagFilename = "toc.etag";
		private const string TocFeaturesFilename = "tocSupportedFeatures.json";
		private const string TocAssetSuffix = "_toc.zip";
		private const string DlcFolder = "dlc";

		/// <summary>
		/// Builds the archive ranges and downloads them. InAsyncOperation is cleared whether the
		/// download returns or throws.
		/// </summary>
		internal async Task<bool> DownloadFilesAsync(RequestInfos infos, bool downloadIfNotWifi, IDownloadObserver progressObserver, CancellationToken ct)
		{
			InAsyncOperation = true;
			bool downloaded = false;
			try
			{
				List<DownloadArchiveInfo> archiveInfos = CreateArchiveDownloads(DlcPath, infos, toc);
				downloaded = await DownloadArchivesTaskAsync(client, infos, archiveInfos, progressObserver, ct, MaxConcurrentDownloads);
			}
			catch (Exception)
			{
				InAsyncOperation = false;
				throw;
			}
			InAsyncOperation = false;
			return downloaded;
		}

		/// <summary>
		/// Turns the list of file indices into ranged requests. It consumes
		/// infos.FileIndicesToDownload, removing entries until the list is empty. Each outer pass
		/// starts a range with the next file, and that file always passes the checks because its
		/// offset equals currentOffset, so every range holds at least one file.
		/// </summary>
		private static List<DownloadArchiveInfo> CreateArchiveDownloads(string dlcPath, RequestInfos infos, TOC toc, int sizeLimitPerArchive = DefaultSizeLimitPerArchive)
		{
			List<DownloadArchiveInfo> archiveInfos = new List<DownloadArchiveInfo>();
			while (infos.FileIndicesToDownload.Any())
			{
				List<DownloadFileInfo> archiveFiles = new List<DownloadFileInfo>();
				int nextIndex = infos.FileIndicesToDownload.First();
				FileInfo nextFileInfo = toc.Files[nextIndex];
				TOC.ArchiveMetadata archiveMetadata = toc.Archives[nextFileInfo.Archive];
				int beginOffset = nextFileInfo.Offset;
				int currentOffset = nextFileInfo.Offset;
				while (infos.FileIndicesToDownload.Any())
				{
					int nextIndexToDownload = infos.FileIndicesToDownload.First();
					FileInfo fileToDownload = toc.Files[nextIndexToDownload];
					TOC.ArchiveMetadata metadataToDownload = toc.Archives[fileToDownload.Archive];
					// Example: file A at offset 100 with size 50 sets currentOffset to 150. File B
					// at 160 joins with a 10-byte gap. A file at 2000 is past 150 + 1024, so it
					// starts a new range. The size check runs before a file is added, so a range
					// can end up one file over the limit.
					if (metadataToDownload.Url != archiveMetadata.Url || // different archive
						fileToDownload.Offset < currentOffset || // not after the previous file
						fileToDownload.Offset > currentOffset + 1024 || // too big gap
						currentOffset - beginOffset > sizeLimitPerArchive) // archive would be too large
					{
						break;
					}

					// Removed only after the checks pass, so a file that ends one range begins the
					// next.
					infos.FileIndicesToDownload.RemoveAt(0);

					// The gap filler has no RelativeName, so DownloadArchiveFilesAsync reads its
					// bytes and discards them. Gaps are at most 1024 bytes, so they fit the 64 KiB
					// skip buffer.
					if (fileToDownload.Offset != currentOffset) // there's a gap
					{
						archiveFiles.Add(new DownloadFileInfo {
							Offset = currentOffset,
							Size = fileToDownload.Offset - currentOffset,
							OriginalSize = 0,
							CRC = 0u
						});
					}

					// Files in the root folder get no leading slash. The output path uses
					// OutputName, while RelativeName uses Name because it must match the name
					// stored in the archive's local header.
					string relativeName = toc.Folders[fileToDownload.Folder].Length > 0 ? toc.Folders[fileToDownload.Folder] + "/" + fileToDownload.OutputName : fileToDownload.OutputName;
					string fileName = Path.Combine(dlcPath, relativeName);
					// Rejects TOC entries whose folder or name would resolve to a path outside the
					// DLC folder. Nothing in the plan is downloaded once this throws.
					if (!IsInDlcFolder(dlcPath, fileName))
					{
						throw new InvalidDataException("Output path outside of the DLC folder: " + relativeName);
					}
					archiveFiles.Add(new DownloadFileInfo {
						Name = fileToDownload.Name,
						RelativeName = toc.Folders[fileToDownload.Folder].Length > 0 ? toc.Folders[fileToDownload.Folder] + "/" + fileToDownload.Name : fileToDownload.Name,
						OutputRelativeName = relativeName,
						Offset = fileToDownload.Offset,
						Size = fileToDownload.Size,
						OriginalSize = fileToDownload.OriginalSize,
						CRC = fileToDownload.CRC,
						FilePath = fileName,
						UncompressedPath = fileName + UncExt
					});

					// The next file must start exactly here, or within 1024 bytes after it, to
					// share this range.
					currentOffset = fileToDownload.Offset + fileToDownload.Size;
				}

				archiveInfos.Add(new DownloadArchiveInfo {
					ArchiveUrl = archiveMetadata.Url,
					Files = archiveFiles
				});
			}

			return archiveInfos;
		}

		/// <summary>
		/// Runs at most maxConcurrentDownloads range downloads at once and starts another whenever
		/// one finishes. An empty plan succeeds without calling OnDownloadStart.
		/// </summary>
		private static async Task<bool> DownloadArchivesTaskAsync(HttpClient client, RequestInfos infos, List<DownloadArchiveInfo> archiveInfos, IDownloadObserver progressObserver, CancellationToken ct, int maxConcurrentDownloads = 1)
		{
			if (archiveInfos == null || !archiveInfos.Any())
			{
				return true;
			}
			progressObserver?.OnDownloadStart(new DownloadStartEventData(archiveInfos.Count()));
			List<Task<bool>> activeTasks = new List<Task<bool>>();
			List<Task<bool>> completeTasks = new List<Task<bool>>();
			Queue<DownloadArchiveInfo> archiveQueue = new Queue<DownloadArchiveInfo>(archiveInfos);
			bool result = true;
			EnqueueDownloads();
			while (activeTasks.Any())
			{
				Task<bool> completedTask = await Task.WhenAny(activeTasks);
				activeTasks.Remove(completedTask);
				completeTasks.Add(completedTask);
				// A failed range or a cancellation empties the queue so that no new ranges start.
				// Ranges already running are left to finish, and the loop drains them.
				if (!completedTask.IsCompleted || !completedTask.Result || ct.IsCancellationRequested)
				{
					result = false;
					archiveQueue.Clear();
				}
				EnqueueDownloads();
			}
			// Awaits every finished task once more so that a fault in any of them is rethrown
			// here.
			await Task.WhenAll(completeTasks);
			// Cancellation ends with OperationCanceledException instead of a false result.
			ct.ThrowIfCancellationRequested();
			return result;

			void EnqueueDownloads()
			{
				while (activeTasks.Count < maxConcurrentDownloads && archiveQueue.Count > 0)
				{
					activeTasks.Add(DownloadArchiveFilesAsync(client, infos, archiveQueue.Dequeue(), progressObserver, ct));
				}
			}
		}

		private static async Task<bool> DownloadArchiveFilesAsync(HttpClient client, RequestInfos infos, DownloadArchiveInfo archiveInfo, IDownloadObserver progressObserver, CancellationToken ct)
		{
			// The request covers the range from the first file's offset to the end of the last
			// entry. The response body is read in the same order as the file list.
			HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, archiveInfo.ArchiveUrl);
			req.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(archiveInfo.BeginOffset, archiveInfo.EndOffset);
			HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
			if (!resp.IsSuccessStatusCode)
			{
				return false;
			}
			byte[] buffer = new byte[65536];
			using (Stream httpStream = await resp.Content.ReadAsStreamAsync())
			{
				foreach (DownloadFileInfo fileInfo in archiveInfo.Files)
				{
					// Real files have a RelativeName, and progress is reported only for them; gap
					// fillers are skipped by reading and dropping their bytes.
					if (fileInfo.RelativeName != null && fileInfo.RelativeName.Length > 0)
					{
						await DownloadFileAsync(httpStream, fileInfo, progressObserver);
						progressObserver?.OnDownloadUpdate(new DownloadEventData(fileInfo.Size, fileInfo.OriginalSize));
					}
					else
					{
						await httpStream.ReadFullyAsync(buffer, 0, fileInfo.Size); // skip data between the files
					}
					// Checked between files, so cancellation takes effect only once the current
					// file has been written.
					ct.ThrowIfCancellationRequested();
				}
			}
			return true;
		}

		/// <summary>
		/// Consumes exactly fileInfo.Size bytes of the response: the local header, its extra field
		/// and the compressed data. The next entry then starts at the right position in the shared
		/// stream.
		/// </summary>
		private static async Task DownloadFileAsync(Stream httpStream, DownloadFileInfo fileInfo, IDownloadObserver progressObserver)
		{
			// A ZIP local header is 30 fixed bytes followed by the file name. The name is assumed
			// to be as long as RelativeName, and the name length read from the header is checked
			// against it below.
			int headerSize = 30 + fileInfo.RelativeName.Length;
			byte[] buffer = new byte[65536];
			await httpStream.ReadFullyAsync(buffer, 0, headerSize);
			using (MemoryStream memoryStream = new MemoryStream(65536))
			{
				memoryStream.Seek(0, SeekOrigin.Begin);
				memoryStream.Write(buffer, 0, headerSize);
				memoryStream.Seek(0, SeekOrigin.Begin);
				using (BinaryReader headerReader = new BinaryReader(memoryStream, System.Text.Encoding.Default, true))
				{
					// From offset 14 the header holds the CRC-32, the compressed and uncompressed
					// sizes (read and discarded), then the name and extra-field lengths.
					memoryStream.Seek(LocalFileHeaderStart, SeekOrigin.Begin);
					uint crc = headerReader.ReadUInt32();
					headerReader.ReadUInt32();
					headerReader.ReadUInt32();
					ushort nameLength = headerReader.ReadUInt16();
					ushort extraLength = headerReader.ReadUInt16();
					string name = System.Text.Encoding.ASCII.GetString(headerReader.ReadBytes(nameLength));
					memoryStream.Seek(extraLength, SeekOrigin.Current);
					// Compares the CRC recorded in the header with the TOC entry; the inflated
					// data itself is not checked here.
					if (crc != fileInfo.CRC)
					{
						throw new InvalidDataException("CRC mismatch");
					}
					if (nameLength == 0 || name != fileInfo.RelativeName)
					{
						throw new FileNotFoundException();
					}
					// The extra field comes after the name and was not part of the first read, so
					// it is skipped here. It is then counted into headerSize so that the
					// compressed length below comes out right.
					await httpStream.ReadFullyAsync(buffer, 0, extraLength); // skip data between header file name and actual data
					headerSize += extraLength;
				}
			}

			//read and copy using the decompression stream
			using (LimitStream limitStream = new LimitStream(httpStream, fileInfo.Size - headerSize, true))
			{
				// The limit is the entry size minus header bytes. Example: a 7-character name
				// gives 37, a 4-byte extra field makes 41, and Size 1041 leaves 1000 compressed
				// bytes. Inflation runs through Task.Run because the stream is read with blocking
				// calls.
				await Task.Run(() => DecompressStreamToFile(limitStream, fileInfo, progressObserver));
			}
		}

		/// <summary>
		/// Inflates into a .unc file first and only then replaces the target. An interrupted write
		/// therefore never leaves a partial file under the real name.
		/// </summary>
		private static void DecompressStreamToFile(Stream compressedstream, DownloadFileInfo fileInfo, IDownloadObserver progressObserver)
		{
			byte[] buffer = new byte[65536];
			using (DeflateStream decompressionStream = new DeflateStream(compressedstream, CompressionMode.Decompress, true))
			using (FileStream writeStream = File.Create(fileInfo.UncompressedPath))
			{
				// Stops after exactly OriginalSize bytes, even if the deflate stream holds more.
				int bytesLeft = fileInfo.OriginalSize;
				while (bytesLeft > 0)
				{
					int bytesRead = decompressionStream.Read(buffer, 0, Math.Min(bytesLeft, buffer.Length));
					// A zero-byte read before OriginalSize is reached means the data is truncated.
					if (bytesRead == 0)
					{
						throw new EndOfStreamException();
					}
					if (bytesRead < 0)
					{
						throw new System.Exception("Connection closed");
					}
					writeStream.Write(buffer, 0, bytesRead);
					bytesLeft -= bytesRead;
				}
			}

			//at this point the file offers open access to the data
			if (progressObserver != null)
			{
				// Called while the data sits complete in the .unc file, before it is moved to its
				// final name.
				progressObserver.OnFileValidation(fileInfo);
			}

			//when resuming a partially applied update, the file might already be there (but is dirty)
			if (File.Exists(fileInfo.FilePath))
			{
				// File.Move fails if the target exists, so an older or dirty copy is deleted
				// first.
				File.Delete(fileInfo.FilePath);
			}
			// The dirty marker is removed only after the move, so a crash before this point leaves
			// the file marked for download again.
			File.Move(fileInfo.UncompressedPath, fileInfo.FilePath);

			//remove dirty marker to indicate that the file is fully downloaded
			if (File.Exists(GetDirtyMarkerPath(fileInfo.FilePath)))
			{
				File.Delete(GetDirtyMarkerPath(fileInfo.FilePath));
			}
		}

		/// <summary>
		/// Does nothing and reports success when the requested revision is already loaded.
		/// Otherwise it loads on a worker task and assigns the shared toc field there, which may be
		/// null if loading failed.
		/// </summary>
		internal async Task<bool> LoadTocAsync(string revision, CancellationToken ct)
		{
			if (toc == null || revision != toc.Revision)
			{
				InAsyncOperation = true;
				bool tocLoaded = false;
				try
				{
					await Task.Run(async () => toc = await LoadTocTaskAsync(CachePath, DlcPath, revision, DlcProvider, ct));
					tocLoaded = toc != null;
				}
				catch (Exception)
				{
					InAsyncOperation = false;
					throw;
				}
				InAsyncOperation = false;
				return tocLoaded;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Returns null when the file does not exist.
		/// </summary>
		internal static JObject LoadJson(string filename)
		{
			if (File.Exists(filename))
			{
				using (JsonReader reader = new JsonTextReader(new StreamReader(filename)))
				{
					return JObject.Load(reader);
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// An empty marker file whose presence means the file next to it must be downloaded again.
		/// </summary>
		private static string GetDirtyMarkerPath(string path)
		{
			return path + ".dirty";
		}

		/// <summary>
		/// Resolves both paths and accepts the folder itself or paths below it. Example: with
		/// dlcPath /c/dlc, /c/dlc/../x resolves to /c/x and /c/dlcx/a lacks the separator after the
		/// base, so both are rejected.
		/// </summary>
		private static bool IsInDlcFolder(string dlcPath, string path)
		{
			string basePath = Path.GetFullPath(dlcPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string fullPath = Path.GetFullPath(path);
			return fullPath.Equals(basePath, StringComparison.Ordinal) || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal);
		}

		/// <summary>
		/// Returns the TOC for the revision, downloading it only when the provider reports a new
		/// etag. On a change it also deletes removed files and marks changed files dirty, then
		/// fills in a URL for every archive. Returns null when the provider gives no etag or no
		/// data, or the download cannot be parsed.
		/// </summary>
		internal static async Task<TOC> LoadTocTaskAsync(string cachePath, string dlcPath, string revision, IDlcProvider provider, CancellationToken ct)
		{
			string tocAbsFilename = Path.Combine(cachePath, TocFilename);
			string tocAbsTmpFilename = Path.Combine(cachePath, TocTmpFilename);
			string tocAbsEtagFilename = Path.Combine(cachePath, TocEtagFilename);
			string tocAssetName = revision + TocAssetSuffix;
			TOC oldToc = TOC.FromFile(tocAbsFilename);
			if (oldToc != null)
			{
				oldToc.AssetName = oldToc.Revision + TocAssetSuffix;
			}
			System.Net.Http.Headers.EntityTagHeaderValue oldEtag = null;
			// The cached etag is sent only when the cached TOC is for the same asset name, so
			// another revision always gets a full fetch.
			if (tocAssetName == oldToc?.AssetName && File.Exists(tocAbsEtagFilename))
			{
				string etagString = File.ReadAllText(tocAbsEtagFilename);
				if(!string.IsNullOrEmpty(etagString))
				{
					oldEtag = new System.Net.Http.Headers.EntityTagHeaderValue(etagString);
				}
			}
			var (data, newEtag) = await provider.GetAssetEtag(tocAssetName, oldEtag, ct);

			// An empty etag means the asset is not available, and the old TOC is not used as a
			// fallback.
			if(string.IsNullOrEmpty(newEtag))
			{
				return null;
			}
			TOC newToc;
			// Equal etags can only happen when oldToc is not null, because oldEtag is set only in
			// that case. The else branch can therefore reuse oldToc safely.
			if (newEtag != oldEtag?.Tag)
			{
				if(data == null || data.Length == 0)
				{
					return null;
				}

				if (File.Exists(tocAbsEtagFilename))
				{
					File.Delete(tocAbsEtagFilename);
				}

				//save tmp to see if it's good data
				using (CacheStream newTocWriteStream = CacheStream.OpenWrite(TocTmpFilename))
				{
					newTocWriteStream.Write(data, 0, data.Length);
				}
				// The new etag is saved before the data is parsed. If parsing then fails, the old
				// toc.zip is still the cached TOC.
				File.WriteAllText(tocAbsEtagFilename, newEtag);

				// The new TOC is parsed from the temporary file, and the old toc.zip is
				// overwritten only after it is known to parse.
				newToc = TOC.FromFile(tocAbsTmpFilename);

				if(newToc == null)
				{
					return null;
				}

				//do cleanup
				if (oldToc != null)
				{
					//remove deleted files (could just always do this regardless of revision but this is just a shortcut)
					Dictionary<string, int> oldToCFiles = new Dictionary<string, int>();
					// Maps each downloadable old file's relative output path to its index. Paths
					// still present in the new TOC are removed from the map, so what remains are
					// files the new TOC dropped.
					for (int i = 0; i < oldToc.Files.Length; ++i)
					{
						FileInfo fileInfo = oldToc.Files[i];
						if (fileInfo.Weight >= 0)
						{
							string relPath = oldToc.Folders[fileInfo.Folder] + "/" + fileInfo.OutputName;
							oldToCFiles[relPath] = i;
						}
					}
					foreach (FileInfo newFileInfo in newToc.Files)
					{
						if (newFileInfo.Weight >= 0)
						{
							string newRelPath = newToc.Folders[newFileInfo.Folder] + "/" + newFileInfo.OutputName;
							int oldIndex = -1;
							if (oldToCFiles.TryGetValue(newRelPath, out oldIndex))
							{
								string absPath = dlcPath + "/" + newRelPath;
								// A changed CRC or size gets a dirty marker and the old file is
								// deleted. GetRequestInfos will then plan it for download, and a
								// later download clears the marker.
								if ((newFileInfo.CRC != oldToc.Files[oldIndex].CRC || newFileInfo.OriginalSize != oldToc.Files[oldIndex].OriginalSize) && IsInDlcFolder(dlcPath, absPath))
								{
									//The file has been changed, so it should be downloaded again when required.
									//If download fails, an integrity checkAll will try rewriting the file
									string dirtyPath = GetDirtyMarkerPath(absPath);
									Directory.CreateDirectory(Path.GetDirectoryName(dirtyPath));
									using (File.OpenWrite(dirtyPath)) { }
									File.Delete(absPath);
								}
								oldToCFiles.Remove(newRelPath);
							}
						}
					}

					// Whatever the new TOC no longer lists is deleted if it is on disk inside the
					// DLC folder.
					foreach (KeyValuePair<string, int> kvp in oldToCFiles)
					{
						string absPath = Path.Combine(dlcPath, kvp.Key);
						if (IsInDlcFolder(dlcPath, absPath) && File.Exists(absPath))
						{
							File.Delete(absPath);
						}
					}
				}

				// Promoted only after cleanup, so toc.zip always matches the files on disk that
				// were adjusted for it.
				File.Copy(tocAbsTmpFilename, tocAbsFilename, true);
			}
			else
			{
				newToc = oldToc;
			}

			//retrieve signed urls, might have to put download of individual archives elsewhere if url validity is a problem
			for (int i = 0; i < newToc.Archives.Length; ++i)
			{
				// Asks the provider for a URL for every archive on each load, including when the
				// cached TOC is reused; the URLs are not saved to disk.
				string url = await provider.GetAssetUrl(newToc.Archives[i].Name, ct);
				newToc.Archives[i].Url = url;
			}
			//make sure output dirs exist
			foreach (var folder in newToc.Folders)
			{
				// Creates each TOC folder under the DLC folder in advance, so that the .unc files
				// can be created during download.
				var outputfolder = Path.Combine(dlcPath, folder);
				if (IsInDlcFolder(dlcPath, outputfolder) && !Directory.Exists(outputfolder))
					Directory.CreateDirectory(outputfolder);
			}
			return newToc;
		}
		/// <summary>
		/// Deletes every TOC file that no kept tag references, whether or not it was ever
		/// downloaded. It uses the loaded toc directly, so a TOC must have been loaded first.
		/// </summary>
		internal void SynchronizeWorkingCopy(IEnumerable<string> tagsToKeep)
		{
			HashSet<int> fileIndicesToKeep = new HashSet<int>();
			foreach (string tag in tagsToKeep)
			{
				if (toc.Tags.ContainsKey(tag))
				{
					// The tag's values are file indices into toc.Files, the same indices
					// GetRequestInfos uses.
					foreach (int archiveIndex in toc.Tags[tag])
					{
						fileIndicesToKeep.Add(archiveIndex);
					}
				}
			}

			for (int i = 0; i < toc.Files.Length; i++)
			{
				if (!fileIndicesToKeep.Contains(i))
				{
					FileInfo fileInfo = toc.Files[i];
					// Deletion uses OutputName, like the paths used when downloading.
					string fileName = DlcPath + "/" + toc.Folders[fileInfo.Folder] + "/" + fileInfo.OutputName;
					if (IsInDlcFolder(DlcPath, fileName) && File.Exists(fileName))
					{
						File.Delete(fileName);
					}
				}
			}
		}

		/// <summary>
		/// Deletes files only, so the folder tree remains. Every error is swallowed, including a
		/// missing DLC folder.
		/// </summary>
		internal void DeleteWorkingCopy()
		{
			try
			{
				foreach (string file in Directory.GetFiles(DlcPath, "*.*", SearchOption.AllDirectories))
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception)
					{
					} //even if one file fails to delete, do not stop and try the rest
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion Private implementation
	}

	/// <summary>
	/// One ranged request: the archive URL and the ordered files and gap fillers it covers. Files
	/// must not be empty for the offset properties to work; CreateArchiveDownloads always adds at
	/// least one.
	/// </summary>
	internal struct DownloadArchiveInfo
	{
		public string ArchiveUrl;
		public List<DownloadFileInfo> Files;

		public int BeginOffset
		{
			get { return Files.First().Offset; }
		}

		public int EndOffset
		{
			// Offset plus size of the last entry, the position just past its data.
			get { return Files.Last().Offset + Files.Last().Size; }
		}
	}

}
