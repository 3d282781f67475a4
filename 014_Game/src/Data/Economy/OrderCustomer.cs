/*
 * Defines order customers and their flavors, both loaded from data tables, and the ways to choose
 * them. A single customer is picked by ID, by index or at random among enabled ones. Flavors are
 * gathered from Orders.CustomerFlavors by matching CustomerID and are chosen by seed or by index.
 * GetUnfiltered and GetFiltered list (customer index, flavor index) pairs up to a level, and
 * GetFiltered keeps only pairs whose token filter shares a type with the requested ones. Lookups
 * that find nothing return the static Empty instances instead of null.
 */
using Ixtarex.Engine;
using Game.Utils;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Game.Data.Economy
{
  public class OrderCustomer : Generic.BaseData
  {
    /// <summary>
    /// Shared fallback returned by the pickers when nothing matches, so callers never receive null
    /// from them.
    /// </summary>
    public static readonly OrderCustomer Empty = new OrderCustomer();

    public string ID { get; set; } = string.Empty;          // TableLoader.ID
    public bool IsEnabled { get; set; } = true;             // TableLoader.Enabled
    public int Level { get; set; } = 0;                    // TableLoader.Level
    public string TitleID { get; set; } = string.Empty;     // TableLoader.TitleId
    public string NameID { get; set; } = string.Empty;      // TableLoader.NameId
    public string ImagePath { get; set; } = string.Empty;   // TableLoader.ImagePath
    public string CustomerID { get; set; } = string.Empty;  // TableLoader.CustomerId
    public string FinishTextID { get; set; } = string.Empty;  // TableLoader.FinishTextId
    public int X { get; set; }                              // TableLoader.X
    public int Y { get; set; }                              // TableLoader.Y
    public string TokenFilter { get; set; }                 // TableLoader.TokenFilter
    public int TutoCash { get; set; }                       // TableLoader.TutoCash
    public int TutoXP { get; set; }                         // TableLoader.TutoXP
    public Data.Cells.TokenCell TutoTokenID { get; set; }        // TableLoader.TutoTokenId
    public int TutoAmount { get; set; }                     // TableLoader.TutoAmount

    public string Title => TitleID.LocString();
    public string Name => NameID.LocString();
    public string FinishText => FinishTextID.LocString();
    public Token TutoToken => TutoTokenID?.Data;
    Racing.Opponent _carCustomer;
    /// <summary>
    /// Looked up in the opponents table on first read and cached; a null result is looked up again
    /// on every read because the ?? sees null again.
    /// </summary>
    public Racing.Opponent CarCustomer => _carCustomer ?? (_carCustomer = Racing.Opponents.Table.GetByKey(CustomerID)?.Data);
    List<OrderCustomerFlavor> _flavorList;
    /// <summary>
    /// Built once on first read, so flavors added to Orders.CustomerFlavors afterwards are not seen
    /// by this customer.
    /// </summary>
    public List<OrderCustomerFlavor> FlavorList => _flavorList ?? (_flavorList = _CreateFlavorList());

    List<OrderCustomerFlavor> _CreateFlavorList()
    {
      return Orders.CustomerFlavors.Where(f => f.CustomerID == ID).ToList();
    }

    public int PickFlavorIndex(int seed)
    {
      // -1 signals that there are no flavors; PickFlavor turns it into OrderCustomerFlavor.Empty.
      if (FlavorList.Count == 0) { return -1; }
      // Math.Abs keeps the index non-negative: seed -7 with 3 flavors gives 7 % 3 = 1;
      // int.MinValue makes Math.Abs throw OverflowException.
      return Math.Abs(seed) % FlavorList.Count;
    }

    public OrderCustomerFlavor PickFlavor(int seed)
    {
      var index = PickFlavorIndex(seed);
      return index != -1 ? FlavorList[index] : OrderCustomerFlavor.Empty;
    }

    public OrderCustomerFlavor FlavorFromIndex(int index)
    {
      // Negative or too-large indexes return Empty rather than throwing.
      if (0 <= index && index < FlavorList.Count)
      { return FlavorList[index]; }
      return OrderCustomerFlavor.Empty;
    }

    /// Pick a specific customer based on its ID, 
    /// or a random customer if not found
    public static OrderCustomer PickSpecific(string id, System.Random rng)
    {
      // Matches the ID exactly, even on a disabled customer; only a miss falls back to a random
      // pick.
      var wantedCustomer = Orders.Customers.FirstOrDefault(c => c.ID == id);
      return wantedCustomer ?? PickRandom(rng);
    }

    /// Pick one random customer, or 
    /// an empty customer if none were found
    public static OrderCustomer PickRandom(System.Random rng)
    {
      // Picking random from sub-list because filter order could be unknown
      var enabledCustomers = Orders.Customers.Where(c => c.IsEnabled).ToList();
      // With no enabled customers, rng is not advanced and Empty is returned.
      if (enabledCustomers.Count > 0)
      {
        // Next(n) returns 0 to n-1, so each enabled customer is equally likely.
        var pickIndex = rng.Next(enabledCustomers.Count);
        return enabledCustomers[pickIndex];
      }
      return Empty;
    }

    /// Get a customer from its index, 
    /// or an empty customer if out of range
    public static OrderCustomer FromIndex(int index)
    {
      // Negative or too-large indexes yield Empty.
      if (0 <= index && index < Orders.Customers.Count)
      { return Orders.Customers[index].Data; }
      return Empty;
    }

    public static IEnumerable<(int, int)> GetUnfiltered(int? level = null)
    {
      // A null level counts as 0; flavor levels are not checked here, unlike in GetFiltered.
      level = level ?? 0;
      foreach (var customer in Orders.Customers)
      {
        if (customer.Level <= level)
        {
          int i = 0, sz = customer.FlavorList.Count;
          while (i < sz)
          {
            // Each customer yields one pair per flavor, e.g. customer index 2 with 3 flavors gives
            // (2,0), (2,1), (2,2).
            yield return (customer.Index, i);
            ++i;
          }
        }
      }
    }

    public static IEnumerable<(int, int)> GetFiltered(IEnumerable<Token.EFilterType> validTypes, int? level = null)
    {
      // An empty type list skips filtering and returns every pair up to the level.
      if (validTypes.Count() == 0) { return GetUnfiltered(level); }

      var unfilteredCombinations = new List<(int CustomerIndex, int FlavorIndex)>();
      var filteredCombinations = new List<(int CustomerIndex, int FlavorIndex)>();
      level = level ?? 0;
      foreach (var customer in Orders.Customers)
      {
        if (customer.Level <= level)
        {
          for (int i = 0, k = customer.FlavorList.Count; i < k; i++)
          {
            var flavor = customer.FlavorList[i];
            var filter = flavor.TokenFilter;
            if (flavor.Level <= level)
            {
              // A flavor without its own filter inherits the customer's; if both are blank the
              // pair counts as unfiltered.
              if (string.IsNullOrWhiteSpace(filter))
              {
                filter = customer.TokenFilter;
              }
              if (string.IsNullOrWhiteSpace(filter))
              {
                unfilteredCombinations.Add((customer.Index, i));
              }
              else
              {
                var flavorTypes = Token.ParseFilterTypes(filter);
                // The pair matches when any parsed filter type also appears in validTypes.
                if (flavorTypes.Intersect(validTypes).Count() > 0)
                {
                  filteredCombinations.Add((customer.Index, i));
                }
              }
            }
          }
        }
      }
      // When nothing qualifies at all, this falls back to GetUnfiltered with no level, i.e. level
      // 0, not the caller's level.
      if (filteredCombinations.Count == 0 && unfilteredCombinations.Count == 0)
      {
        return GetUnfiltered();
      }
      // Matching pairs win; unfiltered pairs are returned only when no filter matched.
      return filteredCombinations.Count > 0
        ? filteredCombinations
        : unfilteredCombinations;
    }

    public override string ToString() => $"Id={Index}, {Title} @ <{X}, {Y}>";
  }

  /// <summary>
  /// Flavor row tied to its customer by CustomerID; a non-blank TokenFilter takes precedence over
  /// the customer's own filter in GetFiltered.
  /// </summary>
  public class OrderCustomerFlavor : Generic.BaseData
  {
    /// <summary>
    /// Returned by PickFlavor and FlavorFromIndex when no flavor fits.
    /// </summary>
    public static readonly OrderCustomerFlavor Empty = new OrderCustomerFlavor();

    public int Level { get; set; } = 0;                                 // TableLoader.Level
    public string CustomerID { get; set; } = string.Empty;              // TableLoader.CustomerId
    public string TokenFilter { get; set; } = string.Empty;             // TableLoader.TokenFilter
    public string TextID { get; set; } = string.Empty;                  // TableLoader.TextId
    public string MadEmoji { get; set; } = string.Empty;                // TableLoader.MadEmoji
    public string HappyEmoji { get; set; } = string.Empty;              // TableLoader.HappyEmoji

    public string Text => TextID.LocString();
  }
}
