/*
 * Holds a settable list of additional layer names, which starts empty so it is not null unless a
 * caller assigns null.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    [ComponentAttribute("Game Definition/Template Layers Definition")]
    [KeepInHeadlessMode]
    public class TemplateLayersComponent : Component
    {
        public List<String> AdditionalLayerNames { get; set; } = new List<String>();
    }
}
