/*
 * Runs offline race simulations that time every selected car at ten tiers on every selected track,
 * then writes the times to SimulationResult.csv. LaunchSimulation() picks one track and car by id,
 * or all of them, and the overload hands each track to Simulate on the thread pool, with at most
 * MaxThreads running at once. Simulate builds a scratch GameObject with a RaceManager, and
 * SetupSplineForSimulator loads that track's spline and calls SimulateCarSimple for each car and
 * tier, storing the times in one shared dictionary. A single one-permit SemaphoreSlim serialises
 * scene-graph edits and dictionary writes across all tasks. Once every track's ManualResetEvent is
 * set, a completion callback restores the cameras, writes the CSV and clears the running flag.
 * SimulateCar is a separate two-car stepper that records progress, time, acceleration and speed
 * samples, which getCurveStats turns into curves.
 */
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Game.Components.PlayerProfile;
using Game.Components;
using BezierSolution;
using Ixtarex.Logs;
using Game.Utils.Extensions;
using Game.Utils;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Track = Game.Data.Track;
using CarInfo = Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo;

namespace Game.Components.Gameplay.MiniGames.racing
{
    public partial class RaceSimulator : Component
    {
        /// <summary>
        /// SetupSplineForSimulator passes this to SimulateCarSimple as applyStatsAIModifier. It is
        /// false by default, so batch simulations run without it unless it is set.
        /// </summary>
        [TemplateIgnore(true)]
        public bool ApplyStatsAIModifier { get; set; } = false;

        /// <summary>
        /// Set by LaunchSimulation() and cleared only in the final completion callback, after the
        /// CSV is written. While it is true, further launches do nothing.
        /// </summary>
        private bool _simulationRunning = false;
        public bool SimulationRunning { get => _simulationRunning; }
        public RacingProgression.RacingMode RacingMode { get; set; } = RacingProgression.RacingMode.Faceoff;
        /// <summary>
        /// -1 keeps the racing mode's own lap count. Any other value overrides it in
        /// SimulateCarSimple, but a spline that is not a loop still runs exactly one lap.
        /// </summary>
        public int NbLap { get; set; } = -1;
        /// <summary>
        /// An empty id, or one that matches no track, makes the run cover every track.
        /// </summary>
        public string SplineId { get; set; } = string.Empty;
        /// <summary>
        /// An empty id, or one that matches no car, makes the run cover every car.
        /// </summary>
        public string CarId { get; set; } = string.Empty;
        /// <summary>
        /// Starts at the number of tracks and is decremented by Simulate on both the success path
        /// and the failure path.
        /// </summary>
        public int NumberTaskToFinish { get; set; } = 0;

        /// <summary>
        /// Upper bound on concurrent Simulate tasks, checked by the dispatcher loop before each
        /// launch.
        /// </summary>
        private int _maxThreads = 10;

        public int MaxThreads { get => _maxThreads; set => _maxThreads = value; }
        /// <summary>
        /// Values above 1 mean the result beat the target. For example, target 50 and end time 40
        /// give 1.25. An end time of 0 gives infinity, or NaN if the target is also 0.
        /// </summary>
        public float GetRatioWithTargetTime(float resultsEndTime, float TargetTime)
        {
            return TargetTime / resultsEndTime;
        }
        /// <summary>
        /// One CSV row per car and tier. The fixed fields come from the constructor, and
        /// TimesBySpline supplies one time per track.
        /// </summary>
        public class RaceSimulationResult
        {
            public string CarID { get; set; }
            public string RacingMode { get; set; } = string.Empty;
            public int LevelInRace { get; set; }
            public int tier { get; set; }
            public int Rank { get; set; }
            public string StatsCar { get; set; }
            public float PR_Stat { get; set; }

            /// <summary>
            /// The first track that reaches a car and tier sizes this list to NbSpline zeros. Each
            /// track then writes its own slot, so a track that produced no time leaves a 0.
            /// </summary>
            public List<float> TimesBySpline { get; set; } = new List<float>();
            public RaceSimulationResult()
            {
            }

            public RaceSimulationResult(string carID, string racingMode, int levelInRace, int tier, int rank, string statsCar, float pR_Stat)
            {
                CarID = carID;
                RacingMode = racingMode;
                LevelInRace = levelInRace;
                this.tier = tier;
                Rank = rank;
                StatsCar = statsCar;
                PR_Stat = pR_Stat;
            }

        }
        /// <summary>
        /// Builds three linear curves keyed on Item1, the total progress, from the tuple layout
        /// SimulateCar produces: acceleration from Item4, speed from Item5 and elapsed milliseconds
        /// from Item2.
        /// </summary>
        public void getCurveStats(ref List<Tuple<float, float, float, float, float>> data, out Curve accCurve, out Curve speedCurve, out Curve timeCurve)
        {
            speedCurve = new Curve();
            accCurve = new Curve();
            timeCurve = new Curve();
            foreach (var d in data)
            {
                accCurve.Add(new Vector2(d.Item1, d.Item4), CurveInterpolation.Linear);
                speedCurve.Add(new Vector2(d.Item1, d.Item5), CurveInterpolation.Linear);
                timeCurve.Add(new Vector2(d.Item1, d.Item2), CurveInterpolation.Linear);
            }
        }
        [Verb]
        public void LaunchSimulation()
        {
            if (_simulationRunning == false)
            {
                _simulationRunning = true;
                List<Track> trackList;
                // FirstOrDefault returns null when nothing matches, and null falls through to the
                // full track list.
                Track track = string.IsNullOrEmpty(SplineId) ? null : Tracks.Table.Where(t => t.TrackID == SplineId).FirstOrDefault();
                if (track != null)
                {
                    trackList = new List<Track>()
                    {
                        track
                    };
                }
                else
                {
                    // Distinct drops only duplicate entries under the table type's default
                    // equality.
                    trackList = Tracks.Table.Distinct().ToList();
                }
                Car car = string.IsNullOrEmpty(CarId) ? null : Cars.Table.Where(c => c.CarID == CarId).FirstOrDefault();
                List<Car> carList;
                if (car != null)
                {
                    carList = new List<Car>()
                    {
                        car
                    };
                }
                else
                {
                    carList = Cars.Table.ToList();
                }
                // The counter is reset here, before any task starts, so each Simulate decrement
                // applies to this run.
                NumberTaskToFinish = trackList.Count;
                LaunchSimulation(RacingMode, trackList, ref carList);
            }
        }
        /// <summary>
        /// Runs on a pool thread for one track. Whatever happens, it must set exactly one
        /// ManualResetEvent, or the dispatcher's final WaitOne loop never returns.
        /// </summary>
        public void Simulate(Track track, RacingProgression.RacingMode racingMode, ref SemaphoreSlim semaphoreSlim, ref List<ManualResetEvent> listTask, ref Dictionary<string, RaceSimulationResult> raceSimulationResults, ref int indexTask, ref List<Car> carList, int numberTask, RaceManager raceManagerModel)
        {

            // The task index is taken and incremented atomically, since several Simulate calls
            // run concurrently.
            var taskId = Interlocked.Increment(ref indexTask) - 1;
            try
            {

                // Keeps only the part after the first underscore of the file name, so
                // "Folder/Prefix_Rest" becomes "Rest" and is then rebuilt as "Folder/Spline_Rest".
                // A name with no underscore yields a one-element array, and indexing [1] throws,
                // which the catch below turns into a finished task.
                var simulatedTrackRelatedTx = System.IO.Path.GetFileName(track.SplineRelatedTx).Split(new[] { '_' }, 2)[1];
                simulatedTrackRelatedTx = "Spline_" + simulatedTrackRelatedTx;
                // Backslashes are converted so the rebuilt path uses "/" throughout. For example,
                // "Tracks\\Foo\\Circuit_A.tx" becomes "Tracks/Foo/Spline_A.tx".
                var simulatedTrackRelatedTxFolder = System.IO.Path.GetDirectoryName(track.SplineRelatedTx).Replace("\\", "/");
                simulatedTrackRelatedTx = simulatedTrackRelatedTxFolder + "/" + simulatedTrackRelatedTx;


                GameObject simulator;

                // Object creation is serialised across tasks. The .Result call blocks this pool
                // thread while it still holds the permit.
                semaphoreSlim.Wait();
                simulator = GameObject.AddGameObjectAsync(null, $"{track.TrackID}-{taskId}").Result;
                simulator.SetFlag(GameObject.FlagsType.KeepAlive, false);
                simulator.SetStatus(GameObject.StatusFlags.PersistentCreation, false);
                // Set racing mode configuration
                RaceManager raceManager = simulator.AddComponent<RaceManager>();
                // Every simulator gets its GP_Variables from the template RaceManager loaded in
                // LaunchSimulation. If that template has no RaceManager, this line throws while
                // the permit is held, and the catch below releases it.
                raceManager.GP_Variables = raceManagerModel.GP_Variables;
                semaphoreSlim.Release();

                // Must run before the spline setup, because SetupSplineForSimulator and
                // SimulateCarSimple read raceManager.RacingModeRules.
                raceManager.SetupRacingModeConfiguration(racingMode);

                // Set import for current spline
                SetupSplineForSimulator(ref track, raceManager, ref raceSimulationResults, ref semaphoreSlim, ref carList, numberTask, simulatedTrackRelatedTx);

                semaphoreSlim.Wait();
                simulator.Destroy();
                semaphoreSlim.Release();

                // taskId follows the order in which tasks started, not the track's position. Since
                // each task takes a distinct index, each event is set once.
                listTask[taskId].Set();
                NumberTaskToFinish--;
            }
            catch (Exception)
            {
                // The failure path also counts down and signals its event, so one bad track cannot
                // stall the whole run.
                NumberTaskToFinish--;
                listTask[taskId].Set();
                // The release assumes the semaphore is held when an exception occurs. An exception
                // thrown outside a Wait/Release pair finds it already free, and that release is ignored.
                try
                {
                    semaphoreSlim.Release();
                }
                catch (SemaphoreFullException)
                {
                }
            }
        }
        /// <summary>
        /// The two caller-supplied lists are read here, and the method returns as soon as the
        /// dispatcher task is started. All result handling happens in the completion callback.
        /// </summary>
        public void LaunchSimulation(RacingProgression.RacingMode racingMode, List<Track> trackList, ref List<Car> carList)
        {
            var s = DateTime.Now;
            CameraComponent maincam = World.MainCamera;
            // Enabled states are saved in the order of the non-null cameras, and the restore loop
            // walks the same list in the same order.
            var cams = World.Root.FindComponents<CameraComponent>(GameExt.FindDirection.Leaf);
            List<bool> camStates = new List<bool>();
            foreach (var cam in cams)
            {
                if (cam == null) { continue; }
                camStates.Add(cam.Enabled); cam.Enabled = false;
            }

            // The main camera is disabled separately and is re-enabled unconditionally at the end,
            // whatever its earlier state was.
            maincam.Enabled = false;
            // A one-permit semaphore that every task uses as a mutex for object creation and
            // destruction and for writes to the shared dictionary.
            var _semaphoreSlim = new SemaphoreSlim(1, 1);
            var listTask = new List<ManualResetEvent>();
            int indexTask = 0;
            Dictionary<string, RaceSimulationResult> raceSimulationResults = new Dictionary<string, RaceSimulationResult>();
            // Ref parameters cannot be captured by a lambda, so the list is copied to a local that
            // the task closure can pass by ref.
            var CarList = carList;
            // Passed to each Simulate as NbSpline. It fixes the length of every TimesBySpline list
            // and, when it is 1, selects slot 0.
            var numberOfTack = trackList.Count;
            int remainingTaskToExecute = trackList.Count;
            int numberTaskLaunched = 0;
            int usedThreads = 0;
            // The circuit template is loaded only to borrow the GP_Variables of its RaceManager.
            // CanSave is set to false on it.
            var tempGo = GameObject.AddGameObjectFromFile("Scenes/templates/RacingCircuit.tx");
            RaceManager raceManagerModel = tempGo.FindComponents<RaceManager>(GameExt.FindDirection.Leaf).FirstOrDefault();
            tempGo.CanSave = false;
            // Every event exists before dispatch begins, so listTask[taskId] is valid for any
            // task.
            foreach (var task in trackList)
            {
                listTask.Add(new ManualResetEvent(false));
            }
            // The dispatcher loop busy-spins until every track has been handed out, starting at
            // most _maxThreads simulations at a time. usedThreads is decremented atomically from
            // completion callbacks on other threads.
            Task.Run(() =>
            {
                // numberTaskLaunched is only touched on this dispatcher thread. The loop spins
                // without waiting while all slots are busy.
                while (numberTaskLaunched < trackList.Count)
                {
                    if (Volatile.Read(ref usedThreads) < _maxThreads)
                    {
                        Interlocked.Increment(ref usedThreads);
                        // The track is captured in a local before the index advances, so the inner
                        // closure keeps this track rather than the shared counter.
                        var currentTrack = trackList[numberTaskLaunched];
                        numberTaskLaunched++;
                        Task.Run(() =>
                        {
                            Simulate(currentTrack, racingMode, ref _semaphoreSlim, ref listTask, ref raceSimulationResults, ref indexTask, ref CarList, numberOfTack, raceManagerModel);
                        }).GetAwaiter().OnCompleted(() =>
                        {
                            Interlocked.Decrement(ref usedThreads);
                            Interlocked.Decrement(ref remainingTaskToExecute);
                        });
                    }

                }
                // The outer task ends only after every track has signalled, which triggers the
                // cleanup and CSV step below.
                foreach (var manualResetEvent in listTask)
                {
                    manualResetEvent?.WaitOne();
                }
            }).GetAwaiter().OnCompleted(() =>
            {
                // Handle the completion of the last task here with the result of race simulation
                foreach (var manualResetEvent in listTask)
                {
                    manualResetEvent?.Close();
                    manualResetEvent?.Dispose();
                }
                // Disposed only after all Simulate calls have signalled, since they all share this
                // semaphore.
                _semaphoreSlim.Dispose();
                listTask.Clear();
                int camStateIndex = 0;
                foreach (var cam in cams)
                {
                    // Nulls are skipped so that the index stays aligned with camStates, which was
                    // also built without nulls.
                    if (cam == null || camStateIndex >= camStates.Count) { continue; }
                    else { cam.Enabled = camStates[camStateIndex]; camStateIndex++; }
                }
                maincam.Enabled = true;
                // Row order follows the dictionary's enumeration order.
                var lst = raceSimulationResults.Select(e => e.Value).ToList();
                List<string> fieldsToShow = new List<string>()
                {
                    "CarID", "RacingMode", "LevelInRace","tier","Rank", "StatsCar", "PR_Stat"
                };
                // After the seven fixed fields, one column name is appended per track, in list
                // order.
                foreach (var fileName in trackList)
                {
                    fieldsToShow.Add(fileName.Id);
                }
                FileStore.ToCSV<RaceSimulationResult>(lst, "SimulationResult.csv", true, fieldsToShow);
                // Cleared last, so a new launch can only start after the CSV has been written.
                _simulationRunning = false;
            });
        }
        /// <summary>
        /// Loads and generates one track's spline under the given RaceManager, then times every car
        /// in carList at tiers 0 to 9 on it.
        /// </summary>
        public void SetupSplineForSimulator(ref Track track, RaceManager raceManager, ref Dictionary<string, RaceSimulationResult> raceSimulationResults, ref SemaphoreSlim semaphoreSlim, ref List<Car> carList, int NbSpline, string overrideSplinePath = "")
        {
            var s = DateTime.Now;
            // Simulate always passes the rebuilt "Spline_" path. The track's own SplineRelatedTx
            // is used only when no override is given.
            string splineRelatedTxToUse = string.IsNullOrEmpty(overrideSplinePath) ? track.SplineRelatedTx : overrideSplinePath;
            semaphoreSlim.Wait();
            // Loading and generating the spline share one semaphore hold. If the file has no
            // SplineCreatorComponent, gp_spline is null and the exception leaves the permit held
            // for Simulate's catch to release.
            GameObject splineObjects = raceManager.GameObject.AddGameObjectFromFileAsync(splineRelatedTxToUse, "SplineRelatedElements").Result;
            var allSplineElements = splineObjects.FindComponents<SplineCreatorComponent>(GameExt.FindDirection.Leaf);
            SplineCreatorComponent gp_spline = allSplineElements.FirstOrDefault();
            gp_spline.Name = track.TrackID;
            raceManager.SplineCreatorComponent = gp_spline;
            bool success = gp_spline.GenerateSpline(true);
            semaphoreSlim.Release();
            // When generation fails, no times are recorded for this track.
            if (success)
            {
                raceManager.LengthSpline = gp_spline.Spline.Length;
                // The speed bounds come from the whole Cars table, not carList, so filtering by
                // CarId does not change them.
                raceManager.BestSpeedKmH = Cars.Table.Max(c => c.TopSpeed);
                raceManager.WorstSpeedKmH = Cars.Table.Min(c => c.TopSpeed);
                for (int i = 0; i < carList.Count; i++)
                {
                    var currentCar = carList[i];
                    for (int j = 0; j < 10; j++)
                    {
                        int tier = j;
                        // Each pair of tiers shares a rank. Tiers 0 and 1 give MinRank, tiers 2
                        // and 3 give MinRank+1, and so on up to tier 9, which gives MinRank+4.
                        int rank = currentCar.MinRank + (int)GameMath.Ceil(j / 2.0f + 0.5f) - 1;
                        CarInfo refCarInfo = new CarInfo(null, currentCar, true);
                        CarStats refCarStats = refCarInfo.Data.CalcStats(rank, tier, 0);
                        refCarInfo.Stats = refCarStats;
                        var time = SimulateCarSimple(refCarInfo, ref semaphoreSlim, raceManager.RacingModeRules, gp_spline, raceManager, 0, ApplyStatsAIModifier);
                        // Because the tier is a single digit, keys for different car ids always
                        // differ in length or in the id part, so two cars never share a key.
                        var simulationResult = carList[i].CarID + j.ToString();
                        semaphoreSlim.Wait();
                        try
                        {
                            // The first track to reach this car and tier creates the row. Later
                            // tracks only fill in their own time slot.
                            if (!raceSimulationResults.ContainsKey(simulationResult))
                            {

                                raceSimulationResults.Add(simulationResult, new RaceSimulationResult(carList[i].CarID, raceManager.RacingModeRules.racingMode.ToString(), j + 1, tier, rank, refCarStats.ToString(), refCarStats.ToPowerRating(null)));
                                raceSimulationResults[simulationResult].TimesBySpline.AddRange(Enumerable.Repeat<float>(0, NbSpline));
                            }
                            // A single-track run writes slot 0, and other runs write slot
                            // track.Index. An index outside the list throws, and the catch
                            // releases the permit and skips that time.
                            raceSimulationResults[simulationResult].TimesBySpline[NbSpline == 1 ? 0 : track.Index] = time;
                        }
                        catch (Exception)
                        {
                            semaphoreSlim.Release();
                            continue;
                        }
                        semaphoreSlim.Release();
                    }
                }
                semaphoreSlim.Wait();
                // The loaded spline elements are removed under the semaphore before the caller
                // destroys the simulator object.
                splineObjects.Destroy();
                semaphoreSlim.Release();
            }

        }
        /// <summary>
        /// Steps a reference car, at grid index 0, and a player car, at index nbCars-1, in lockstep
        /// with a fixed 0.05 step. A sample is recorded each time a car's total progress has
        /// advanced by collectDistance since its last sample.
        /// </summary>
        public void SimulateCar(CarInfo refCarInfo, CarInfo playerCarInfo, out List<Tuple<float, float, float, float, float>> refCarResult, out List<Tuple<float, float, float, float, float>> playerResult, RacingModeRules racingModeRules, SplineCreatorComponent splineCreator, RaceManager raceManager, float startProgress, out float bestPossibleTime, float collectDistance = 0.01f, bool applyStatsAIModifier = true)
        {
            refCarResult = new List<Tuple<float, float, float, float, float>>();
            playerResult = new List<Tuple<float, float, float, float, float>>();
            GameObject game0 = this.GameObject.AddGameObject(null);
            GameObject go0 = game0.AddGameObject(null, "CarRot");
            var refCarController = game0.AddComponent(racingModeRules.typeOfCar) as CarControllerBase;
            CarStats refCarStats = refCarInfo.Stats;
            int refIndex = 0;
            // A spline that is not a loop forces one lap. The new value stays on raceManager after
            // the call.
            raceManager.RacingModeRules.nbLap = splineCreator.IsALoopSpline ? raceManager.RacingModeRules.nbLap : 1;
            raceManager.UpdateCarStatsForRacingMode(ref refCarController, ref refCarStats, ref refCarInfo, -1, startProgress, refIndex, applyStatsAIModifier, false, true, CarControllerBase.TravelMode.Loop);
            GameObject refVisual = go0.AddGameObject(null, "CarModel");

            refCarController.SplineMiddle = splineCreator.Spline;
            refCarController.Init(raceManager, refCarInfo, refIndex);
            refCarController.ComputeStats();

            GameObject game1 = this.GameObject.AddGameObject(null);
            GameObject go1 = game1.AddGameObject(null, "CarRot");
            var playerCarController = game1.AddComponent(racingModeRules.typeOfCar) as CarControllerBase;
            CarStats playerStats = playerCarInfo.Stats;
            int playerIndex = racingModeRules.nbCars - 1;
            // The player car never gets the AI stats modifier, whatever applyStatsAIModifier says.
            raceManager.UpdateCarStatsForRacingMode(ref playerCarController, ref playerStats, ref playerCarInfo, -1, startProgress, playerIndex, false, false, true, CarControllerBase.TravelMode.Loop);
            GameObject playerVisual = go1.AddGameObject(null, "CarModel");

            playerCarController.SplineMiddle = splineCreator.Spline;
            playerCarController.Init(raceManager, playerCarInfo, playerIndex);
            playerCarController.ComputeStats();

            float refCarLastProgress = 0;
            float playerCarLastProgress = 0;
            float refAccLast = 0;
            float refSpeedLast = 0;
            float playerAccLast = 0;
            float playerSpeedLast = 0;
            bestPossibleTime = 0;

            // Once one car has stopped, it is no longer stepped while the other car keeps running.
            while (!(refCarController.CarStopped && playerCarController.CarStopped))
            {
                if (!refCarController.CarStopped)
                {
                    refCarController.OnUpdateMove(0.05f);
                    refCarController.OnConstantUpdate();
                    if (refCarController.CurrentTotalProgress - refCarLastProgress >= collectDistance)
                    {
                        // An acceleration of exactly 0 is replaced by the previous step's raw
                        // acceleration, which the line after this block refreshes every step.
                        refCarResult.Add(new Tuple<float, float, float, float, float>(refCarController.CurrentTotalProgress, refCarController.TotalTimeInMilliseconds + refCarController.TimeInMilliseconds, refCarController.CurrentProg, refCarController.CarRMPEngine.Acceleration == 0 ? refAccLast : refCarController.CarRMPEngine.Acceleration, refCarController.Speed));
                        refCarLastProgress = refCarController.CurrentTotalProgress;
                        refAccLast = refCarController.CarRMPEngine.Acceleration;
                        refSpeedLast = refCarController.Speed;
                    }
                    refAccLast = refCarController.CarRMPEngine.Acceleration;
                }
                if (!playerCarController.CarStopped)
                {
                    playerCarController.OnUpdateMove(0.05f);
                    playerCarController.OnConstantUpdate();
                    if (playerCarController.CurrentTotalProgress - playerCarLastProgress >= collectDistance)
                    {
                        playerResult.Add(new Tuple<float, float, float, float, float>(playerCarController.CurrentTotalProgress, playerCarController.TotalTimeInMilliseconds + playerCarController.TimeInMilliseconds, playerCarController.CurrentProg, playerCarController.CarRMPEngine.Acceleration == 0 ? playerAccLast : playerCarController.CarRMPEngine.Acceleration, playerCarController.Speed));
                        playerCarLastProgress = playerCarController.CurrentTotalProgress;
                        playerAccLast = playerCarController.CarRMPEngine.Acceleration;
                        playerSpeedLast = playerCarController.Speed;
                    }
                    playerAccLast = playerCarController.CarRMPEngine.Acceleration;
                }

            }
            // Only the player car's finish time is reported as bestPossibleTime.
            bestPossibleTime = playerCarController.TotalTimeInMilliseconds + playerCarController.TimeInMilliseconds;
            // Ajouter dernier point final
            refCarResult.Add(new Tuple<float, float, float, float, float>(refCarController.CurrentTotalProgress, refCarController.TotalTimeInMilliseconds + refCarController.TimeInMilliseconds, refCarController.CurrentProg, refAccLast, refSpeedLast));
            playerResult.Add(new Tuple<float, float, float, float, float>(playerCarController.CurrentTotalProgress, playerCarController.TotalTimeInMilliseconds + playerCarController.TimeInMilliseconds, playerCarController.CurrentProg, playerAccLast, playerSpeedLast));
        }
        /// <summary>
        /// Runs one car around the spline with a fixed 0.05 step until it stops, and returns its
        /// finish time in milliseconds.
        /// </summary>
        public float SimulateCarSimple(CarInfo carInfo, ref SemaphoreSlim semaphoreSlim, RacingModeRules racingModeRules, SplineCreatorComponent splineCreator, RaceManager raceManager, float startProgress, bool applyStatsAIModifier = true)
        {
            // The lap count is cached so it can be restored afterwards, which leaves the shared
            // RacingModeRules as configured for the next car timed on the same RaceManager.
            int cacheNbLap = raceManager.RacingModeRules.nbLap;
            semaphoreSlim.Wait();

            GameObject game = raceManager.GameObject.AddGameObject(null, $"car-T{carInfo.Tier}R{carInfo.Rank}-{splineCreator.Name}");
            GameObject go = game.AddGameObject(null, "CarRot");
            var carController = game.AddComponent(racingModeRules.typeOfCar) as CarControllerBase;
            GameObject visual = go.AddGameObject(null, "CarModel");
            semaphoreSlim.Release();


            CarStats carStats = carInfo.Stats;
            int index = 0;
            // For example, NbLap 3 gives 3 laps on a loop spline but 1 lap on a spline that is not
            // a loop. NbLap -1 keeps the mode's count.
            raceManager.RacingModeRules.nbLap = NbLap != -1 ? NbLap : raceManager.RacingModeRules.nbLap;
            raceManager.RacingModeRules.nbLap = splineCreator.IsALoopSpline ? raceManager.RacingModeRules.nbLap : 1;
            raceManager.UpdateCarStatsForRacingMode(ref carController, ref carStats, ref carInfo, -1, startProgress, index, applyStatsAIModifier, false, true, CarControllerBase.TravelMode.Loop);
            carController.SplineMiddle = splineCreator.Spline;
            carController.Init(raceManager, carInfo, index);
            carController.ComputeStats();
            while (!carController.CarStopped)
            {
                carController.OnUpdateMove(0.05f);
                carController.OnConstantUpdate();
            }
            raceManager.RacingModeRules.nbLap = cacheNbLap;
            // Uses the same sum of total and current milliseconds that SimulateCar records in its
            // samples.
            float bestPossibleTime = carController.TotalTimeInMilliseconds + carController.TimeInMilliseconds;
            semaphoreSlim.Wait();
            // The car object is disabled and destroyed under the semaphore, like every other
            // scene-graph change made by these tasks.
            game.SetEnabled(false);
            game.Destroy();
            semaphoreSlim.Release();
            return bestPossibleTime;
        }
    }
}
