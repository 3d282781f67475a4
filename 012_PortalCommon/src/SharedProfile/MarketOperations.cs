/*
 * Applies market operations to a market JObject whose keys are slot indexes written as strings and
 * whose values are offer objects. Each method looks up the slot, checks the offer's state, asks
 * the injected validator, then edits the market in place and hands the slot's offer back through
 * offer. Every false return happens before any change is made. Some invalid states throw
 * InvalidMarketOperationException with the operation and MarketResult.InvalidOperation instead.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Portal.Common.SharedProfile
{
    /// <summary>
    /// Carries the rejected operation and its result code, so a caller can report why it failed.
    /// </summary>
    public sealed class InvalidMarketOperationException : Exception
    {
        public MarketOperation Operation { get; }
        public MarketResult Result { get; }
        public InvalidMarketOperationException(string message, MarketOperation operation, MarketResult result)
            : base(message)
        {
            Operation = operation;
            Result = result;
        }
    }

    public sealed class MarketOperations
    {
        static public readonly string LastOperationIdKey = "last_operation_id";

        private readonly IMarketOperationValidator operationValidator;

        /// <summary>
        /// Added to the current UTC time to give an offer's "ad" expiry in AddOffer and
        /// AdvertiseOffer.
        /// </summary>
        private readonly TimeSpan advertiseDuration;

        public MarketOperations(IMarketOperationValidator operationValidator, TimeSpan advertiseDuration)
        {
            this.operationValidator = operationValidator;
            this.advertiseDuration = advertiseDuration;
        }

        public bool AddOffer(JObject market, MarketOperation operation, out JToken offer)
        {
            // The slot index becomes the JObject key in string form; for example, slot 3 is stored
            // under "3".
            var stringSlotIndex = $"{operation.SlotIndex}";
            offer = market[stringSlotIndex];
            // A slot that already holds an offer with the same id is treated as a repeat of an
            // earlier request: validation is skipped and the offer is rebuilt below.
            if (offer?["id"]?.Value<string>() == operation.AddOffer.Id)
            {
                // This is a duplicated request (client may have timed out)
                // We simply return OK.
            }
            else
            {
                // A different offer in the slot makes the add invalid; an empty slot goes on to
                // validation.
                if (offer != null)
                {
                    throw new InvalidMarketOperationException(
                        $"The slot {stringSlotIndex} is not available",
                        operation,
                        MarketResult.InvalidOperation);
                }

                if (!operationValidator.IsValid(operation))
                {
                    return false;
                }
            }

            // Built in full even for a repeat, so create gets the current time and sold is false
            // again.
            var newOffer = new JObject
            {
                ["id"] = operation.AddOffer.Id,
                ["tokenId"] = operation.AddOffer.TokenId,
                ["quantity"] = operation.AddOffer.Quantity,
                ["price"] = operation.AddOffer.Price,
                ["sold"] = false,
                ["create"] = DateTime.UtcNow
            };

            // Only advertised offers get an "ad" key; for example, with a one-hour
            // advertiseDuration it holds now plus one hour.
            if (operation.AddOffer.Advertise)
            {
                newOffer["ad"] = DateTime.UtcNow + advertiseDuration;
            }   
            market[stringSlotIndex] = newOffer;
            offer = newOffer;
            return true;
        }

        public bool AdvertiseOffer(JObject market, MarketOperation operation, out JToken offer)
        {
            var stringSlotIndex = $"{operation.SlotIndex}";
            offer = market[stringSlotIndex];
            if (offer == null)
            {
                throw new InvalidMarketOperationException(
                    $"The slot {stringSlotIndex} is not available",
                    operation,
                    MarketResult.InvalidOperation);
            }

            if (!operationValidator.IsValid(operation))
            {
                return false;
            }

            // Sets the expiry to now plus the duration, replacing any earlier value rather than
            // extending it.
            offer["ad"] = DateTime.UtcNow + advertiseDuration;

            return true;
        }

        public bool RemoveOffer(JObject market, MarketOperation operation, out JToken offer)
        {
            var stringSlotIndex = $"{operation.SlotIndex}";
            
            offer = market[stringSlotIndex];
            // An empty slot returns false with offer null, where AdvertiseOffer throws instead.
            if (offer == null)
            {
                return false;
            }
            
            if (!operationValidator.IsValid(operation))
            {
                return false;
            }

            // offer still refers to the removed token, so the caller gets back the offer that was
            // taken out.
            market.Remove(stringSlotIndex);
            return true;
        }

        public bool CollectOffer(JObject market, MarketOperation operation, out JToken offer)
        {
            var stringSlotIndex = $"{operation.SlotIndex}";
            offer = market[stringSlotIndex];
            if (offer == null)
            {
                return false;
            }

            // Only a sold offer can be collected; an unsold one throws.
            if (!offer["sold"].Value<bool>())
            {
                throw new InvalidMarketOperationException(
                    $"The slot {stringSlotIndex} is not sold",
                    operation,
                    MarketResult.InvalidOperation);
            }

            if (!operationValidator.IsValid(operation))
            {
                return false;
            }

            // Clears the slot; the returned offer still carries the buyer fields set by BuyOffer.
            market.Remove(stringSlotIndex);
            return true;
        }

        public bool BuyOffer(JObject market, MarketOperation operation, PlayerInfo buyerInfo, out JToken offer)
        {
            var stringSlotIndex = $"{operation.SlotIndex}";
            offer = market[stringSlotIndex];
            
            if (offer == null)
            {
                return false;
            }

            // An offer that is already sold returns false rather than throwing, and offer still
            // holds the sold offer.
            if (offer["sold"].Value<bool>())
            {
                return false;
            }

            if (!operationValidator.IsValid(operation))
            {
                return false;
            }

            // Marks the offer sold and stamps the buyer's details onto it in place; CollectOffer
            // later requires sold to be true.
            offer["sold"] = true;
            offer["fedId"] = buyerInfo.Credential;
            offer["name"] = buyerInfo.EmpireName;
            offer["level"] = buyerInfo.Level;
            offer["avatar"] = buyerInfo.Avatar;
            return true;
        }
    }
}
