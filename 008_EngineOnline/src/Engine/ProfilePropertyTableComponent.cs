/*
 * Makes the base property table's refresh available as a public Refresh method.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public class ProfilePropertyTableComponent : PropertyTableComponent
    {
        public void Refresh()
        {
            RefreshTable();
        }
    }
}
