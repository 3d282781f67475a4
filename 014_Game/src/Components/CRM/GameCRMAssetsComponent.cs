/*
 * Downloads CRM assets into a cache subdirectory and tracks each one as an IrisAsset in a list
 * shared by all component instances. FetchAsset reports a finished or failed asset at once, or
 * waits on one already fetching. Otherwise it loads the asset through GetAsset, which reads the
 * cached copy (optionally checking its SHA-256 against the server's hash) or downloads and caches
 * it. A new IrisAsset starts its own unvalidated fetch, and OnAssetFetched sets its state, raises
 * its events and drains its queued callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.CRM
{
    [Component("Game Specific/Online/Crm")]
    public class GameCRMAssetsComponent : Component, IFastAccess
    {
        public string Subdirectory { get; set; } = "CRM";
		/// <summary>
		/// Static, so every instance sees the same assets; lookups match by AssetName and take the
		/// first hit.
		/// </summary>
		private static List<IrisAsset> _assets = new List<IrisAsset>();

        protected override void OnCreate()
        {
            base.OnCreate();

            // CreateDirectory also creates a missing cache root and does nothing when the folder
            // exists.
            if (!string.IsNullOrEmpty(Subdirectory)) {
                Directory.CreateDirectory(System.IO.Path.Combine(TalrolinStream.CachePath, Subdirectory));
			}
            else if (!Directory.Exists(TalrolinStream.CachePath)) {
                Directory.CreateDirectory(TalrolinStream.CachePath);
            }
        }

        /// <summary>
        /// Relative to the cache root, e.g. "CRM" and "banner.png" give "CRM/banner.png"; with an
        /// empty Subdirectory it is the asset name alone.
        /// </summary>
        public string GetAssetPath(string assetName)
        {
            return System.IO.Path.Combine(Subdirectory, assetName);
        }

        private async Task<byte[]> RetrieveRemoteAsset(string assetName, Session session, CancellationToken ct)
        {
			var data = await session.GetService<AssetsService>().GetAsset(assetName, null, ct);
            ct.ThrowIfCancellationRequested();

            // A null download writes nothing, and data is returned even when the cache stream
            // could not be opened for writing.
            if (data != null) {
                using (var stream = CacheStream.OpenWrite(GetAssetPath(assetName))) {
                    if (stream.IsOpen && stream.CanWrite) {
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Returns cached bytes when the file exists and validation is off or the hashes match;
        /// otherwise it downloads.
        /// </summary>
        private async Task<byte[]> GetAsset(string assetName, Session session, CancellationToken ct, bool validateHash)
        {
            var assetPath = GetAssetPath(assetName);

            // Error: We do not have this asset on the device, we download it
            if (!CacheStream.Exists(assetPath)) {
                Log.Info($"[CRM] Asset does not exist on device. Retrieving it remotely." );
                return await RetrieveRemoteAsset(assetName, session, ct);
			}

            if (validateHash) {
                // We have found the asset on the device. We need to validate the asset's hash
                using (var stream = CacheStream.OpenRead(assetPath)) {
                    using (var sha256 = new SHA256Managed()) {
                        var hashLocal	   = sha256.ComputeHash(stream);
                        // Hex form for comparison: bytes 0xAB 0x01 give "AB-01", then "ab01".
                        var hashLocalStr   = BitConverter.ToString(hashLocal).Replace("-", "").ToLower();

                        var hashRemote     = await session.GetService<AssetsService>().GetAssetMetadata(assetName, "hash", ct);
                        ct.ThrowIfCancellationRequested();

                        var hashRemoteJson = Json.LoadObject(hashRemote);
                        // The "hash" field of the JSON metadata is compared ordinally and
                        // case-sensitively, so only a lowercase hex value matches.
                        var hashRemoteStr  = hashRemoteJson["hash"].ToString();

                        // Success: hash_local == hash_remote
                        if (hashRemoteStr == hashLocalStr)
                        {
                            Log.Info($"[CRM] Asset found on device is up to date");
                            return CacheStream.ReadAllBytes(assetPath);
                        }

                        // Error: hash_local != hash_remote > we download the remote asset
                        Log.Info($"[CRM] Found hash mismatch for asset");
                    }
                }

                Log.Info($"[CRM] Retrieving remote asset");
                return await RetrieveRemoteAsset(assetName, session, ct);
            }

            Log.Info($"[CRM] Asset found on device. We don't validate the hash.");
            return CacheStream.ReadAllBytes(assetPath);
        }

        /// <summary>
        /// Starts a fetch if none was attempted, then completes when the asset raises its
        /// downloaded (true) or error (false) event.
        /// </summary>
        private async Task<bool> WaitAssetDownloading(IrisAsset asset, Action<bool, IrisAsset> callback)
        {
            if (asset.State == IrisAsset.EAssetState.Unknow)
                asset.RetryDownload(this);

            var waitResult = new TaskCompletionSource<bool>();
            asset.OnAssetDownloaded += (sender, e) => waitResult.SetResult(true);
            asset.OnAssetError += (sender, e) => waitResult.SetResult(false);
            await waitResult.Task;

            callback?.Invoke(waitResult.Task.Result, asset);
            return waitResult.Task.Result;
        }

        public async Task<bool> FetchAsset(string assetName, Action<bool, IrisAsset> callback)
        {
            var asset = _assets.Where(a => a.AssetName == assetName).FirstOrDefault();

            // Error: asset was never downloaded
            if (asset == null)
            {
                // The constructor already starts an unvalidated fetch that adds the asset to
                // _assets. The call below then finds it Fetching and waits, or reports the result
                // if that fetch already finished.
                asset = new IrisAsset(this, assetName);
                return await FetchAsset(asset, callback);
            }

            // Error: asset is already fetching or downloaded
            return await FetchAsset(asset, callback);
        }

        public async Task<bool> FetchAsset(IrisAsset asset, Action<bool, IrisAsset> callback, bool validateHash = true)
        {
            // The callback gets false with a null asset before the exception is thrown.
            if (asset == null){
                callback?.Invoke(false, asset);
                throw new InvalidOperationException("FetchAsset: IrisAsset shoudn't be null");
            }

            if (!_assets.Contains(asset)) {
                _assets.Add(asset);
            }

            // Only an Unknow asset reaches the load below; Downloaded and Error are answered from
            // state, and Fetching waits for the running fetch.
            if (asset != null && asset.State != IrisAsset.EAssetState.Unknow)
            {
                switch (asset.State)
                {
                    case IrisAsset.EAssetState.Downloaded:
                        Log.Info($"[CRM] Asset already downloaded");
                        callback?.Invoke(true, asset);
                        return true;
                    case IrisAsset.EAssetState.Fetching:
                        Log.Info($"[CRM] Asset already fetching");
                        return await WaitAssetDownloading(asset, callback);
                    case IrisAsset.EAssetState.Error:
                        Log.Info($"[CRM] Asset fetched with error");
                        callback?.Invoke(false, asset);
                        return false;
                    default:
                        break;
                }
            }

            // We get the asset either locally or remotely
            var session = World.GetProfile<PlayerProfileComponent>()?.Session;
            // Without a player session nothing is loaded, and the result depends only on whether a
            // cached file already exists.
            if (session != null) {
                try {
                    // The returned bytes are not used; success is decided by the cache-file check
                    // after this block.
                    byte[] b = await GetAsset(asset.AssetName, World.GetProfile<PlayerProfileComponent>()?.Session, World.CancellationToken, validateHash);
                }
                catch {
                    callback?.Invoke(false, asset);
                    throw;
                }
            }

            // Error: we did not find the asset
            var success = CacheStream.Exists(GetAssetPath(asset.AssetName));
            callback?.Invoke(success, asset);
            return success;
        }
    }

    /// <summary>
    /// Tracks one named asset through Unknow, Fetching, Downloaded or Error and passes the outcome
    /// to its events and queued callbacks.
    /// </summary>
    public class IrisAsset
    {
        public event EventHandler OnAssetDownloaded;
        public event EventHandler OnAssetError;

        public string AssetPath 										{ get; private set; } = string.Empty;
        public string AssetName 										{ get; private set; } = string.Empty;

        public enum EAssetState { Unknow, Fetching, Downloaded, Error };
        public bool IsDone => State == EAssetState.Downloaded;
        public EAssetState State 										{ get; private set; } = EAssetState.Unknow;

        private List<Action<bool, IrisAsset>> _callbacks = null;

        /// <summary>
        /// The callback is registered while State is still Unknow, so it is queued rather than run.
        /// </summary>
        public IrisAsset(GameCRMAssetsComponent downloader, string assetName, Action<bool, IrisAsset> callback = null)
        {
            RegisterCallback(callback);
            this.AssetName = assetName;
            this.RetryDownload(downloader);
        }

        ~IrisAsset()
        {
            this._callbacks = null;
        }

        public void RetryDownload(GameCRMAssetsComponent downloader)
        {
            // Starts a fetch only from Unknow or Error and only with a downloader; calls while
            // Fetching or Downloaded are ignored.
            if (downloader != null && State != IrisAsset.EAssetState.Fetching && State != IrisAsset.EAssetState.Downloaded)
            {
                AssetPath = System.IO.Path.Combine(TalrolinStream.CachePath, downloader?.GetAssetPath(AssetName));
                (downloader?.FetchAsset(this, OnAssetFetched, false)).FireAndForgetTask();
                // Runs after FetchAsset's synchronous part, so a fetch that already set Downloaded
                // or Error keeps it; only Unknow becomes Fetching.
                State = State == IrisAsset.EAssetState.Unknow ? IrisAsset.EAssetState.Fetching : State;
            }
        }

        private void OnAssetFetched(bool success, IrisAsset asset)
        {
            if (success) {
                State = EAssetState.Downloaded;
                OnAssetDownloaded?.Invoke(this, EventArgs.Empty);
            }
            else {
                State = EAssetState.Error;
                OnAssetError?.Invoke(this, EventArgs.Empty);
            }

            if (_callbacks != null) {
                // Iterates a copy and then clears, so each queued callback runs once; callbacks
                // registered during these calls run at once because State is final.
                foreach (var f in _callbacks.ToList()) {
                    f?.Invoke(success, this);
                }
                _callbacks?.Clear();
            }
        }

        public void RegisterCallback(Action<bool, IrisAsset> callback)
        {
            if (callback != null) {
                // A finished asset answers at once (true for Downloaded, false for Error);
                // otherwise the callback is queued once, skipping an equal delegate.
                if (this.IsDone == true || State == EAssetState.Error) {
                    callback?.Invoke(this.IsDone, this);
                }
                else {
                    this._callbacks = this._callbacks ?? new List<Action<bool, IrisAsset>>();
                    if (!this._callbacks.Contains(callback)) {
                        this._callbacks.Add(callback);
                    }
                }
            }
        }
    }
}
