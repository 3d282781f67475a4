/*
 * Registers cinematic support with the template system: OnCreate adds a cinematic converter and
 * two type resolvers over this assembly, one per namespace. An isInit flag makes repeated OnCreate
 * calls do nothing until OnDestroy clears it, after which the next OnCreate registers everything
 * again. OnUpdate has no work.
 */
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using System.Reflection;

namespace Ixtarex.Cinematic.Player
{
    public class CinematicPlayerDll
    {
    }

    [DependsOn(typeof(TemplateSystem))]
    public class CinematicsSystem : ISystem
    {
        private bool isInit = false;

        public void OnCreate()
        {
            // Without this guard a second OnCreate would add the converter and both resolvers to
            // TemplateActivator again.
            if (isInit)
                return;

            //Add cinematic converter
            TemplateActivator.AddConverter(new Ixtarex.Engine.Templates.CinematicConverter());

            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            TemplateActivator.AddTypeResolver(new DefaultTemplateTypeResolver(thisAssembly, "Ixtarex.Cinematic.Player"));
            TemplateActivator.AddTypeResolver(new DefaultTemplateTypeResolver(thisAssembly, "Ixtarex.Engine"));

            isInit = true;
        }

        public void OnDestroy()
        {
            isInit = false;
        }

        public void OnUpdate(double dt)
        {     
        }
    }
}
