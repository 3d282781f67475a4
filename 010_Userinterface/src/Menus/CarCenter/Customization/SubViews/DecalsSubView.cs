/*
 * Customization sub-view that, once added to the stage, sizes its anchor bounds to the local
 * viewport. It adds no members of its own to the fast-access token scheme, so every token is
 * resolved by the parent level.
 */
using Game.Utils.Extensions;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using static Ixtarex.Engine.World;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Touch = Ixtarex.Engine.UI.Input.Touch;
using Text = System.Text;

using UserInterface.Controls;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Utilities;


namespace UserInterface.Menus.CarCenter.Customization.SubViews
{
    public class DecalsSubView : CarCustomizationSubView, IFastAccess
    {
        public DecalsSubView()
        {
            AddedToStage += Init;
        }


        /// <summary>
        /// Runs on every AddedToStage event because the handler is never detached. The bounds start
        /// at the origin and take the viewport's current width and height.
        /// </summary>
        private void Init( object sender, EventArgs e )
        {
            Rectangle local_viewport = LocalViewport;
            AnchorBounds = new Rectangle( 0f, 0f, local_viewport.Width, local_viewport.Height );
        }


        public override void OnPush( ViewsStackActionArgs<CarCustomizationSubView> actionArgs, params object[] args )
        {
            base.OnPush( actionArgs, args );
        }


#region IFastAccess Support

        void IFastAccess.SetFastValue( int token, int level, object value )
        {
            if (level != 0)
            {
                SetFastValueAtLevel( token, level - 1, value );
                return;
            }

            switch (token)
            {
            }
        }


        object IFastAccess.GetFastValue( int token, int level )
        {
            // A nonzero level addresses an ancestor class, so the level is decremented and the
            // base implementation handles it.
            if (level != 0)
                return GetFastValueAtLevel( token, level - 1 );

            switch (token)
            {
            }

            // The switch has no cases, so any level-0 read ends here.
            throw new FastAccessException( token );
        }

        [MethodImpl( MethodImplOptions.Synchronized )]
        protected static new int cqx( FastTokenKey fastTokenKey, int level )
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>();
            int num;
            // The map is created empty, so lookups fall through to GetFastToken one level deeper.
            // A hit would carry the level in bits 24 and up.
            if (!__FastAccessMap.TryGetValue( fastTokenKey, out num ))
                num = GetFastToken( fastTokenKey, level + 1 );
            else
                num |= level << 24;
            return num;
        }

        private static Dictionary<FastTokenKey, int> __FastAccessMap;
#endregion
    }
}
