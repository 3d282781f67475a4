/*
 * Describes an inclusive span of code points with an optional block name.
 */
namespace Ixtarex.Engine 
{
    public class UnicodeRange
    {
        public int UnicodeBegin { get; private set; }
        public int UnicodeEnd { get; private set; }
        public string BlockName { get; private set; } = "";

        public UnicodeRange()
        {

        }

        public UnicodeRange(int begin, int end, string blockName = "")
        {
            UnicodeBegin = begin;
            UnicodeEnd = end;
            BlockName = blockName ?? "";
        }

        public bool IsInRange(char code)
        {
            return IsInRange((int)code);
        }

        /// <summary>
        /// Both bounds are inclusive, so 10..20 contains 10 and 20; the parameterless constructor
        /// leaves the range 0..0.
        /// </summary>
        public bool IsInRange(int code)
        {
            return UnicodeBegin <= code && code <= UnicodeEnd;
        }
    }
}
