using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public unsafe partial class PvsManager
    {
        /// <summary>
        /// Reads the volumes of the loaded database (none once it is unloaded) and puts the dynamic
        /// and character ones on their grids.
        /// </summary>
        private void UpdateObjectsInfo()
        {
            int count = GetTotalObjectsCount();
            var types = new int[count];
            var boxes = new Vector3[count * 2];
            if (count > 0)
            {
                fixed (int* typesPointer = types)
                fixed (Vector3* boxesPointer = boxes)
                {
                    GetAllObjectsInformation_private((System.IntPtr)typesPointer, (System.IntPtr)boxesPointer);
                }
            }

            objects = new List<ObjectInfo>(count);
            dynamicGrid = new CullingGrid(dynamicsCellSize);
            characterGrid = new CullingGrid(charactersCellSize);
            for (int i = 0; i < count; i++)
            {
                var info = new ObjectInfo((VisibleSetObjectType)types[i], boxes[2 * i], boxes[2 * i + 1], (ushort)i);
                objects.Add(info);
                if (info.Type == VisibleSetObjectType.Dynamic)
                    dynamicGrid.Add(info);
                else if (info.Type == VisibleSetObjectType.Character)
                    characterGrid.Add(info);
            }
        }

        /// <summary>
        /// Copies the visibility of every volume from the current view.
        /// </summary>
        private void UpdateObjectsVisibility()
        {
            if (objects.Count == 0)
                return;
            var visible = new bool[objects.Count];
            fixed (bool* visiblePointer = visible)
            {
                GetAllObjectsVisibility_private((System.IntPtr)visiblePointer);
            }
            foreach (var info in objects)
                info.Visible = visible[info.Index];
        }
    }
}
