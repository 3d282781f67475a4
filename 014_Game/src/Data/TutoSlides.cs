/*
 * Defines the master table of tutorial slide shows and the slide lists each one points to. A
 * master row names its slide table by SlideTableID, and that table is built on first access and
 * then kept. Master rows are compared and hashed by their ID, and slides are keyed by their order.
 */
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System;

namespace Game.Data
{
    public class TutoSlides
    {
        private static GameDataTableDict<string, TutoSlider> _table = null;

        public static GameDataTableDict<string, TutoSlider> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, TutoSlider>("MasterSlideTable")); }
        }
    }

    public class TutoSlider : Generic.BaseData, GenericElement<string>
    {
        SlideTable _slideTable;

        public string Id => SlideID;

        public string SlideID { get; set; } = string.Empty;
        public string SlideTableID { get; set; } = string.Empty;
        public bool Cycle { get; set; } = false;
        public bool AlwaysShowSkip { get; set; } = true;


        public SlideTable SlideTable
        {
            // Built from SlideTableID on first access. A later change to SlideTableID does not
            // rebuild it.
            get { return _slideTable ?? (_slideTable = new SlideTable(SlideTableID)); }
        }

        public override bool Equals(object obj) 
        {
            TutoSlider other = obj as TutoSlider;
            // Two sliders are equal when their IDs match. A null argument, or one that is not a
            // TutoSlider, gives false.
            return other?.Id.Equals(Id) == true;
        }

        public override int GetHashCode() => Id.GetHashCode();
    }

    public class SlideTable : Generic.DataList<Slide>
    {
        public SlideTable() { }

        public SlideTable(string tableName) : base(tableName)
        {
            
        }
    }

    public class Slide : Generic.BaseData, GenericElement<string>
    {

        /// <summary>
        /// A slide's key is its Order as text, so two slides with the same Order share a key.
        /// </summary>
        public string Id => Order.ToString();

        public int Order { get; set; } = 0;
        public string UITemplatePath { get; set; } = string.Empty;

        public override int GetHashCode() => Id.GetHashCode();
    }
}
