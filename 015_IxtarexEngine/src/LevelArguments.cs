/*
 * Describes how to load a level: the source is a template object, a stream, or a file path (by
 * default "Levels/New.level"), plus flags for camera, play, menu and resource handling. Each
 * factory sets one source and leaves every other field at its default.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.IO;
    using Ixtarex.Templates;
    using Ixtarex.Util;

    public class LevelArguments
    {
        public string TemplateFile = "Levels/New.level";
        public TObject Template = null;
        public Stream TemplateStream = null;
        public bool CreateMainCamera = true;
        public bool Play = true;
        public bool ReloadWorldComponents = false;
        public string Menu = null;
        public bool MenuVisibleInAllViews = false;
        public bool UnloadSharedResources = true;

        public static LevelArguments FromTemplate(TObject template)
        {
            if (template == null)
                throw new ArgumentException();
            return new LevelArguments() { Template = template };
        }

        public static LevelArguments FromStream(Stream stream)
        {
            return new LevelArguments() { TemplateStream = stream };
        }

        public static LevelArguments FromFile(string file)
        {
            // Checks for the file up front, so a missing level fails here with
            // FileNotFoundException rather than during loading.
            if (!TalrolinStream.Exists(file))
                throw new FileNotFoundException(file);
            return new LevelArguments() { TemplateFile = file };
        }

        public static LevelArguments FromIndex(int levelIndex)
        {
            // Resolves the index to a path through the game definition's LevelsComponent, then
            // goes through FromFile, so that file must exist.
            return FromFile(GameApplication.Instance.GameDefinition.GetComponent<LevelsComponent>().Levels[levelIndex]);
        }

        /// <summary>
        /// The fields are public and writable, so a change made to Default is seen by every user of
        /// it.
        /// </summary>
        public static readonly LevelArguments Default = new LevelArguments();
    }

    public class CustomLevelArguments
    {
        public bool FastLoad;
        public bool IgnoreExtendedNodes;
        public bool DisableUntemplatedNodes;
    }
}
