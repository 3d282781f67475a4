/*
 * Contract to fetch an order progression by level or as the first match of a predicate.
 */
using System;

namespace Game.Data.Economy
{
    public interface IOrderProgressionTable
    {
        OrderProgression Get(int level);
        OrderProgression FirstOrDefault(Func<OrderProgression, bool> predicate);
    }
}
