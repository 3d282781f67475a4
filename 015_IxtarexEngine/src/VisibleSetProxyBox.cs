/*
 * Component that holds one AxisBox3 in Box and has no logic of its own.
 */
using System.ComponentModel;
using Ixtarex.Util;
using Ixtarex.Logs;

namespace Ixtarex.Engine
{
    [Component("Graphics/Visibility/Proxy Box")]
    public class VisibleSetProxyBox : Component
    {
        public AxisBox3 Box
        {
            get;
            set;
        }

        public VisibleSetProxyBox()
        {
        }
    }
}
