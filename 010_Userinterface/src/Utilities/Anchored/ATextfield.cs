/*
 * Gives a text field anchoring behaviour by forwarding every anchoring property and call to a
 * private Anchoring helper built around this instance. The anchor points, offsets and parent are
 * stored in the helper, not in the field.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Utilities.Anchored
{
    public class ATextfield : Textfield, IAnchored, IAnchoredSlim
    {
        /// <summary>
        /// This is created once in the constructor and never replaced, so every forwarding member
        /// works on the same helper state.
        /// </summary>
        private readonly Anchoring anchoring;
        public ATextfield()
        {
            // The helper is built before any member can be used, so the forwarding members never
            // see a null helper.
            anchoring = new Anchoring(this);
        }

        public DisplayObject AnchoredObject => ((IAnchoredSlim)anchoring).AnchoredObject;

        public DisplayObject AnchoredParent
        {
            get { return ((IAnchoredSlim)anchoring).AnchoredParent; }
            set { ((IAnchoredSlim)anchoring).AnchoredParent = value; }
        }

        public EAnchorPoint AnchorPoint
        {
            get { return ((IAnchoredSlim)anchoring).AnchorPoint; }
            set { ((IAnchoredSlim)anchoring).AnchorPoint = value; }
        }

        public EAnchorPoint ParentAnchorPoint
        {
            get { return ((IAnchoredSlim)anchoring).ParentAnchorPoint; }
            set { ((IAnchoredSlim)anchoring).ParentAnchorPoint = value; }
        }

        public Vector2 AnchorOffset
        {
            get { return ((IAnchoredSlim)anchoring).AnchorOffset; }
            set { ((IAnchoredSlim)anchoring).AnchorOffset = value; }
        }

        public float AnchorOffsetX
        {
            get { return ((IAnchoredSlim)anchoring).AnchorOffsetX; }
            set { ((IAnchoredSlim)anchoring).AnchorOffsetX = value; }
        }

        public float AnchorOffsetY
        {
            get { return ((IAnchoredSlim)anchoring).AnchorOffsetY; }
            set { ((IAnchoredSlim)anchoring).AnchorOffsetY = value; }
        }

        /// <summary>
        /// The update, begin and end calls go through the IAnchored view, while the properties use
        /// IAnchoredSlim.
        /// </summary>
        public void UpdateAnchoring() => ((IAnchored)anchoring).UpdateAnchoring();
        /// <summary>
        /// Begin and end are passed on with no pairing check here, so any rule about their order is
        /// enforced by the helper.
        /// </summary>
        public void BeginAnchoring() => ((IAnchored)anchoring).BeginAnchoring();
        public void EndAnchoring() => ((IAnchored)anchoring).EndAnchoring();
    }
}
