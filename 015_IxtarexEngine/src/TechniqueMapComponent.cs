/*
 * Keeps one technique map file loaded in the graphics system while the component is active, and
 * exposes the loaded module as Module. Changing FileName after creation swaps the module at once;
 * before creation the name is only stored, and OnActivate loads it.
 */
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Engine.Component("Graphics/Technique Map")]
    public class TechniqueMapComponent : Engine.Component
    {
        private string fileName;

        /// <summary>
        /// Looked up on each access; when it is null, Module stays null and removal is skipped.
        /// </summary>
        private static GraphicsSystem graphicSystem
        {
            get
            {
                return Engine.GameApplication.Instance.GetSystem<GraphicsSystem>();
            }
        }

        public override void OnActivate()
        {
            if (Created)
            {
                Module = graphicSystem?.AddTechniqueMapModule(FileName) ?? null;
            }
        }

        public override void OnDeactivate()
        {
            graphicSystem?.RemoveTechniqueMapModule(FileName);
        }

        [Util.FileName("Glitch Technique Map", "*.xml")]
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName != value)
                {
                    if (Created)
                    {
                        // Runs before fileName is overwritten, because UpdateModule removes the
                        // module by the old name.
                        UpdateModule(value);
                    }
                    fileName = value;
                }
            }
        }

        private void UpdateModule(string newFileName)
        {
            graphicSystem?.RemoveTechniqueMapModule(fileName);
            Module = graphicSystem?.AddTechniqueMapModule(newFileName) ?? null;
        }

        public TechniqueMapModule Module { get; private set; }
    }

    public static class TechniqueMapManagerxtensions
    {
        /// <returns>GetGlobalComponent<TechniqueMapManagerComponent>(world)</returns>
        public static TechniqueMapManagerComponent GetTechniqueMapManager(this World world)
        {
            return world.GetGlobalComponent<TechniqueMapManagerComponent>();
        }
    }
}
