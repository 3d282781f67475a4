/*
 * Gives profile property tables a public Refresh that simply calls the inherited RefreshTable.
 */
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.Attributes;
using Ixtarex.OnlinePlatform.Exceptions;
using Ixtarex.OnlinePlatform.Subsystems;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class ProfilePropertyTableComponent: PropertyTableComponent
    {
        public void Refresh()
        {
            RefreshTable();
        }
    }
}
