/*
 * Hosts a room's server inside this process. StartServerScene waits a configured delay, builds a
 * headless server World through AddServerScene, starts its embedded server, and then fills in the
 * room's controller address, Id and Owner from that server. AddServerScene picks the level source
 * from settings, registers the world in GameApplication.Instance.Worlds and runs InitWorld,
 * removing and disposing the world if init throws. Cancellation is checked between steps, and a
 * world built before cancellation is removed and disposed instead of being kept.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Templates;

namespace Ixtarex.Engine {
  public class EmbeddedRoom : Room {
    public World ServerScene { get; set; }

    private ClientLink Link { get; set; }

    public EmbeddedRoom(ClientLink link) {
      this.Link = link;
    }

    public async Task StartServerScene(string levelPath, CancellationToken ct) {
      // Task.Delay throws when ct is cancelled during the wait; the check below catches
      // cancellation seen just as the wait ends.
      await Task.Delay(Link.Settings.AutomatchEmbeddedDelayMS, ct);
      if(ct.IsCancellationRequested) {
        return;
      }

      ServerScene = await AddServerScene(levelPath, ct);
      // By this point the world is registered and initialised, so cancellation must undo both
      // before returning.
      if(ct.IsCancellationRequested) {
        GameApplication.Instance.Worlds.Remove(ServerScene);
        ServerScene.Dispose();
        return;
      }

      ServerScene.GetServer().StartEmbeddedServer(Link.Settings.ServerPort, Link.Settings.MaxConnections);

      // The loopback address is used because the server runs in this process; the port is the one
      // the embedded server reports.
      ControllerHost = "127.0.0.1";
      ControllerPort = ServerScene.GetServer().GetEmbededServerPort();
      // Id joins the client mode and the port; for example, mode M on port 7777 gives "M-7777".
      Id = string.Format("{0}-{1}", Link.Settings.ClientMode, ServerScene.GetServer().GetEmbededServerPort());
      Owner = Link.Settings.RoomUser;
    }

    protected async Task<World> AddServerScene(string levelPath, CancellationToken ct) {
      var scene = new World(
        isServer: true,
        isHeadless: true,
        loadColliders: true,
        sceneComponentsDefinitions: "SceneComponents.tx",
        usePhysXAssetLoader: false
      );

      scene.GetServer().ServerType = Link.Settings.ServerType;

      LevelArguments arguments;
      // With LoadFromCurrentLevel, a template named "CurrentLevel" wins over the file at
      // levelPath; otherwise the settings' InitialLevel file is loaded.
      if(Link.Settings.LoadFromCurrentLevel) {
        if(TemplateManager.Default.Templates.Any(x => x.Name == "CurrentLevel")) {
          // CurrentLevelPath is set by reflection, and the ?. skips the assignment when World has
          // no such member.
          typeof(World).GetFieldOrProperty("CurrentLevelPath", BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)?
            .SetValue(scene, levelPath);
          arguments = LevelArguments.FromTemplate(TemplateManager.Default.GetTemplate("CurrentLevel"));
        } else {
          arguments = LevelArguments.FromFile(levelPath);
        }
      } else {
        arguments = LevelArguments.FromFile(Link.Settings.InitialLevel);
        ct.ThrowIfCancellationRequested();
      }

      var p2pComponent = scene.Root.AllComponents.OfType<P2PServerComponent>().FirstOrDefault();
      // This only ever enables the P2P component; it is left as it is when AllowP2P is false or no
      // component exists.
      if(p2pComponent != null && Link.Settings.AllowP2P) {
        p2pComponent.Enabled = true;
      }

      // The world is registered globally before InitWorld; a cancelled or failed init removes it
      // from the list and disposes it.
      GameApplication.Instance.Worlds.Add(scene);

      scene.GetServer().LevelToLoad = arguments;

      try {
        await scene.GetServer().InitWorld(ct);
      } catch {
        GameApplication.Instance.Worlds.Remove(scene);
        scene.Dispose();
        throw;
      }

      return scene;
    }
  }
}
