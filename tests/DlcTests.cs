using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Dlc;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DLC part (023): the table of contents read and the files it lists fetched from the DLC
    /// server stand-in on 127.0.0.1, through the DLC component and system as the game calls them,
    /// and the rules and error paths that rest on them.
    /// </summary>
    [Collection("GameApplication")]
    public class DlcTests : IDisposable
    {
        /// <summary>
        /// The provider the program configures (the game's DLC component, through the assets
        /// service) asks the server for the table of contents with its ETag and for each archive's
        /// address; this one asks the stand-in at the address it is given.
        /// </summary>
        private class ServerProvider : IDlcProvider
        {
            private readonly HttpClient client = new HttpClient();
            private readonly string url;

            public ServerProvider(string url)
            {
                this.url = url;
            }

            public Task<string> GetAssetUrl(string assetName, CancellationToken ct) => Task.FromResult(url + assetName);

            public async Task<(byte[] Bytes, string Etag)> GetAssetEtag(string assetName, EntityTagHeaderValue etag, CancellationToken ct)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url + assetName);
                if (etag != null)
                {
                    request.Headers.IfNoneMatch.Add(etag);
                }
                var response = await client.SendAsync(request, ct);
                if (response.StatusCode != HttpStatusCode.NotModified)
                {
                    response.EnsureSuccessStatusCode();
                }
                return (await response.Content.ReadAsByteArrayAsync(), response.Headers.ETag?.Tag);
            }
        }

        private readonly string serverFolder = Directory.CreateTempSubdirectory("dlcserver").FullName;
        private readonly DlcServer server;
        private readonly DlcComponent dlc;

        /// <summary>
        /// A fresh application with an empty cache, and the world's DLC component pointed at the
        /// server stand-in.
        /// </summary>
        public DlcTests()
        {
            server = new DlcServer(serverFolder);
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments { Headless = true });
            foreach (var cached in new[] { "toc.zip", "toc.etag", "activeTags.json" })
            {
                File.Delete(Path.Combine(TalrolinStream.CachePath, cached));
            }
            foreach (var installed in Directory.GetFiles(DlcPath, "*", SearchOption.AllDirectories))
            {
                File.Delete(installed);
            }
            dlc = new World(headless: true).WorldComponents.AddComponent<DlcComponent>();
            dlc.DlcProvider = new ServerProvider(server.Url);
        }

        public void Dispose()
        {
            GameApplication.Destroy();
            server.Dispose();
            Directory.Delete(serverFolder, true);
        }

        private static string DlcPath => GameApplication.Instance.GetSystem<DlcSystem>().DlcPath;

        private static T Join<T>(Task<T> task)
        {
            GameSynchronizationContext.Join(task);
            return task.Result;
        }

        /// <summary>
        /// Publishes a revision on the server: one archive of the files (zip entries "folder/name",
        /// deflated) and its table of contents, {revision}_toc.zip, listing each file's folder, place
        /// in the archive, sizes, CRC and tag. edit may then change the table's entries.
        /// </summary>
        private void Publish(string revision, (string Folder, string Name, string Text, string Tag)[] files, Action<JObject> edit = null)
        {
            string archive = revision + "_pack.zip";
            var data = new MemoryStream();
            using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(file.Folder + "/" + file.Name).Open()))
                    {
                        writer.Write(file.Text);
                    }
                }
            }
            byte[] bytes = data.ToArray();
            File.WriteAllBytes(Path.Combine(serverFolder, archive), bytes);

            var folders = files.Select(f => f.Folder).Distinct().ToList();
            var toc = new JObject
            {
                ["revision"] = revision,
                ["archives"] = new JArray(archive),
                ["folders"] = new JArray(folders),
                ["fileNames"] = new JArray(files.Select(f => f.Name)),
                ["fileFolders"] = new JArray(files.Select(f => folders.IndexOf(f.Folder))),
                ["fileOriginalSizes"] = new JArray(files.Select(f => f.Text.Length)),
                ["fileArchives"] = new JArray(files.Select(f => 0)),
                ["fileCRCs"] = new JArray(),
                ["fileOffsets"] = new JArray(),
                ["fileSizes"] = new JArray(),
                ["tags"] = new JObject(files.GroupBy(f => f.Tag).Select(g => new JProperty(g.Key, new JArray(g.Select(f => Array.IndexOf(files, f)))))),
            };
            using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
            {
                // Each entry is its local header (30 bytes, name, extra field) and its data.
                int offset = 0;
                foreach (var entry in zip.Entries)
                {
                    int size = 30 + BitConverter.ToUInt16(bytes, offset + 26) + BitConverter.ToUInt16(bytes, offset + 28) + (int)entry.CompressedLength;
                    ((JArray)toc["fileCRCs"]).Add(entry.Crc32);
                    ((JArray)toc["fileOffsets"]).Add(offset);
                    ((JArray)toc["fileSizes"]).Add(size);
                    offset += size;
                }
            }
            edit?.Invoke(toc);
            using (var zip = ZipFile.Open(Path.Combine(serverFolder, revision + "_toc.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("toc.json").Open()))
            {
                writer.Write(toc.ToString());
            }
        }

        private static readonly (string Folder, string Name, string Text, string Tag)[] Files =
        {
            ("cars", "red.txt", "a red car", "cars"),
            ("cars", "blue.txt", "a blue car, longer than the red one", "cars"),
            ("ui", "menu.txt", "the menu", "ui"),
        };

        [Fact]
        public void TocIsReadAndTheFilesItListsAreFetched()
        {
            Publish("rev1", Files);

            Assert.True(Join(dlc.DownloadToc("rev1", CancellationToken.None)));
            Assert.Equal(new[] { "", "cars", "ui" }, dlc.GetTags().OrderBy(t => t));
            Assert.Equal(2, dlc.GetRequestInfos("cars").TotalFiles);

            Assert.True(Join(dlc.DownloadFiles("cars")));
            Assert.Equal("a red car", File.ReadAllText(Path.Combine(DlcPath, "cars/red.txt")));
            Assert.Equal("a blue car, longer than the red one", File.ReadAllText(Path.Combine(DlcPath, "cars/blue.txt")));
            Assert.False(File.Exists(Path.Combine(DlcPath, "ui/menu.txt")));
            // Installed files are not asked for again; the tag stays active.
            Assert.Equal(0, dlc.GetRequestInfos("cars").TotalFiles);
            Assert.Equal(new[] { "cars" }, dlc.ActiveTags);
        }
        [Fact]
        public void TagsAskedForOutOfTheArchivesOrderAreFetched()
        {
            Publish("rev1", Files);
            Assert.True(Join(dlc.DownloadToc("rev1", CancellationToken.None)));

            // The menu lies after the cars in the one archive.
            Assert.True(Join(dlc.DownloadFiles(new[] { "ui", "cars" })));
            Assert.Equal("the menu", File.ReadAllText(Path.Combine(DlcPath, "ui/menu.txt")));
            Assert.Equal("a red car", File.ReadAllText(Path.Combine(DlcPath, "cars/red.txt")));
            Assert.Equal("a blue car, longer than the red one", File.ReadAllText(Path.Combine(DlcPath, "cars/blue.txt")));
        }

        [Fact]
        public void ProgressReportsEachFileUpToTheTotals()
        {
            Publish("rev1", Files);
            var events = new List<ProgressEventData>();
            dlc.Progress += (sender, e) => events.Add(e);
            Assert.True(Join(dlc.DownloadToc("rev1", CancellationToken.None)));

            Assert.True(Join(dlc.DownloadFiles("cars")));
            GameApplication.Instance.Context.ExecuteItems();
            // One event as the archive starts, then one a file; sizes in bytes, as the TOC gives them.
            Assert.Equal(3, events.Count);
            Assert.Equal(0, events[0].DownloadedSize);
            var last = events.Last();
            Assert.Equal(new[] { "cars" }, last.Tags);
            Assert.Equal((2L, 2L, 1L), (last.DownloadedFileCount, last.TotalFileCount, last.ArchiveCount));
            Assert.Equal(last.DownloadTotalSize, last.DownloadedSize);
            Assert.Equal("a red car".Length + "a blue car, longer than the red one".Length, last.InstalledSize);
            Assert.Equal(last.InstallTotalSize, last.InstalledSize);
        }

        [Fact]
        public void FilesThatDoNotMatchTheirTocOrAreMissingAreNotInstalled()
        {
            var errors = new List<Exception>();
            dlc.DownloadError += (sender, e) => errors.Add(e.GetBaseException());
            Exception Download(string revision)
            {
                errors.Clear();
                Assert.True(Join(dlc.DownloadToc(revision, CancellationToken.None)));
                Assert.False(Join(dlc.DownloadFiles("cars")));
                Assert.False(File.Exists(Path.Combine(DlcPath, "cars/red.txt")));
                return errors.SingleOrDefault();
            }

            // A CRC other than the archive's.
            Publish("crc", Files, toc => toc["fileCRCs"][0] = (uint)toc["fileCRCs"][0] + 1);
            Assert.IsType<InvalidDataException>(Download("crc"));

            // A size larger than the archive's data.
            Publish("size", Files, toc => toc["fileOriginalSizes"][0] = 100);
            Assert.IsType<EndOfStreamException>(Download("size"));

            // A folder outside the DLC folder.
            Publish("outside", Files, toc => toc["folders"][0] = "..");
            Assert.IsType<InvalidDataException>(Download("outside"));
            Assert.False(File.Exists(Path.Combine(DlcPath, "../red.txt")));

            // An archive the server does not hold: the download fails without an error.
            Publish("missing", Files);
            File.Delete(Path.Combine(serverFolder, "missing_pack.zip"));
            Assert.Null(Download("missing"));

            // A table of contents the server does not hold.
            var tocErrors = new List<DlcComponent.TocException>();
            dlc.TocDownloadError += (sender, e) => tocErrors.Add(e);
            Assert.False(Join(dlc.DownloadToc("absent", CancellationToken.None)));
            Assert.Equal("absent", tocErrors.Single().Revision);
        }

        [Fact]
        public void ANewRevisionDeletesChangedAndRemovedFilesUntilTheyAreFetchedAgain()
        {
            Publish("rev1", Files);
            Assert.True(Join(dlc.DownloadToc("rev1", CancellationToken.None)));
            Assert.True(Join(dlc.DownloadFiles(new[] { "cars", "ui" })));

            // rev2: the blue car changed, the red one is gone, the menu is as it was.
            Publish("rev2", new[] { ("cars", "blue.txt", "a new blue car", "cars"), Files[2] });
            Assert.True(Join(dlc.DownloadToc("rev2", CancellationToken.None)));
            Assert.False(File.Exists(Path.Combine(DlcPath, "cars/red.txt")));
            Assert.False(File.Exists(Path.Combine(DlcPath, "cars/blue.txt")));
            Assert.True(File.Exists(Path.Combine(DlcPath, "cars/blue.txt.dirty")));
            Assert.Equal("the menu", File.ReadAllText(Path.Combine(DlcPath, "ui/menu.txt")));
            Assert.Equal(1, dlc.GetActiveTagsRequestInfos().TotalFiles);

            Assert.True(Join(dlc.DownloadFiles("cars")));
            Assert.Equal("a new blue car", File.ReadAllText(Path.Combine(DlcPath, "cars/blue.txt")));
            Assert.False(File.Exists(Path.Combine(DlcPath, "cars/blue.txt.dirty")));
        }

        [Fact]
        public void ReleasedTagsLoseTheirFilesAndStayReleasedAfterARestart()
        {
            Publish("rev1", Files);
            Assert.True(Join(dlc.DownloadToc("rev1", CancellationToken.None)));
            Assert.True(Join(dlc.DownloadFiles(new[] { "cars", "ui" })));

            dlc.ReleaseFiles("ui");
            Assert.False(File.Exists(Path.Combine(DlcPath, "ui/menu.txt")));
            Assert.True(File.Exists(Path.Combine(DlcPath, "cars/red.txt")));

            // The next run reads the active tags back, and the cached table of contents, which the
            // server reports unchanged, stands.
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments { Headless = true });
            var again = new World(headless: true).WorldComponents.AddComponent<DlcComponent>();
            again.DlcProvider = new ServerProvider(server.Url);
            Assert.Equal(new[] { "cars" }, again.ActiveTags);
            Assert.True(Join(again.DownloadToc("rev1", CancellationToken.None)));
            Assert.Equal(0, again.GetActiveTagsRequestInfos().TotalFiles);
        }
    }
}
