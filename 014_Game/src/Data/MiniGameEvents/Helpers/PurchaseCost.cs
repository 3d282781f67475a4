/*
 * Serializable record of a purchase: how many of one token are received for how many of another.
 * Only the two token IDs and the two quantities are serialized. The Token objects are resolved
 * from the IDs with ToToken on first read and then cached, and setting a token updates both the
 * cached object and its ID so the two stay in step.
 */
using Game.Data.Extensions;
using Game.Utils;
using Ixtarex.Util;
using System;

namespace Game.Data.MiniGameEvents.Helpers
{
    [Serializable]
    public class PurchaseCost
    {
        [Serialize]
        private string _receivedTokenId = null;

        [Serialize]
        private string _costTokenId = null;

        [SerializeIgnore]
        private Token _receivedToken = null;

        [SerializeIgnore]
        private Token _costToken = null;

        [Serialize]
        public int receivedQuantity;

        [Serialize]
        public int costQuantity;

        [SerializeIgnore]
        public Token ReceivedToken
        {
            // A null result is not cached, so resolution is tried again on the next read.
            get => (_receivedToken ?? (_receivedToken = _receivedTokenId.ToToken()));
            set
            {
                _receivedToken = value;
                // Setting null clears the stored ID too.
                _receivedTokenId = value?.Id;
            }
        }

        [SerializeIgnore]
        public Token CostToken
        {
            get => (_costToken ?? (_costToken = _costTokenId.ToToken()));
            set
            {
                _costToken = value;
                _costTokenId = value?.Id;
            }
        }

        public PurchaseCost()
        {
        }

        public PurchaseCost(Token rTok, int rQty, Token cTok, int cQty)
        {
            ReceivedToken = rTok;
            receivedQuantity = rQty;
            CostToken = cTok;
            costQuantity = cQty;
        }
    }
}
