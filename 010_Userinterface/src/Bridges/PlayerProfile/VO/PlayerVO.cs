/*
 * Plain player summary for the UI; only the level percent does any work, clamping its value into
 * 0..1.
 */
using System;

namespace UserInterface.Bridges.PlayerProfile.VO
{
    public class PlayerVO
    {
        private float _xpPct;

        public string EmpireName;
        public int PlayerLevel;
        public int CurrentXP;
        public int MaxXP;

        public float PlayerLevelPercent
        {
            get
            {
                return _xpPct;
            }
            set
            {
                // E.g. setting 1.2 stores 1, and setting -0.5 stores 0.
                _xpPct = Math.Max(0.0f, Math.Min(1.0f, value));
            }
        }
    }
}
