/*
 * Declares the attributes the engine uses to describe components: whether to keep them in headless
 * mode, whether they are editor-only, checksum passing, and their category path, visibility and
 * icon.
 */
using System;

namespace Ixtarex.Engine
{
    public class KeepInHeadlessModeAttribute : Attribute
    {
        public bool Keep { get; private set; }
        /// <summary>
        /// Keep defaults to true, so a bare [KeepInHeadlessMode] means keep; components that must
        /// be dropped pass false.
        /// </summary>
        public KeepInHeadlessModeAttribute(bool keep = true)
        {
            Keep = keep;
        }
    }

    public class EditorOnlyAttribute : Attribute
    {
        public EditorOnlyAttribute()
        {
        }
    }

    public class PassCheckSumAttribute : Attribute
    {
        public PassCheckSumAttribute()
        {
        }
    }

    public class ComponentAttribute : Attribute
    {
        public string CategoryAndName { get; private set; }
        public bool Hidden { get; private set; }
        public string DefaultIcon { get; private set; }
        /// <summary>
        /// The editor flags some components pass after the icon (enabled, withUpdate, editformat,
        /// filterable, availableForMobile, rootName, isAbstract) are not read at run time.
        /// </summary>
        public ComponentAttribute(string path = null, bool hidden = false, string defaultIcon = null, string helpUrl = null,
            bool enabled = true, bool withUpdate = false, bool editformat = false, bool filterable = false,
            bool availableForMobile = true, string rootName = null, bool isAbstract = false)
        {
            // Only the path, hidden flag and icon are stored; helpUrl is dropped as well.
            CategoryAndName = path;
            Hidden = hidden;
            DefaultIcon = defaultIcon;
        }
    }
}
