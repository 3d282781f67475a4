/*
 * Runs a seven-column digging board held as a deque of cell rows, where spending a tool token
 * breaks cells, clears fog and can scroll the board upward. _UseTool checks a request and
 * withdraws the token from the inventory, and only the withdrawal callback breaks cells and enters
 * Unveiling. Callers then step NextState until Idle. Each step tries _AutoScrollBoard, which
 * scrolls one row when Empty cells connect the top row to the last visible row; _FillBoard then
 * generates new rows and fog is cleared from the top. Rows carry absolute indices, and _rowCounter
 * maps them to deque positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Game.Attributes;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;

using Game.Components.PlayerProfile;

namespace Game.Components.Gameplay.MiniGames
{

  [Ixtarex.Engine.ComponentAttribute("MiniGames/", false)]
  public class DiggerMiniGameComponent : MiniGameComponent
  {

    #region CONSTS
    /// <summary>
    /// _GenerateRow draws the first four values with _rng.Next(4), so reordering them changes
    /// generation; COUNT is never generated.
    /// </summary>
    public enum ECellType { Empty = 0, Friable, Solid, Unbreakable, COUNT };

    public const int NUM_COLUMNS = 7;
    public const int NUM_VISIBLE_ROWS = 6;
    /// <summary>
    /// One bit per column in _AnalyzeRow's layout, with column 0 as 0x40 and column 6 as 0x01; the
    /// seven bits must match NUM_COLUMNS.
    /// </summary>
    public const uint ENTIRE_ROW_SIGNATURE = 0x_7F;
    #endregion

    #region LIFTCYCLE
    /// <summary>
    /// Next time _DEBUG_AutoPlay may act; it is pushed ten seconds past ServerTime.Now on each
    /// attempt.
    /// </summary>
    private System.DateTime _nextPlay = System.DateTime.MinValue;
    #endregion

    #region TYPES
    public interface ICell
    {
      DiggerMiniGameComponent Owner      { get; }
      int                     Column     { get; }
      int                     Row        { get; }
      int                     EffectiveRow { get; }
      ECellType               Type       { get; }
      bool                    Fogged     { get; }
      string                  UniqueID   { get; }
    }

    /// <summary>
    /// Plain-data form of the board used by __Rows for state sync; a Cell is itself a SyncCell, so
    /// rows convert by reference.
    /// </summary>
    public class SyncRow
    {
      public List<SyncCell> cells;
      public SyncRow() {}
      public SyncRow(SyncCell[] row) { this.cells = row.ToList(); }
    }

    public class SyncCell
    {
      public int column;
      public int row;
      public ECellType type;
      public bool fogged;
      public SyncCell() { }
    }

    public delegate void GameHandler(DiggerMiniGameComponent game);

    public delegate void CellHandler(ICell cell);

    /// <summary>
    /// _UseTool accepts a tool only in Idle; Unveiling follows a successful tool use and Scrolling
    /// follows each auto-scroll.
    /// </summary>
    public enum EState { Idle, Unveiling, Scrolling }
    #endregion

    #region DATA
    public event GameHandler OnStateChanged;
    public event GameHandler OnBoardScrolled;
    public event CellHandler OnCellUnfogged;
    public event CellHandler OnCellDestroyed;

    private EState _state = EState.Idle;
    /// <summary>
    /// Index 0 is the top row; _FillBoard keeps NUM_VISIBLE_ROWS + 1 rows, and the last one lies
    /// beyond the rows that _AutoScrollBoard checks.
    /// </summary>
    private Rows _rows = new Rows();
    /// <summary>
    /// Number of rows scrolled off the top, which is also the absolute index of _rows[0];
    /// Cell.EffectiveRow subtracts it from a cell's stored row.
    /// </summary>
    private int _rowCounter = 0;
    private System.Random _rng = new System.Random();
    #endregion

    #region ACCESSORS
    public int RowCounter { get { return _rowCounter; } }
    [TemplateOverride(true)]
    [System.ComponentModel.Browsable(false)]
    public EState __State { get { return _state; } set { _state = value; } }
    [System.ComponentModel.Browsable(false)]
    [TemplateOverride(true)]
    public int __RowCounter { get { return _rowCounter; } set { _rowCounter = value; } }
    /// <summary>
    /// The setter rebuilds cells without touching _rowCounter, so __RowCounter must match the rows'
    /// stored indices or EffectiveRow will point at the wrong deque slots.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    [TemplateOverride(true)]
    public List<SyncRow> __Rows { get { return _rows.Select(r =>
      {
        var row = r as SyncCell[];
        return new SyncRow(row);
      }).ToList(); }
      set { _LoadCells(value); } }
    #endregion

    #region INTERNAL
    /// <summary>
    /// Each synced row must carry NUM_COLUMNS cells, since _AddRow(SyncRow) reads that many by
    /// index.
    /// </summary>
    private void _LoadCells(List<SyncRow> rows)
    {
      _rows.Clear();
      for (int i = 0, e = rows.Count; i < e; ++i)
      {
        _AddRow(rows[i]);
      }
    }

    private void _SetState(EState state)
    {
      _state = state;
      if (OnStateChanged != null)
      {
        OnStateChanged(this);
      }
    }

    /// <summary>
    /// Pairs each token flagged as a digger tool with the amount the inventory holds.
    /// </summary>
    private IEnumerable<KeyValuePair<Token, int>> _GetTools()
    {
      var inv = Inventory;
      return Tokens.Table.Where(t => t.IsGameDiggerTool()).Select(t => new KeyValuePair<Token, int>(t, inv.GetToken(t)));
    }

    /// <summary>
    /// The absolute index is the counter plus the current length, e.g. counter 3 with 7 rows gives
    /// 10, which keeps EffectiveRow equal to the deque position.
    /// </summary>
    private Cell[] _AddRow(ECellType type = ECellType.Empty, bool fogged = true)
    {
      int rowIdx = _rowCounter + _rows.Count;
      var newRow = new Cell[NUM_COLUMNS];
      for (int i = 0, e = newRow.Length; i < e; ++i)
      {
        newRow[i] = new Cell();
        newRow[i].Init(this, i, rowIdx, type, fogged);
      }
      _rows.PushBack(newRow);
      return newRow;
    }

    private Cell[] _AddRow(SyncRow syncRow)
    {
      var newRow = new Cell[NUM_COLUMNS];
      for (int i = 0, e = newRow.Length; i < e; ++i)
      {
        newRow[i] = new Cell();
        newRow[i].Init(this, syncRow.cells[i]);
      }
      _rows.PushBack(newRow);
      return newRow;
    }

    private void _SetRow(Cell[] row, ECellType type)
    {
      for (int i = 0, e = row.Length; i < e; ++i)
      {
        row[i].type = type;
      }
    }

    /// <summary>
    /// Shifts left once per column, so column 0 ends as the highest of seven bits; e.g. Unbreakable
    /// cells at columns 0 and 6 give 0x41.
    /// </summary>
    private uint _AnalyzeRow(Cell[] row, ECellType cellType)
    {
      uint signature = 0;
      for (int i = 0, e = row.Length; i < e; ++i)
      {
        signature <<= 1;
        if (row[i].type == cellType)
        {
          signature |= 1;
        }
      }
      return signature;
    }

    /// <summary>
    /// True only when all seven cells are Unbreakable.
    /// </summary>
    private bool _IsRowPassable(Cell[] row)
    {
      uint rowSignature = _AnalyzeRow(row, ECellType.Unbreakable);
      return rowSignature == ENTIRE_ROW_SIGNATURE;
    }

    /// <summary>
    /// The complement also sets the 25 upper bits, so the mask trims the result back to seven
    /// columns; e.g. rows blocked at 0x41 and at 0x3E leave 0.
    /// </summary>
    private uint _AnalyzePaths(Cell[] row1, Cell[] row2)
    {
      uint sig1 = ~_AnalyzeRow(row1, ECellType.Unbreakable);
      uint sig2 = ~_AnalyzeRow(row2, ECellType.Unbreakable);
      return sig1 & sig2 & ENTIRE_ROW_SIGNATURE;
    }

    private bool _CanPassThrough(Cell[] row1, Cell[] row2)
    {
      return _AnalyzePaths(row1, row2) != 0;
    }

    /// <summary>
    /// Walks bits from the lowest and maps bit i to column 6 - i, so 0x41 yields column 6 and then
    /// column 0.
    /// </summary>
    private IEnumerable<Cell> _GetCells(Cell[] row, uint signature)
    {
      for (int i = 0; signature != 0; signature >>= 1, ++i)
      {
        if ((signature & 1) != 0)
        {
          int colIdx = (NUM_COLUMNS - 1) - i;
          yield return row[colIdx];
        }
      }
    }

    // Append new rows to the board up until it is entirely visibly
    private void _FillBoard()
    {
      // On an empty board prevRow is null, so the first pass adds the two fixed starting rows.
      Cell[] prevRow = _rows.Count > 0 ? _rows[_rows.Count - 1] : null;
      while (_rows.Count < NUM_VISIBLE_ROWS + 1)
      {
        prevRow = _CreatePattern(prevRow);
      }
    }

    // Create a new row for the board
    private Cell[] _CreatePattern(Cell[] prevRow)
    {
      // Generated rows start fogged and get their types from _GenerateRow.
      if (prevRow != null)
      {
        var newRow = _AddRow();
        _GenerateRow(newRow, prevRow);
        return newRow;
      }
      else
      {
        // Starting board: an unfogged Empty row above an unfogged Friable row.
        _AddRow(ECellType.Empty, false);
        return _AddRow(ECellType.Friable, false);
      }
    }

    private void _GenerateRow(Cell[] row, Cell[] prevRow)
    {
      if (prevRow != null)
      {
        // Rerolls all seven cells until some column is non-Unbreakable in both rows, so
        // consecutive rows always share an open column.
        do
        {
          _GenerateRow(row);
        }
        while (!_CanPassThrough(row, prevRow));
      }
      else
      {
        // Without a previous row, only a fully Unbreakable row is rejected.
        do
        {
          _GenerateRow(row);
        }
        while (_AnalyzeRow(row, ECellType.Unbreakable) == ENTIRE_ROW_SIGNATURE);
      }
    }

    private void _GenerateRow(Cell[] row)
    {
      for (int i = 0, e = row.Length; i < e; ++i)
      {
        // Next(4) yields 0 to 3, giving Empty, Friable, Solid or Unbreakable with equal chance.
        row[i].type = (ECellType)_rng.Next(4);
      }
    }

    /// <summary>
    /// Any other token breaks nothing.
    /// </summary>
    private void _DestroyCells(Token tool, Cell cell)
    {
      if (tool == Token.GameDiggerOneToken)
      {
        _DestroyCell(cell);
      }
      else if (tool == Token.GameDiggerRowToken)
      {
        _DestroyRow(cell);
      }
      else if (tool == Token.GameDiggerAoEToken)
      {
        _DestroyArea(cell);
      }
    }

    private void _DestroyCell(Cell origin)
    {
      if (origin != null)
      {
        // SwapIf takes the new type first, so Solid becomes Friable or else Friable becomes Empty;
        // the short-circuit stops a Solid cell from dropping two levels in one hit, and Empty or
        // Unbreakable cells get no event and no fog change.
        if (origin.SwapIf(ECellType.Friable, ECellType.Solid) || origin.SwapIf(ECellType.Empty, ECellType.Friable))
        {
          if (OnCellDestroyed != null)
          {
            OnCellDestroyed(origin);
          }

          // Fog spreads from the broken cell through any Empty cells it now touches.
          _RemoveFog(origin);
        }
      }
    }

    /// <summary>
    /// Spreads left and right but leaves the origin unhit; each side continues only while the cell
    /// just hit ended Empty, so Friable cells are passed through and a Solid cell stops that side.
    /// </summary>
    private void _DestroyRow(Cell origin)
    {
      var leftCell  = origin.LeftCell;
      var rightCell = origin.RightCell;
      while (leftCell != null || rightCell != null)
      {
        if (leftCell != null)
        {
          _DestroyCell(leftCell);
          leftCell = (leftCell.type == ECellType.Empty) ? leftCell.LeftCell : null;
        }
        if (rightCell != null)
        {
          _DestroyCell(rightCell);
          rightCell = (rightCell.type == ECellType.Empty) ? rightCell.RightCell : null;
        }
      }
    }

    /// <summary>
    /// Hits each of the eight neighbours once and leaves the origin unhit; neighbours past the edge
    /// are null and _DestroyCell ignores them.
    /// </summary>
    private void _DestroyArea(Cell origin)
    {
      _DestroyCell(origin.LeftCell);
      _DestroyCell(origin.RightCell);
      var topCell = origin.TopCell;
      var bottomCell = origin.BottomCell;
      _DestroyCell(topCell);
      _DestroyCell(bottomCell);
      _DestroyCell(topCell?.LeftCell);
      _DestroyCell(topCell?.RightCell);
      _DestroyCell(bottomCell?.LeftCell);
      _DestroyCell(bottomCell?.RightCell);
    }

    /// <summary>
    /// Clears the fog reachable from every top-row cell.
    /// </summary>
    private void _RemoveFog()
    {
      var currRow = _rows[0];

      for (int i = 0; i < NUM_COLUMNS; ++i)
      {
        _RemoveFog(currRow[i]);
      }
    }

    /// <summary>
    /// Breadth-first walk: each reached cell is unfogged, but only Empty cells enqueue their
    /// neighbours, so the first non-empty cell in each direction is revealed and stops the spread.
    /// Null edge neighbours are skipped, and visited relies on Cell equality by position.
    /// </summary>
    private void _RemoveFog(Cell origin)
    {
      var visited = new HashSet<Cell>();
      var queue = new LinkedList<Cell>();
      queue.AddLast(origin);
      while (queue.Count > 0)
      {
        var cell = queue.First.Value;
        queue.RemoveFirst();
        if (cell != null)
        {
          if (visited.Contains(cell))
          {
            continue;
          }
          visited.Add(cell);
          if (cell.fogged)
          {
            cell.fogged = false;
            if (OnCellUnfogged != null)
            {
              OnCellUnfogged(cell);
            }
          }
          if (cell.type == ECellType.Empty)
          {
            queue.AddLast(cell.LeftCell);
            queue.AddLast(cell.RightCell);
            queue.AddLast(cell.TopCell);
            queue.AddLast(cell.BottomCell);
          }
        }
      }
    }

    /// <summary>
    /// The counter rises before PopFront and _FillBoard so the remaining cells keep matching deque
    /// indices and the new row gets the next absolute index, e.g. counter 0 with rows 0-6 becomes
    /// counter 1 with rows 1-7.
    /// </summary>
    private void _ScrollBoard(int numRows = 1)
    {
      for (int i = 0; i < numRows; ++i)
      {
        ++_rowCounter;
        _rows.PopFront();
        _FillBoard();
        _RemoveFog();
        if (OnBoardScrolled != null)
        {
          OnBoardScrolled(this);
        }
      }
    }

    private bool _AutoScrollBoard()
    {
      // Scroll the board until we hit a row that is not fully passable.
      uint currSig = _AnalyzeRow(_rows[0], ECellType.Empty);
      // currSig holds the columns reached in the row above; each row keeps only its Empty cells
      // under them, e.g. 0x08 above and empties at 0x0C give 0x08.
      for (int i = 1, e = NUM_VISIBLE_ROWS; i < e; ++i)
      {
        uint nextSig = _AnalyzeRow(_rows[i], ECellType.Empty);
        uint sig = nextSig & currSig;
        if (sig == 0) // Obstruction found!
        {
          break;
        }
        else if (i == NUM_VISIBLE_ROWS - 1) // End of row reached, time to scroll
        {
          // Reaching the last visible row, index 5, scrolls one row and returns; NextState calls
          // back here for further scrolls.
          _SetState(EState.Scrolling);
          _ScrollBoard();
          return true;
        }
        else
        {
          // Widens the reached columns along horizontal runs of Empty cells, e.g. reaching column
          // 3 with column 4 also Empty gives 0x0C.
          currSig = sig;
          foreach (var cell in _GetCells(_rows[i], sig))
          {
            var otherCell = cell.LeftCell;
            while (otherCell != null && otherCell.type == ECellType.Empty)
            {
              currSig |= otherCell.Signature;
              otherCell = otherCell.LeftCell;
            }
            otherCell = cell.RightCell;
            while (otherCell != null && otherCell.type == ECellType.Empty)
            {
              currSig |= otherCell.Signature;
              otherCell = otherCell.RightCell;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Idle does nothing; the other states become or stay Scrolling while a scroll happens and drop
    /// to Idle once none does, so callers loop until Idle.
    /// </summary>
    private void _NextState()
    {
      if (_state == EState.Unveiling)
      {
        if (!_AutoScrollBoard())
        {
          _SetState(EState.Idle);
        }
      }
      else if (_state == EState.Scrolling)
      {
        if (!_AutoScrollBoard())
        {
          _SetState(EState.Idle); // scrolling complete, wait for something more exciting to happen.
        }
      }
    }

    private void _UseTool(string toolId, int cellColumn, int cellEffectiveRow)
    {
      // Bad requests raise a game error, while a fogged, Unbreakable or mismatched target is
      // ignored silently and spends nothing.
      if (_state != EState.Idle)
      {
        RaiseGameError(new InternalGameError("The game is not in a state allowing to use a tool."));
        return;
      }

      var tool = toolId.ToToken();
      if (tool == null)
      {
        RaiseGameError(new InternalGameError("Unknown tool."));
        return;
      }
      if (!tool.IsGameDiggerTool())
      {
        RaiseGameError(new InternalGameError("Invalid tool."));
        return;
      }
      if (cellEffectiveRow < 0 || cellEffectiveRow >= _rows.Count)
      {
        RaiseGameError(new InternalGameError("Invalid row. Cell not located on the board."));
        return;
      }
      var currRow = _rows[cellEffectiveRow];
      if (cellColumn < 0 || cellColumn >= currRow.Length)
      {
        RaiseGameError(new InternalGameError("Invalid column. Cell not located on the board."));
        return;
      }
      var cell = currRow[cellColumn];
      if (cell.fogged)
      {
        return;
      }
      if (cell.Type == ECellType.Unbreakable)
      {
        return;
      }
      // The single-cell tool needs a non-empty target, while the row and area tools must be aimed
      // at an Empty cell.
      if (tool == Token.GameDiggerOneToken)
      {
        if (cell.Type == ECellType.Empty)
        {
          return;
        }
      }
      else if (cell.Type != ECellType.Empty)
      {
        return;
      }
      // Withdraws one unit of the tool; cells break and Unveiling starts only in the callback,
      // after a successful withdrawal.
      var context = new InventoryComponent.OperationContext(new Game.Utils.TokenTables.BaseTokenTable(tool, 1), 
                                                            InventoryComponent.OperationContext.EReason.MiniGame,
                                                            InventoryComponent.OperationContext.EInteraction.OnlyIfError,
                                                            0,
                                                            false,
                                                            null,
                                                            false,
                                                            null,
                                                            true,
                                                            "",
                                                            GameObject,
                                                            null,
                                                            null,
                                                            true,
                                                            null,
                                                            null,
                                                            (success) =>
       {
         if (success)
         {
           _DestroyCells(tool, cell);
           _SetState(EState.Unveiling);
         }
       });
      Inventory.Withdraw(context);
    }
    #endregion

    #region API
    public void NextState()
    {
      _NextState();
    }

    /// <summary>
    /// EffectiveRow comes from the cell owner's counter, so the cell should belong to this board.
    /// </summary>
    public void UseTool(Token tool, ICell cell)
    {
      _UseTool(tool?.Id, cell.Column, cell.EffectiveRow);
    }
    #endregion
    
    #region POLYMORPHISM
    /// <summary>
    /// Builds the starting board and reveals what is reachable from the top row.
    /// </summary>
    public override void OnPostStart()
    {
      base.OnPostStart();
      _FillBoard();
      _RemoveFog();
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      _DEBUG_PrintBoard();
      _DEBUG_AutoPlay();
    }
    #endregion
    
    #region DEBUG
    /// <summary>
    /// Double-ended so that scrolling pops the top row while generation pushes rows at the bottom.
    /// </summary>
    private class Rows : Deque<Cell[]> { }

    private class Cell : SyncCell, ICell
    {
      private DiggerMiniGameComponent _owner;
      
      public DiggerMiniGameComponent Owner    { get { return _owner; } }
      public int                     Column   { get { return column; } }
      public int                     Row      { get { return row; } }
      /// <summary>
      /// Turns the absolute row into a deque index, e.g. row 10 with counter 3 is _rows[3].
      /// </summary>
      public int                     EffectiveRow { get { return Row - _owner.RowCounter; } }
      public ECellType               Type     { get { return type; } }
      public bool                    Fogged   { get { return fogged; } }
      public string                  UniqueID { get { return type != ECellType.Empty ? type.ToString().ToLower() : "none"; } }
      /// <summary>
      /// Neighbour lookups read the owner's current rows and return null past the board edges.
      /// </summary>
      public Cell                    LeftCell { get { return column > 0 ? _owner._rows[EffectiveRow][column - 1] : null; } }
      public Cell                    RightCell { get { return column < NUM_VISIBLE_ROWS ? _owner._rows[EffectiveRow][column + 1] : null; } }
      public Cell                    TopCell  { get { return EffectiveRow > 0 ? _owner._rows[EffectiveRow - 1][column] : null; } }
      public Cell                    BottomCell { get { return EffectiveRow < _owner._rows.Count - 1 ? _owner._rows[EffectiveRow + 1][column] : null; } }
      /// <summary>
      /// Uses the same bit layout as _AnalyzeRow, with column 0 as 0x40 and column 6 as 0x01.
      /// </summary>
      public uint                    Signature { get { return (uint)1 << ((NUM_COLUMNS - 1) - column); } } // Only used for row analysis.
      
      internal void Init(DiggerMiniGameComponent owner, int column_, int row_, ECellType type_ = ECellType.Empty, bool fogged_ = true) 
      {
        _owner = owner;
        column = column_;
        row = row_;
        type = type_;
        fogged = fogged_;
      }

      internal void Init(DiggerMiniGameComponent owner, SyncCell other)
      {
        _owner = owner;
        column = other.column;
        row = other.row;
        type = other.type;
        fogged = other.fogged;
      }

      /// <summary>
      /// The first argument is the type that gets set and the second is the type required.
      /// </summary>
      internal bool SwapIf(ECellType newType, ECellType oldType)
      {
        if (type == oldType)
        {
          type = newType;
          return true;
        }
        return false;
      }

      /// <summary>
      /// Equality and hashing use only row and column, so HashSet lookups in _RemoveFog match cells
      /// by position whatever their type.
      /// </summary>
      public override bool Equals(object obj)
      {
        var other = obj as Cell;
        return other != null && (other.row == row && other.column == column);
      }

      public override int GetHashCode()
      {
        return string.Format("r={0}, c={1}", row, column).GetHashCode();
      }

      public override string ToString()
      {
        return string.Format("<{0}, {1}> : {2}", column, row, type);
      }
    }

    private void _DEBUG_PrintBoard(bool clearScreen = true, string label = null)
    {
    }

    private void _DEBUG_AutoPlay()
    {
      // Acts at most once per ten seconds; after a move it steps NextState until Idle.
      if (!_nextPlay.IsValid() || _nextPlay.IsPast())
      {
        _nextPlay = ServerTime.Now.AddSeconds(10.0);
        if (DEBUG_PlayRandom())
        {
          _DEBUG_PrintBoard(false, "After playing.");
          while (_state != EState.Idle)
          {
            NextState();
            _DEBUG_PrintBoard(false, string.Format("After {0}.", _state));
          }
        }
      }
    }

    public bool DEBUG_PlayRandom()
    {
      return false;
    }
    #endregion
  }
}
