/*
 * Counts, for each track, the spline positions listed in a CSV's offRoadTracker column and shows
 * them as a heat map of colored blocks along that track's spline. ReadFile passes the file to
 * ReadCsv, which fills reportData with one list of counters per track ID, one counter per
 * precisionStep slice of the spline's 0..1 parameter. ShowReport then loads the track's spline
 * scene and samples the spline at the same step. At each sample it places a block colored and
 * stretched by that counter relative to the track's highest one. The CSV must be read before any
 * report is shown, and trackReportGenerated puts each new track on a grid of five per row.
 */
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BezierSolution;

namespace Game.Components.Gameplay.MiniGames.racing
{
    class RaceReport:Component
    {
        [FileName("All", "*.csv")]
        public string CsvFileName { get; set; } 

        [TemplateIgnore(true)]
        public Dictionary<string, string> Track_choices { get { return reportData.ToDictionary((c) => c.Key, (c) => c.Key ); } }

        /// <summary>
        /// Width of one counting slice along the spline parameter; 0.005 gives CeilInt(1 / 0.005) =
        /// 200 counters per track. ReadCsv sizes the lists with it and ShowReport samples with it,
        /// so after changing it the CSV must be read again.
        /// </summary>
        public float precisionStep = 0.005f;

        /// <summary>
        /// Maps a track ID from the CSV to its counters; bucket k covers spline parameters near k *
        /// precisionStep. It is replaced as a whole only when a new CSV has both required columns.
        /// </summary>
        private Dictionary<string, List<int>> reportData = new Dictionary<string, List<int>>();
        /// <summary>
        /// When true, each offRoadTracker entry is read as a start-end range that marks every
        /// bucket it spans; when false, only the bucket of its first number counts.
        /// </summary>
        public bool useRange { get; set; } = false;

        [Choice("Track_choices")]
        public string trackIdSelected { get; set; } = string.Empty;

        /// <summary>
        /// Number of reports laid out so far; it picks the next grid slot, and only
        /// ShowReportOfAllTracks sets it back to zero.
        /// </summary>
        public int trackReportGenerated = 0;

        [Verb]
        public void ReadFile()
        {
            // With no file name set, nothing is read and the earlier data stays.
            if (!string.IsNullOrEmpty(CsvFileName))
                ReadCsv(CsvFileName, useRange);
        }

        [Verb]
        public void ShowReportOfAllTracks()
        {
            // Starting again from slot zero and dropping the old "reports" object keeps the new
            // layout from overlapping earlier blocks.
            trackReportGenerated = 0;
            GameObject.GetChildByName("reports", false)?.Destroy();
            foreach (var track in reportData.Keys)
                ShowReport(track);
        }

        [Verb]
        public void ShowReportOfTrackSelected()
        {
            // Earlier reports are not cleared, so the selected track goes into the next free grid
            // slot beside them.
            ShowReport(trackIdSelected);
        }

        public void ShowReport(string trackId)
        {
            // All track reports hang under one child named "reports", created on first use.
            var reports = GameObject.GetChildByName("reports", false);

            if (reports == null)
                reports = GameObject.AddGameObject(null, "reports", null, null, CreateOptions.None, null);

            var report = reports;

            // A track ID missing from Tracks.Table shows nothing and takes no grid slot.
            var track = Tracks.Table.Where((t) => t.TrackID == trackId).FirstOrDefault();
            if (track != null)
            {
                string splineRelatedTx = track.SplineRelatedTx;

                // The spline scene path comes from SplineRelatedTx: the file name must contain
                // '_', and the part after the first one gets a "Spline_" prefix in the same
                // directory with forward slashes. For example, "Tracks/T_Desert.tx" becomes
                // "Tracks/Spline_Desert.tx".
                splineRelatedTx = System.IO.Path.GetFileName(splineRelatedTx).Split(new char[1] { '_' }, 2)[1];

                splineRelatedTx = $"Spline_" + splineRelatedTx;

                string textDir = System.IO.Path.GetDirectoryName(track.SplineRelatedTx);

                textDir = textDir.Replace("\\", "/");

                splineRelatedTx = textDir + $"/" + splineRelatedTx;

                {
                    var trackGo = report.AddGameObject(null, track.TrackID ?? "");

                    var splineGo = trackGo.AddGameObjectFromFile(splineRelatedTx, "SplineRelatedElements");

                    var sp = splineGo.FindComponents<SplineCreatorComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();

                    if (sp != null)
                    {
                        // The first MeshComponent found under the spline object is disabled,
                        // leaving the report blocks to be seen.
                        var meshComponent = splineGo.FindComponents<MeshComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();

                        if (meshComponent != null)
                            meshComponent.Enabled = false;

                        sp.Name = track.TrackID;

                        // If the spline cannot be generated, the track gets an empty CubeReports
                        // object but still takes a grid slot.
                        bool isGenerate = sp.GenerateSpline(true);

                        var cubeGo = trackGo.AddGameObject(null, "CubeReports");

                        if (isGenerate)
                        {
                            int index = 0;

                            // A track with no CSV rows has no key here and throws; a max of zero
                            // leaves every x at 0, so those blocks show gray.
                            var max = reportData[trackId].Max();

                            // Samples the spline at step, 2 * step and so on up to 1, and the n-th
                            // sample reads counter n. Float accumulation decides whether the last
                            // sample lands exactly on 1.
                            for (float i = precisionStep; i <= 1; i += precisionStep)
                            {
                                var pos = sp.Spline.GetPoint(i);

                                // Blocks are looked up by their parameter name before being added,
                                // and ClearParts below empties a reused mesh so the cube is not
                                // built on top of an old one.
                                var cubCG = cubeGo.GetChildByName($"{i}", false);
                                if (cubCG == null)
                                    cubCG = cubeGo.AddGameObject(null, $"{i}", pos);

                                var cubePart = cubCG;

                                var mesh = (cubePart.GetComponent<MeshComponent>() ?? cubePart.AddComponent<MeshComponent>());

                                mesh.ClearParts();

                                // x is this bucket's count over the track's highest count, so it
                                // lies in 0..1. For example, 30 hits with a maximum of 40 gives x
                                // = 0.75.
                                var x = max > 0 ? (float)reportData[trackId][index] / (float)max : 0f;

                                var colorDefault = Color32.White;
                                // Each color band blends toward its upper color only over its top
                                // rangeMix (0.125) of width. In the 0.5 to 0.9 band, xz = (x -
                                // 0.775) / 0.125, so x = 0.75 stays pure yellow and x = 0.85 gives
                                // xz = 0.6 toward red.
                                var rangeMix = 0.125f;

                                if (x > 0.9)
                                    colorDefault = Color32.Red;
                                else if (x > 0.5)
                                {
                                    var xz = x > (0.9f - rangeMix) ? (x - (0.9f - rangeMix)) / rangeMix : 0;
                                    colorDefault = Color32.Mix(Color32.Yellow, Color32.Red, xz);
                                }
                                else if (x > 0.25)
                                {
                                    var xz = x > (0.5f - rangeMix) ? (x - (0.5f - rangeMix)) / rangeMix : 0;
                                    colorDefault = Color32.Mix(Color32.Blue, Color32.Yellow, xz);
                                }
                                else if (x > 0f)
                                {
                                    var xz = x > (0.25f - rangeMix) ? (x - (0.25f - rangeMix)) / rangeMix : 0;
                                    colorDefault = Color32.Mix(Color32.White, Color32.Blue, xz);
                                }
                                else if (x == 0f)
                                    colorDefault = Color32.Gray;


                                GeometryFactory.CreateCube(mesh, new Vector3(0, 0, 0), 3, colorDefault);
                                mesh.Name = $"{x}";

                                // Length along local X grows from 1 at x = 0 to 10 at x = 1; x =
                                // 0.5 gives 5.5.
                                cubePart.LocalScale = new Vector3(x * 9 + 1, 1, 1);
                                var tangent = sp.Spline.GetTangent(i).GetNormalized();

                                // Turns the block to face along the spline's direction at i, with
                                // world up as its up.
                                var rot = Quaternion.LookRotation((Vector3)tangent, (Vector3)new Vector3(0, 1, 0));

                                cubePart.WorldRotation = rot;

                                index++;
                            }
                        }

                        // The whole track is shrunk to a tenth, and grid slots are 100 units
                        // apart.
                        trackGo.LocalScale = new Vector3(0.1f, 0.1f, 0.1f);

                        var numberByLine = 5;

                        var line = GameMath.FloorInt(trackReportGenerated / numberByLine);

                        var column = trackReportGenerated - (line * numberByLine);

                        trackGo.WorldPosition = new Vector3(column * 100, 0, line * 100);

                        trackReportGenerated++;
                    }
                }
            }
        }


        /// <summary>
        /// Reads only if the file exists and its stream opens readable; otherwise reportData is
        /// left as it was.
        /// </summary>
        private void ReadCsv(string filePath, bool useRange = true)
        {
            if (TalrolinStream.Exists(filePath))
            {
                using (var fileStream = AssetStream.OpenRead(filePath, false))
                {
                    if (fileStream.IsOpen && fileStream.CanRead)
                    {
                        using (var streamReader = new System.IO.StreamReader(fileStream))
                        {
                            string[] headers = null;
                            int trackid = -1;
                            int offroad = -1;

                            while (!streamReader.EndOfStream)
                            {
                                var line = streamReader.ReadLine();

                                if (headers == null)
                                {
                                    headers = line.Split(new char[1] { ',' });

                                    for (int i = 0; i < headers.Length; i++)
                                    {
                                        // Header names are compared after removing double quotes,
                                        // and a repeated name keeps its last column.
                                        if (headers[i].Replace("\"", "") == "racetrackID")
                                            trackid = i;

                                        if (headers[i].Replace("\"", "") == "offRoadTracker")
                                            offroad = i;
                                    }

                                    if (offroad == -1 || trackid == -1)
                                        return;

                                    // Old data is cleared only here, once both columns are known
                                    // to exist; a header missing either one returns above and
                                    // keeps the old data.
                                    reportData.Clear();
                                }
                                else
                                {
                                    var values = line.Split(new char[1] { ',' });

                                    // Rows too short to hold both columns are skipped.
                                    if (values.Length > trackid && values.Length > offroad)
                                    {
                                        var trackIdInst = values[trackid].Replace("\"", "");

                                        if (!reportData.ContainsKey(trackIdInst))
                                            reportData.Add(trackIdInst, Enumerable.Repeat(0, GameMath.CeilInt(1 / precisionStep)).ToList());

                                        // One cell can hold several entries separated by ';', and
                                        // each is counted on its own.
                                        var offRoad = values[offroad].Replace("\"", "").Split(new char[1] { ';' });

                                        foreach (var off in offRoad)
                                        {
                                            if (useRange)
                                            {

                                                var offRange = off.Split(new char[1] { '-' });
                                                // In range mode, entries without a '-' are ignored.
                                                if (!string.IsNullOrEmpty(off) && offRange.Count() > 1)
                                                {
                                                    var diff = 0f;

                                                    // A range with one side empty counts one bucket, at
                                                    // whichever side is given.
                                                    if (!(string.IsNullOrEmpty(offRange[0]) || string.IsNullOrEmpty(offRange[1])))
                                                        diff = float.Parse(offRange[1], CultureInfo.InvariantCulture) - float.Parse(offRange[0], CultureInfo.InvariantCulture);
                                                    else
                                                        diff = precisionStep;

                                                    var startText = string.IsNullOrEmpty(offRange[0]) ? offRange[1] : offRange[0];
                                                    if (string.IsNullOrEmpty(startText))
                                                        continue;
                                                    // The start bucket is the start value over
                                                    // precisionStep, rounded up, and the range covers
                                                    // CeilInt(diff / precisionStep) buckets. For
                                                    // example, "0.1-0.12" gives about bucket 20 and 4
                                                    // buckets (20 to 23), and float rounding can shift
                                                    // either number by one. Buckets past the end of the
                                                    // list are dropped by the loop bound.
                                                    var start = GameMath.CeilInt(float.Parse(startText, CultureInfo.InvariantCulture) / precisionStep);
                                                    var range = GameMath.CeilInt(diff / precisionStep);

                                                    for (int i = start; i <= start + (range - 1) && i < reportData[trackIdInst].Count; i++)
                                                        reportData[trackIdInst][i]++;
                                                }
                                            }
                                            else
                                            {
                                                var offRange = off.Split(new char[1] { '-' });

                                                if (!string.IsNullOrEmpty(off) && offRange.Count() > 0)
                                                {
                                                    // Only the part before any '-' is used, marking one
                                                    // bucket; values outside the list are ignored.
                                                    var start = GameMath.CeilInt(float.Parse(offRange[0], CultureInfo.InvariantCulture) / precisionStep);

                                                    if (start >= 0 && start < reportData[trackIdInst].Count)
                                                        reportData[trackIdInst][start]++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
