/*
 * Times GameObject.LoadTemplate on a fixed list of templates when the component starts, and stores
 * one average per template in TEMPLATE_LOADTIMEAVG.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.Physics;
using Game.Utils;
using Game.Components.Gameplay;
using Game.Utils.Extensions;
using Ixtarex.Aspects;

namespace Game.Components.DebugUtilities
{
    public partial class BenchmarkLoading : Component, IFastAccess
    {
        [FastAccess]
        int TEMPLATE_NUM_LOADING = 100;

        [FastAccess]
        List<double> TEMPLATE_LOADTIMEAVG = new List<double>();

        static readonly List<string> TEMPLATE_TO_LOAD = new List<string>() {
             "Sprites/Buildings/Common/industrial/art_industrial.tx",
             "Sprites/Buildings/Common/industrial/merged_art_industrial.tx",
             "Sprites/Buildings/Atomic/part_orders_lvl_3/art_part_orders_lvl_3.tx"
        };

        
        protected override void OnCreate()
        {

        }

        public override void OnStart()
        {
            // Loads each template once outside the timed loops, so the averages leave out that
            // first load.
            foreach (var toload in TEMPLATE_TO_LOAD)
            {
                var gmObj = GameObject.LoadTemplate(toload);
            }

            foreach (var toload in TEMPLATE_TO_LOAD)
            {
                DateTime start = DateTime.Now;
              
                for(int i = 0; i < TEMPLATE_NUM_LOADING; ++i)
                {
                  var gmObj = GameObject.LoadTemplate(toload);
                }

                DateTime end = DateTime.Now;
                TimeSpan elapsedspan = end.Subtract(start);

                // This is the average per load in milliseconds, appended in TEMPLATE_TO_LOAD order
                // and added again on every OnStart. For example, 250 ms over 100 loads gives 2.5.
                // A TEMPLATE_NUM_LOADING of zero divides by zero and gives Infinity or NaN instead
                // of an exception.
                double time = elapsedspan.TotalMilliseconds / TEMPLATE_NUM_LOADING;
                TEMPLATE_LOADTIMEAVG.Add(time); 
            }
        }

        public override void OnStop()
        {

        }
    }
}
