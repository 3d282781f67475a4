/*
 * Reads a spreadsheet workbook built in memory through the engine's per-user database, then checks
 * how CRM override tables change its rows. Workbook writes a minimal SpreadsheetML package as
 * bytes, and the files dictionary holds those bytes by path. The static constructor points
 * Database.FileOpenRead at that dictionary, so every read in this class goes through it. The test
 * loads one workbook for two users and lays overrides over one user's copy. It then checks that
 * the other user's rows and databases are unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Engine.Notifications;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Its reader replaces the engine's for good: it runs apart from the game tests, which read the
    // design workbooks through the engine's reader.
    [Collection("GameApplication")]
    public class EngineDatabaseTests
    {
        /// <summary>
        /// The workbooks the tests read, by file name, in place of the game data.
        /// </summary>
        static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        /// <summary>
        /// Runs once, before the first test in the class. A name missing from files raises
        /// FileNotFoundException, so no read reaches the disk.
        /// </summary>
        static EngineDatabaseTests()
        {
            Database.FileOpenRead = name => files.TryGetValue(name, out var bytes) ? new MemoryStream(bytes) : throw new FileNotFoundException(name);
        }

        /// <summary>
        /// A workbook of one sheet per table: the first row names the fields.
        /// </summary>
        static byte[] Workbook(params (string name, object[][] rows)[] sheets)
        {
            var stream = new MemoryStream();
            // leaveOpen is true so the MemoryStream outlives the archive. The archive must be
            // disposed first, so the zip is complete before ToArray reads it.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                void Add(string path, string text)
                {
                    // Entries are written without a byte-order mark.
                    using (var writer = new StreamWriter(zip.CreateEntry(path).Open(), new UTF8Encoding(false)))
                        writer.Write(text);
                }
                const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                // The content types declare the workbook part and one worksheet part per sheet,
                // numbered from 1.
                Add("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                    + string.Concat(sheets.Select((s, i) => $"<Override PartName=\"/xl/worksheets/sheet{i + 1}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"))
                    + "</Types>");
                Add("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + $"<Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                // Sheet i is named after its table and linked by relationship id rId{i+1}. The
                // next part maps that id to worksheets/sheet{i+1}.xml.
                Add("xl/workbook.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"{rel}\"><sheets>"
                    + string.Concat(sheets.Select((s, i) => $"<sheet name=\"{s.name}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>")) + "</sheets></workbook>");
                Add("xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + string.Concat(sheets.Select((s, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>")) + "</Relationships>");
                for (int i = 0; i < sheets.Length; i++)
                {
                    var rows = sheets[i].rows.Select((row, r) => $"<row r=\"{r + 1}\">" + string.Concat(row.Select((cell, c) =>
                    {
                        // The column letter is 'A' plus the cell index, so a row can hold at most
                        // 26 cells.
                        var at = $"{(char)('A' + c)}{r + 1}";
                        switch (cell)
                        {
                            // A null cell writes no element at all.
                            case null: return "";
                            case bool b: return $"<c r=\"{at}\" t=\"b\"><v>{(b ? 1 : 0)}</v></c>";
                            // Strings are written inline and XML-escaped, so the package needs no
                            // shared-string table.
                            case string s: return $"<c r=\"{at}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(s)}</t></is></c>";
                            // Numbers are written in the invariant culture, so the decimal
                            // separator is '.' whatever the machine's culture.
                            default: return $"<c r=\"{at}\"><v>{Convert.ToString(cell, System.Globalization.CultureInfo.InvariantCulture)}</v></c>";
                        }
                    })) + "</row>");
                    Add($"xl/worksheets/sheet{i + 1}.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>"
                        + string.Concat(rows) + "</sheetData></worksheet>");
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// One Schedule table whose first row names the fields. The weekly row has no
        /// LocalizedMessageId cell.
        /// </summary>
        static byte[] NotificationsWorkbook() => Workbook(("Schedule", new[]
        {
            new object[] { "Id", "Delay", "Enabled", "LocalizedMessageId" },
            new object[] { "daily", 3600, true, "PN.Daily" },
            new object[] { "weekly", 604800, false, null },
        }));

        [Fact]
        public void PerUserDatabaseKeepsEachUsersCrmOverrides()
        {
            const string path = "Design/Notifications.xlsx";
            // The entry is set on every run, so no earlier content for this path is read.
            files[path] = NotificationsWorkbook();
            var alice = new Credential("anonymous:alice");
            var bob = new Credential("anonymous:bob");
            var aliceController = new ScheduleDataTableController();
            var bobController = new ScheduleDataTableController();
            aliceController.LoadDatabase(alice, path, "Schedule");
            bobController.LoadDatabase(bob, path, "Schedule");
            // Each controller's database is the one PerUserDatabase keeps for that credential and
            // path.
            Assert.Same(PerUserDatabase.GetDatabase(path, alice), aliceController.Database);

            // The CRM writes the user's overrides, keyed by the file name; the controller hears the
            // tables reload and takes the changed rows.
            var gameParams = JObject.Parse(@"{ ""_OverrideTables"": { ""Notifications"": { ""Schedule"": {
                ""Id@Delay"": { ""daily"": ""+60"", ""weekly"": ""*2"" }, ""Id@LocalizedMessageId"": { ""weekly"": ""PN.Week"" } } } } }");
            // "+60" adds 60 to daily's 3600, giving 3660. "*2" doubles weekly's 604800 to 1209600.
            // The plain text replaces weekly's message.
            aliceController.Database.Changer = CRMComponent.GetChanger(gameParams, path);
            Assert.True(aliceController.Table.TryGet("daily", out var daily));
            Assert.Equal(3660L, daily.Delay);
            Assert.True(aliceController.Table.TryGet("weekly", out var weekly));
            Assert.Equal(1209600L, weekly.Delay);
            Assert.Equal("PN.Week", weekly.LocalizedMessageId);

            // Overrides are laid over the file's values again, never over earlier overrides.
            aliceController.Database.Changer = CRMComponent.GetChanger(gameParams, path);
            aliceController.Table.TryGet("daily", out daily);
            Assert.Equal(3660L, daily.Delay);

            bobController.Table.TryGet("daily", out var bobsDaily);
            // Bob's database never received a changer, so his row keeps the file's 3600.
            Assert.Equal(3600L, bobsDaily.Delay);

            // Unloading works per credential: Alice's databases are gone, while Bob keeps his one.
            PerUserDatabase.UnloadDatabases(alice);
            Assert.Empty(PerUserDatabase.GetDatabases(alice));
            Assert.Single(PerUserDatabase.GetDatabases(bob));
        }
    }
}
