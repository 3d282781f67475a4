using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;
using Game.Data.Extensions;
using Game.Utils.TokenTables;

namespace Game.Data
{
  public class DynamicTokenTable : List<ITokenTableEntry>, ITokenTable
  {
    public enum EAmountType {
      NaturalNonNull,
      Natural,
      Integer,
    }
    public enum EInvalidAmountAction {
      Refuse,
      Limit,
    }

    /// <summary>
    /// Shared instance; any caller mutating it changes it for every user.
    /// </summary>
    public static readonly ITokenTable Empty = new DynamicTokenTable(EAmountType.Integer, EInvalidAmountAction.Refuse);

    public EAmountType AmountType { get; set; }
    public EInvalidAmountAction InvalidAmountAction { get; set; }

    #region Constructor & Helpers

    /// Default contructor
    public DynamicTokenTable(EAmountType amountType = EAmountType.Integer, EInvalidAmountAction invalidAmountAction = EInvalidAmountAction.Refuse)
    {
      AmountType = amountType;
      InvalidAmountAction = invalidAmountAction;
    }

    /// Contructor initializing one token/amount pair
    public DynamicTokenTable(Token token, int amount, EAmountType amountType = EAmountType.Integer, EInvalidAmountAction invalidAmountAction = EInvalidAmountAction.Refuse)
      : this(amountType, invalidAmountAction) { FastSet(token, amount); }

    /// Contructor initializing one token/amount pair
    public DynamicTokenTable(ITokenTableEntry entry, EAmountType amountType = EAmountType.Integer, EInvalidAmountAction invalidAmountAction = EInvalidAmountAction.Refuse)
      : this(amountType, invalidAmountAction)
    { if (entry != null) { FastSet(entry.Token, entry.Amount); } }

    /// Contructor cloning an existing generic table
    /// WARNING: Amounts are copied from reference
    public DynamicTokenTable(IEnumerable<ITokenTableEntry> entries, EAmountType amountType = EAmountType.Integer, EInvalidAmountAction invalidAmountAction = EInvalidAmountAction.Refuse)
      : this(amountType, invalidAmountAction) { entries.ForEach(e => FastSet(e.Token, e.Amount)); }

    /// Contructor expanding a slimmer table
    DynamicTokenTable(Dictionary<string, int> slimTable, EAmountType amountType = EAmountType.Integer, EInvalidAmountAction invalidAmountAction = EInvalidAmountAction.Refuse)
      : this(amountType, invalidAmountAction)
    {
      foreach (var slimEntry in slimTable)
      {
        // Keys that do not resolve to a token are skipped rather than stored with a null token.
        var t = slimEntry.Key.ToToken();
        if (t != null)
        {
          FastSet(t, slimEntry.Value);
        }
      }
    }

    /// <summary>
    /// Null input gives null rather than an empty table.
    /// </summary>
    public static DynamicTokenTable Create(Dictionary<string, int> table) => table == null ? null : new DynamicTokenTable(table);
    public static DynamicTokenTable Create(IEnumerable<ITokenTableEntry> entries) => entries == null ? null : new DynamicTokenTable(entries);

    internal class Entry : ITokenTableEntry
    {
      public Token Token { get; }
      public int Amount { get; set; }
      public Entry(Token t, int a) { Token = t; Amount = a; }
      public Entry(ITokenTableEntry other) : this(other.Token, other.Amount) { }
      public Entry(string id, int a) : this(id.ToToken(), a) { }
      public Entry(KeyValuePair<string, int> entry) : this(entry.Key, entry.Value) { }
      public override string ToString() => $"Token = {Token?.Id}, Amount = {Amount}";
    }

    #endregion

    /// Check validity of amount and coerce it when possible
    bool _ValidateAmount(ref int amount)
    {
      // Amounts of 0 count as valid unless the type is NaturalNonNull, and Integer tables accept
      // any amount, negatives included.
      if ((amount > 0 || amount == 0 && AmountType != EAmountType.NaturalNonNull)
        || AmountType == EAmountType.Integer)
      {
        return true;
      }
      else if (InvalidAmountAction == EInvalidAmountAction.Refuse)
      { return false; }
      else if (AmountType == EAmountType.NaturalNonNull)
      {
        // Limit clamps up to the minimum instead, e.g. -3 becomes 1 here, or 0 below for Natural.
        amount = Math.Max(1, amount);
        return true;
      }
      else
      {
        amount = Math.Max(0, amount);
        return true;
      }
    }

    /// Non-ensuring, faster versions of AddPair and SetPair
    public void FastAdd(Token token, int amount)
    { FastSet(token, amount); }

    /// Non-ensuring, faster versions of AddPair and SetPair
    public void FastSet(Token token, int amount, int? insertIndex = null)
    {
      // FastSet never validates and never looks for an existing entry, so it can create duplicates
      // of a token.
      if (insertIndex != null)
      { Insert(insertIndex.Value, new Entry(token, amount)); }
      else
      { Add(new Entry(token, amount)); }
    }

    /// Appends a token if its amount is valid
    public void Insert(Token token, int amount)
    {
      // An invalid amount under Refuse is dropped silently and nothing is appended.
      if (_ValidateAmount(ref amount))
      { Add(new Entry(token, amount)); }
    }

    /// Looks for a token and sets its amount. If not found, it is inserted
    public void Set(Token token, int amount)
    {
      // OfType<Entry> skips entries of other ITokenTableEntry types, so a matching foreign entry
      // is treated as missing and a second entry gets inserted.
      var entry = this.Where(e => e.Token == token).OfType<Entry>().FirstOrDefault();
      if (entry == null)
      {
        Insert(token, amount);
      }
      else if (_ValidateAmount(ref amount))
      {
        entry.Amount = amount;
      }
    }

    /// Looks for a token and adds an amount to it. If not found, it is inserted
    public int Add(Token token, int amount)
    {
      var entry = this.Where(e => e.Token == token).OfType<Entry>().FirstOrDefault();
      if (entry == null)
      {
        // The returned value is the requested amount even when Insert refused it and nothing was
        // stored.
        Insert(token, amount);
        return amount;
      }
      else
      {
        // The sum is validated, not the delta: with NaturalNonNull and Limit, 2 + (-5) = -3 is
        // clamped to 1.
        amount = entry.Amount + amount;
        if (_ValidateAmount(ref amount))
        {
          entry.Amount = amount;
        }
        return entry.Amount;
      }
    }

    /// Adds all entries of another generic token table onto this one
    public void Add(ITokenTable table)
    {
      if (table == null) return;
      // Goes through the validating Add, so each incoming amount is merged into any existing
      // entry.
      table.ForEach(e => Add(e.Token, e.Amount));
    }

    /// Non-ensuring version of Add(ITokenTable) above
    public void FastAdd(ITokenTable table)
    {
      if (table == null) return;
      // Add(e) is the List.Add overload, so entries are appended as they are, unvalidated and
      // unmerged, sharing the same entry objects.
      table.ForEach(e => Add(e));
    }

    /// Checks if a given token is part of the table
    public bool Contains(Token t) =>
        this.Count(e => e.Token == t) > 0;

    /// Returns a dictionnary of uniques IDs as keys and corresponding amounts
    public Dictionary<string, int> ToSlim()
    {
      // Duplicate ids are summed, e.g. two entries of 3 and 4 for one id give a single 7.
      return new Dictionary<string, int>(this.Select(e => e.Token.Id).Distinct().ToDictionary(
          id => id, id => this.Where(e => e.Token.Id == id).Sum(e => e.Amount)));
    }
  }
}
