using System.Linq;

namespace Ixtarex.Engine
{
    public class BoundingBoxWireframe : BoxWireframe
    {
        GameObject BoundingBoxGameObject;
        public BoundingBoxWireframe(Color32 color, GameObject boundingBoxGameObject) : base(color)
        {
            this.BoundingBoxGameObject = boundingBoxGameObject;
            // The name and the EditorOnly flag mark this box as editor-only selection helper
            // geometry.
            GameObject.Name = "Editor.SelectionBox";
            GameObject.EditorOnly = true;
            UpdateBoundingBox();
        }

        public void UpdateBoundingBox()
        {
            // Get new bounding box
            AxisBox3 newBox = BoundingBoxGameObject                 // recursively iterates on object and all its children
                                .EnumerateRecursively(o => (!o.EditorOnly) && (o.Enabled))
                                .SelectMany(o => o.Components.OfType<SceneNodeComponent>())
                                .Select(m => m.WorldBoundingBox)    // Get the bounding box Of each axested mesh
                                .Aggregate(AxisBox3.Empty, AxisBox3.Union); // combine them altogether

            // Only enabled objects that are not editor-only count, so the box never grows to
            // include itself or other helpers.
            if (!newBox.IsEmpty)
            {
                // Set as new size of the selection  box
                Min = newBox.MinEdge;
                Max = newBox.MaxEdge;
            }
            else
            {
                // In case of empty object
                Min = BoundingBoxGameObject.WorldPosition - new Vector3(0.5f, 0.5f, 0.5f);
                // An object with no bounds gets a unit cube around its position, e.g. (5,5,5)
                // gives Min (4.5,4.5,4.5) and Max (5.5,5.5,5.5).
                Max = Min + new Vector3(1.0f, 1.0f, 1.0f);
            }
        }
        public override void OnEditorUpdate()
        {
            // The box is refitted every editor update so it follows moving or changing children.
            UpdateBoundingBox();
            base.OnEditorUpdate();
        }
    }
}
