/*
 * Reads JSON files that pair game object paths with animation file names. It adds those file names
 * to an AnimationBinderComponent on each matching object, creating the binder when the object has
 * none. Missing files are logged as errors and skipped, empty entries are ignored, and paths that
 * resolve to no object are passed over.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine {
/// <summary>
/// This component should be used for all gameobjects in the a GameObject hierarchy
/// that have to be animated.
/// </summary>
[Component("Animation/Animation Map", false)]
public class AnimationMapComponent : Component
{
    /// <summary>
    /// Animation archive.
    /// </summary>
    [FileName("JSON Files (*.json)", "*.json")]
    public List<string> Filenames { get; set; }

    [Verb]
    public void CreateAnimationBinder()
    {
        if (Filenames.Count == 0)
        {
            return;
        }

        List<AnimMapping> mappings = new List<AnimMapping>();

        foreach (var path in Filenames)
        {
            if (!string.IsNullOrEmpty(path))
            {
                string fullpath = GameApplication.GetAbsolutePath(path);
                bool success = File.Exists(fullpath);
                if (success)
                {
                    mappings.AddRange(Load(fullpath));
                }
                
                Log.ErrorWhen(!success, $"Can't load \"{path}\"", "AnimationComponent");
            }
        }

        // Grouping means each object is looked up once. For example, the pairs ["Root/Arm","a"]
        // and ["Root/Arm","b"] give one lookup that adds both names. Union keeps the names the
        // binder already had and drops duplicates.
        foreach (var item in mappings.GroupBy((pair) => pair.GameObjectPath))
        {
            GameObject go = World.Root.FindObject(item.Key);
            if (go != null)
            {
                var binder = go.GetComponent<AnimationBinderComponent>() ?? go.AddComponent<AnimationBinderComponent>();
                binder.Filenames = binder.Filenames.Union(item.Select(x => x.AnimFilename)).ToList();
                binder.GenerateUniqueID = true;
                binder.SetTemplateOverride("Filenames", true);
                binder.SetTemplateOverride("GenerateUniqueID", true);
            }
        }
    }

    private struct AnimMapping
    {
        public string GameObjectPath;
        public string AnimFilename;
    }

    private IEnumerable<AnimMapping> Load(string path)
    {
        using (StreamReader reader = new StreamReader(path.ReadAsStream()))
        {
            using (var jreader = new JsonTextReader(reader))
            {
                // The root must be an array of pairs, where index 0 is the object path and index 1
                // the file name. The whole array is read before the readers close, and the
                // caller's AddRange then runs the projection.
                return (JsonSerializer.Create().Deserialize(jreader) as JArray)
                    .Select(pair => new AnimMapping { GameObjectPath = (string)pair[0], AnimFilename = (string)pair[1] });
            }
        }
    }
}
}
