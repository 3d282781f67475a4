/*
 * Holds a mutable list of DateTime timestamps, created empty by the constructor.
 */
using System;
using System.Collections.Generic;

namespace EngineOnline.Engine
{
    public class CRMLimit
    {
        public List<DateTime> TimeStamps { get; set; }

        public CRMLimit()
        {
            TimeStamps = new List<DateTime>();
        }
    }
}
