/*
 * A component that, when created in the editor, installs a game-specific template error handler as
 * the template activator's default. The handler is told whether the game runs headless. The class
 * declares no fast-access members of its own, so its token map is empty. Every lookup goes to the
 * base class at the next level, and a get or set at level 0 always throws.
 */
using System.Collections.Generic;
using Game.Engine.Templates;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.DebugUtilities
{
    [Component("DebugUtilities/GameTemplateErrorHandlerComponent", false)]
    [KeepInHeadlessMode(true)]
    public class GameTemplateErrorHandlerComponent : Component,IFastAccess
    {
        protected override void OnCreate()
        {
            // Outside the editor, OnCreate leaves the default error handler unchanged.
            if (MainLoop.IsEditor)
                Ixtarex.Templates.TemplateActivator.DefaultErrorHandler = new GameTemplateErrorHandler(GameApplication.Instance.Args.Headless);
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            object value;
            // No tokens are declared at level 0, so any token here throws FastAccessException;
            // other levels are passed to the base class with the level reduced by one.
            if (level == 0)
            switch (token)
            {
                default:
                    throw new FastAccessException(token);
            }
            else value = base.GetFastValueAtLevel(token,level-1);
            return value;
        }
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            switch (token)
            {
                default:
                    throw new FastAccessException(token);
            }
            else base.SetFastValueAtLevel(token,level-1,value);
        }
        private static Dictionary<Ixtarex.Aspects.FastTokenKey,int> __FastAccessMap;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            // The map has no entries, so every key falls through to GetFastTokenAtLevel with level
            // + 1.
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);

            int fastAccessToken;
            if (!__FastAccessMap.TryGetValue(fastTokenKey,out fastAccessToken))
                fastAccessToken = GetFastTokenAtLevel(fastTokenKey,level + 1);
            else fastAccessToken |= level << 24;

            return fastAccessToken;
        }
    }
}
