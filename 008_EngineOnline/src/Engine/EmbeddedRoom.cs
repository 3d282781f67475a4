/*
 * Hosts the game server in-process as a room. After a configured delay, it builds a server World,
 * loads a level into it and initialises it. It then starts the embedded server and points the
 * room's controller host and port at that local server. A world that is cancelled or fails during
 * setup is removed from the application's world list and disposed.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.Engine {
    public class EmbeddedRoom : EngineOnline.OnlinePlatform.Room {
        public World ServerScene { get; set; }

        private ClientLink Link { get; set; }

        public EmbeddedRoom(ClientLink link) {
            Link = link;
        }

        /// <summary>
        /// Cancellation during the delay throws from Task.Delay, while cancellation noticed after
        /// it returns silently with ServerScene left unset or torn down. The Id joins the client
        /// mode and the embedded port, so mode "M" on port 7000 gives "M-7000".
        /// </summary>
        public async Task StartServerScene(string levelPath, CancellationToken ct) {
            await Task.Delay(Link.Settings.AutomatchEmbeddedDelayMS, ct);
            if (ct.IsCancellationRequested) {
                return;
            }
            ServerScene = await AddServerScene(levelPath, ct);
            if (ct.IsCancellationRequested) {
                // The scene was already added to the application's worlds by AddServerScene, so it
                // must be removed as well as disposed.
                GameApplication.Instance.Worlds.Remove(ServerScene);
                ServerScene.Dispose();
                return;
            }
            ServerScene.GetServer_Atlas().StartEmbeddedServer(Link.Settings.ServerPort, Link.Settings.MaxConnections);
            ControllerHost = "127.0.0.1";
            ControllerPort = ServerScene.GetServer_Atlas().GetEmbededServerPort();
            Id = string.Format("{0}-{1}", Link.Settings.ClientMode, ServerScene.GetServer_Atlas().GetEmbededServerPort());
            Owner = Link.Settings.RoomUser;
        }

        /// <summary>
        /// Level choice: with LoadFromCurrentLevel set and a "CurrentLevel" template present,
        /// levelPath is written to World's CurrentLevelPath through reflection, when that member
        /// exists, and the level comes from the template. Without the template it loads levelPath
        /// from file, and without LoadFromCurrentLevel it loads the InitialLevel setting.
        /// </summary>
        protected async Task<World> AddServerScene(string levelPath, CancellationToken ct) {
            var serverScene = new World(true, true, true);
            serverScene.GetServer_Atlas().ServerType = Link.Settings.ServerType;
            LevelArguments level;
            if (Link.Settings.LoadFromCurrentLevel) {
                if (TemplateManager.Default.Templates.Any(x => x.Name == "CurrentLevel")) {
                    var prop = MoreReflection.GetFieldOrProperty(typeof(World), "CurrentLevelPath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                    prop?.SetValue(serverScene, levelPath);

                    var template = TemplateManager.Default.GetTemplate("CurrentLevel");
                    level = LevelArguments.FromTemplate(template);
                } else {
                    level = LevelArguments.FromFile(levelPath);
                }
            } else {
                level = LevelArguments.FromFile(Link.Settings.InitialLevel);
                ct.ThrowIfCancellationRequested();
            }
            // Added to the world list before initialisation; if InitWorld throws, the world is
            // removed and disposed and the exception is rethrown unchanged.
            GameApplication.Instance.Worlds.Add(serverScene);
            serverScene.GetServer_Atlas().LevelToLoad = level;
            try {
                await serverScene.GetServer_Atlas().InitWorld(ct);
            } catch {
                GameApplication.Instance.Worlds.Remove(serverScene);
                serverScene.Dispose();
                throw;
            }
            return serverScene;
        }
    }
}
