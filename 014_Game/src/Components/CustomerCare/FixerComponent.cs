/*
 * At startup, clears every child under the VisualGameObject of /MenuRoom. Each child is marked as
 * not savable and detached before all children are destroyed. The component itself is also marked
 * as not savable.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using Game.Components.CustomerCare;
using Game.Components.PlayerProfile;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Game.Utils;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Portal.Common;
using Google.Protobuf.Collections;
using Game.Utils.Extensions;

namespace Game.Components.CustomerCare
{
    class FixerComponent : Component
    {
        public override void OnPostStart()
        {
            CanSave = false;
            RemoveExistingDuplicatedCars();
        }

        private void RemoveExistingDuplicatedCars()
        {
            GameObject menuRoom = World.Root.FindObject("/MenuRoom");
            GameObject visualGameObject = menuRoom?.GetChildByName("VisualGameObject", false);

            // If /MenuRoom or its VisualGameObject is missing, the null-conditional chain makes
            // this test fail and nothing is removed.
            if (visualGameObject?.Children is IEnumerable<GameObject> children)
            {
                foreach (GameObject gameObject in children)
                {
                    gameObject.CanSave = false;

                    gameObject.Parent = null;


                }

                visualGameObject.DestroyAllChildren();
            }
        }
    }
}
