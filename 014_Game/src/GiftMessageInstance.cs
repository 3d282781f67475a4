/*
 * Groups the gift items of one message with its id, group, description, source and whether the
 * gifts have been claimed.
 */
using System.Collections.Generic;

namespace Game
{
    public class GiftMessageInstance
    {
        public int ID { get; set; } = 0;
        public string Group { get; set; } = "";
        public string Description { get; set; } = "";
        public bool IsClaimed { get; set; } = false;
        public EMessageSource MessageSource { get; set; } = EMessageSource.Unknown;

        public List<GiftItemInstance> Gifts { get; set; } = new List<GiftItemInstance>();
    }
}
