/*
 * A table id with its map of string ids to localized strings.
 */
using System.Collections.Generic;


namespace Ixtarex.Engine
{
    public class StringTable
    {
        public string TableId { get; set; }
        public Dictionary<string, string> StringMap { get; set;} = new Dictionary<string, string>();
    }
}
