/*
 * Makes a user component whose Manager is the world's messaging manager; OnCreate assigns it
 * before base OnCreate runs, so the assignment comes before base creation.
 */
using Ixtarex.Aspects;
using Ixtarex.Atlas;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;

using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Templates;

namespace EngineOnline.Engine
{
    [Component("Online Platform/Messaging Base")]
    public class MessagingBaseComponent : UserComponentBase
    {
        protected override void OnCreate()
        {
            Manager = World.GetMessaging();
            base.OnCreate();
        }
    }
}
