/*
 * A named group of liveries with a trophy requirement and a tab label. Its liveries come from the
 * table named in DataList and are loaded lazily through the shared cache of LiveriesList.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Ixtarex.Engine.TableLoader;

using Game.Data.Generic;
using Game.Utils;


namespace Game.Data.Cars
{
    public class LiverySet : BaseData, GenericElement<string>
    {
        #region Attributes

        private List<LiveryData> _liveries = null;

        #endregion

        #region Properties

        public string               Id                  { get; set; }
        public int                  TrophiesRequires    { get; set; }
        public string               TabNameStringID     { get; set; }
        public string               DataList            { get; set; }
        /// <summary>
        /// Until a copy sets it, this returns the shared cached list for the table, so changes to
        /// it reach every set that uses the same table.
        /// </summary>
        public List<LiveryData>     Liveries            { get { return _liveries ?? (_liveries = LiveriesList.GetList(DataList)); } }

        #endregion

        public LiverySet CopyStripException(List<int> exceptions)
        {
            LiverySet retVal = new LiverySet();
            retVal.Id = Id;
            retVal.TrophiesRequires = TrophiesRequires;
            retVal.DataList = DataList;
            retVal.TabNameStringID = TabNameStringID;
            // Gives the copy its own filtered list. For example, liveries 1, 2 and 3 with
            // exceptions [2] leave 1 and 3. The original's Liveries are loaded if needed, and the
            // LiveryData objects themselves are shared.
            retVal._liveries = Liveries.Where(l => !exceptions.Contains(l.Id)).ToList();


            return retVal;
        }

        public LiverySet () : base() { }
    }
}
