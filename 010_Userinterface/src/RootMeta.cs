/*
 * Builds a root manager that adds only a bottom-aligned debug text label and otherwise defers
 * every lifecycle step to RootManager. Its IFastAccess members declare no fields of their own:
 * level 0 requests throw, deeper levels and every token lookup go to RootManager.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UserInterface.Controls;
using UserInterface.Managers;

namespace UserInterface
{
    public class RootMeta : RootManager, IFastAccess
    {
        /// <summary>
        /// The label is added in the constructor, so the root has a child before any base lifecycle
        /// step runs.
        /// </summary>
        public RootMeta()
        {
            // this is just a wrapper class, so always have a child
            var dbg_text = new TextBase();
            dbg_text.Text = "RootMeta Menu";
            dbg_text.VAlign = TextFormatVAlign.BOTTOM;
            dbg_text.Name = "root_dbg_text";
            AddChild(dbg_text);
        }

        protected override void CreateControls()
        {
            base.CreateControls();
        }

        protected override void Destroy(object sender, EventArgs e)
        {
            base.Destroy(sender, e);
        }

        protected override void RegisterMenus()
        {
            base.RegisterMenus();
        }

        protected override void CreateBridges()
        {
            base.CreateBridges();
        }

        protected override void InitiateFlow()
        {
            base.InitiateFlow();
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // The empty switch means every level 0 token falls through to the exception below.
            if (level == 0)
                switch (token)
                {
                }
            else { this.SetFastValueAtLevel(token, level - 1, value); return; }
            throw new FastAccessException(token);
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            switch (level)
            {
                case 0:
                    switch (token)
                    {
                    }
                    break;
                default:
                    // Levels above 0 are handed to the base class with the level reduced by one.
                    return this.GetFastValueAtLevel(token, level - 1);
            }
            throw new FastAccessException(token);
        }

        /// <summary>
        /// The map stays empty, so every key misses and the token always comes from RootManager at
        /// level + 1, without this class's level bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetRootMetaFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (RootMeta.__FastAccessMap == null)
                RootMeta.__FastAccessMap = new Dictionary<FastTokenKey, int>
                {
                };
            int token;
            if (!RootMeta.__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = RootManager.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }

        private static Dictionary<FastTokenKey, int> __FastAccessMap;
    }
}
