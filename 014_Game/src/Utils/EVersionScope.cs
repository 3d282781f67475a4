/*
 * Release scopes in order; implicit values run from All at 0 to LiveUpdate19 at 24, and NoExport
 * marks All and None.
 */
using Game.Data;
using System.Linq.Expressions;

namespace Game.Utils
{
    public enum EVersionScope
    {
        [Game.Attributes.NoExport]
        All,
        SoftLaunch,
        SoftUpdate01,
        SoftUpdate02,
        SoftUpdate03,
        HardLaunch,
        LiveUpdate01,
        LiveUpdate02,
        LiveUpdate03,
        LiveUpdate04,
        LiveUpdate05,
        LiveUpdate06,
        LiveUpdate07,
        LiveUpdate08,
        LiveUpdate09,
        LiveUpdate10,
        LiveUpdate11,
        LiveUpdate12,
        LiveUpdate13,
        LiveUpdate14,
        LiveUpdate15,
        LiveUpdate16,
        LiveUpdate17,
        LiveUpdate18,
        LiveUpdate19,
        /// <summary>
        /// Explicit 25; a LiveUpdate20 added above would also get 25.
        /// </summary>
        Master = 25,
        [Game.Attributes.NoExport]
        None = 26
    }
}
