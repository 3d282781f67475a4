using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.Gameplay.MiniGames {
  [Component("MiniGames/")]
  public class Match3MiniGameComponent : MiniGameComponent, IFastAccess {
    #region Types And Constants
    
    public enum EState {
      Idle,
      Matching,
      Filling,
      Shuffling,
    }
    
    public enum ECellColour {
      Red,
      Green,
      Blue,
      Yellow,
      Purple,
      /// <summary>
      /// COUNT is the number of real colours and is used as the bound for random picks. Colours
      /// added must go before it. NONE sits at -1, outside that range.
      /// </summary>
      COUNT,
      NONE = -1
    }
    
    public enum ECellGrade {
      // Don't change the order or the values.
      Normal,
      Great,
      Super,
    }
    
    /// <summary>
    /// Bits 0 to 3 are the swap directions and bit 4 is activation, so Actionable is 0x1F. Matching
    /// and Falling are transient marks during resolution.
    /// </summary>
    [Flags]
    public enum ECellState {
      // Don't change the order or the values.
      SwappableLeft  = 1 << 0,
      SwappableRight = 1 << 1,
      SwappableUp    = 1 << 2,
      SwappableDown  = 1 << 3,
      Swappable      = SwappableLeft | SwappableRight | SwappableUp | SwappableDown,
      Activable      = 1 << 4,
      Actionable     = Swappable | Activable,

      Matching       = 1 << 5,
      Falling        = 1 << 6,
    }

    public const int NUM_COLUMNS = 7;
    public const int NUM_ROWS = 5;

    public delegate void GameHandler(Match3MiniGameComponent game);
    public delegate void CellsHandler(ICell cellOrigin, ICell cellDestination);
    public delegate void CellHandler(ICell cell);

    public interface ICell {
      Match3MiniGameComponent Owner { get; }
      Int32 Index { get; }

      ECellColour Colour { get; }
      ECellGrade Grade { get; }
      Boolean IsActivable { get; }
      Boolean IsSwappable { get; }
      
      String UniqueID { get; }
    }

    private class Cell : ICell {
      // Private.
      private Match3MiniGameComponent _owner;
      
      // Public - state.
      public Int32 column;
      public Int32 row;
      public ECellState states;
      public ECellColour colour;
      public ECellGrade grade;
      
      // Public - neighbours.
      public Cell LeftCell => column > 0 ? _owner._cells[_owner._ToIndex(column - 1, row)] : null;
      public Cell RightCell => column < Match3MiniGameComponent.NUM_COLUMNS -1  ? _owner._cells[_owner._ToIndex(column + 1, row)] : null;
      public Cell UpCell => row > 0 ? _owner._cells[_owner._ToIndex(column, row - 1)] : null;
      public Cell DownCell => row < Match3MiniGameComponent.NUM_ROWS -1 ? _owner._cells[_owner._ToIndex(column, row + 1)] : null;

      /// <summary>
      /// Each scan stops at the first tile of a different colour, so the counts only cover the
      /// unbroken run next to this cell.
      /// </summary>
      public IEnumerable<Cell> LeftMatches => _owner._ScanDir(this, (Cell c) => c.LeftCell, (Cell c) => CanMatch(c));
      public IEnumerable<Cell> RightMatches => _owner._ScanDir(this, (Cell c) => c.RightCell, (Cell c) => CanMatch(c));
      public IEnumerable<Cell> UpMatches => _owner._ScanDir(this, (Cell c) => c.UpCell, (Cell c) => CanMatch(c));
      public IEnumerable<Cell> DownMatches => _owner._ScanDir(this, (Cell c) => c.DownCell, (Cell c) => CanMatch(c));
      
      /// <summary>
      /// Holds only neighbours of the same colour, not this cell.
      /// </summary>
      public IEnumerable<Cell> AllMatches => LeftMatches.Concat(RightMatches).Concat(UpMatches).Concat(DownMatches);

      // Public - match counts.
      public Int32 VMatchCount => UpMatches.Count() + DownMatches.Count() + 1 /* this */;
      public Int32 HMatchCount => LeftMatches.Count() + RightMatches.Count() + 1 /* this */;
      /// <summary>
      /// The cell is counted in both the vertical and the horizontal count, so it is taken off
      /// once. For a run of 3 across and 3 down through this cell, 3 + 3 - 1 = 5.
      /// </summary>
      public Int32 MatchCount => VMatchCount + HMatchCount - 1 /* this */;

      // Public - global properties.
      public Match3MiniGameComponent Owner => _owner;
      public Int32 Index => _owner._ToIndex(column, row);
      
      // Public - local properties.
      public ECellColour Colour => colour;
      public ECellGrade Grade => grade;
      public Boolean IsActivable => states.TestAny(ECellState.Activable);
      public Boolean IsSwappable => states.TestAny(ECellState.Swappable);
      
      /// <summary>
      /// For example "red_great". An empty cell gives "none" whatever its grade.
      /// </summary>
      public String UniqueID => colour == ECellColour.NONE ? "none" : $"{colour.ToString().ToLower()}_{grade.ToString().ToLower()}";

      // Internal.
      internal Cell(Match3MiniGameComponent owner, Int32 column_, Int32 row_) {
        _owner = owner;
        column = column_;
        row = row_;
        Reset();
      }
      
      internal void Reset() {
        states = 0;
        colour = ECellColour.NONE;
        grade = ECellGrade.Normal;
      }
      
      internal Boolean CanMatch() {
        // Three in a row, this cell included, counts as a match. Two tiles on each side give 5.
        if (HMatchCount >= 3)
          return true;
          
        if (VMatchCount >= 3)
          return true;

        return false;
      }

      internal Boolean CanActivate() {
        switch (grade) {
          case ECellGrade.Normal: {
            return false;
          }
          case ECellGrade.Great:
          case ECellGrade.Super: {
            return true;
          }
        }
        return false;
      }
      
      internal Boolean CanMatch(Match3MiniGameComponent.Cell other) {
        return true
          && colour == other.colour
        ;
      }

      public override string ToString() => $"<{column}, {row}> : {grade} {colour}";
    }
    #endregion
    
    #region Events
    
    public event GameHandler OnStateChanged;
    public event CellsHandler OnCellFilled;
    
    #endregion
    
    #region States
    
    private EState _state = EState.Idle;
    private Cell[] _cells = new Cell[NUM_COLUMNS * NUM_ROWS];
    private Random _rng = new Random();
    
    #endregion
    
    #region Constructor
    
    public Match3MiniGameComponent() : base() {
      for (int row = 0, index = 0; row < Match3MiniGameComponent.NUM_ROWS; ++ row) {
        for (int column = 0; column < Match3MiniGameComponent.NUM_COLUMNS; ++ column, ++ index) {
          _cells[index] = new Cell(this, column, row);
        }
      }
    }
    
    #endregion
    
    #region Utility Functions
    
    /// <summary>
    /// Row-major layout: column 2, row 3 gives 7 * 3 + 2 = 23.
    /// </summary>
    private Int32 _ToIndex(Int32 col, Int32 row) => NUM_COLUMNS * row + col;
    private void _SetState(EState state) {
      _state = state;
      OnStateChanged?.Invoke(this);
    }
    
    private IEnumerable<Cell> _ScanDir(Cell cell, Func<Cell, Cell> selector, Predicate<Cell> predicate) {
      for (var selectedCell = selector(cell); selectedCell != null; selectedCell = selector(selectedCell)) {
        if (predicate(selectedCell))
          yield return selectedCell;
        else break;
      }
    }
    
    private void _ClearCell(Cell cell) {
      cell.colour = ECellColour.NONE;
      cell.grade = ECellGrade.Normal;
    }
    
    private void _SetCell(Cell cell) {
      // Next(COUNT) returns 0 to 4, so a spawned cell is never NONE.
      Int32 colour = _rng.Next((Int32)ECellColour.COUNT);
      cell.colour = (ECellColour)colour;
    }
    
    private void _CopyCell(Cell src, Cell dst) {
      dst.colour = src.colour;
      dst.grade = src.grade;
    }
    
    private void _MoveCell(Cell src, Cell dst) {
      _CopyCell(src, dst);
      _ClearCell(src);
    }
    
    private void _ExchangeCells(Cell cell1, Cell cell2) {
      var swapColour = cell1.colour;
      var swapGrade = cell1.grade;
      cell1.colour = cell2.colour;
      cell1.grade = cell2.grade;
      cell2.colour = swapColour;
      cell2.grade = swapGrade;
    }
    
    private void _ResetAll() {
      for(int index = 0, count = _cells.Length; index < count; ++ index) {
        _cells[index].Reset();
      }
    }

    private void _InitialFill() {
      Boolean canMatch;
      do {
        for(int index = 0, count = _cells.Length; index < count; ++ index) {
          _cells[index].Reset();
          _SetCell(_cells[index]);
        }

        // The board is refilled until it has no ready-made match and at least one move. Passing
        // markCells: true also leaves every cell's Activable and Swappable flags set for play.
        canMatch = _DetectMatches(markCells: false) || !_DetectActions(markCells: true);
      }
      while (canMatch);
    }

    private void _TriggerCell(Cell originCell) {
      // Visiting by index is what stops the loop. A Great cell enqueues itself and its neighbours,
      // and a Super cell enqueues itself again as part of its own colour. Without the set the
      // queue would never drain.
      var visited = new HashSet<Int32>();
      var queue = new Queue<Cell>();
      
      // Push.
      queue.Enqueue(originCell);
      
      while (queue.Count > 0) {
        // Pop.
        var cell = queue.Dequeue();
        
        // Visited?
        if (!visited.Add(cell.Index))
          continue;
        
        // Do our magic.
        switch (cell.grade) {
          case ECellGrade.Normal: {
            break;
          }
          case ECellGrade.Great: {
            // Trigger the cell and its surrounding cells.
            var up = Math.Max(0, cell.row - 1);
            var down = Math.Min(NUM_ROWS - 1, cell.row + 1);
            var left = Math.Max(0, cell.column - 1);
            var right = Math.Min(NUM_COLUMNS - 1, cell.column + 1);
            
            for (int row = up; row <= down; ++ row) {
              for (int col = left; col <= right; ++ col) {
                var cell2 = _cells[_ToIndex(col, row)];
                cell2.states |= ECellState.Matching;
                queue.Enqueue(cell2);
              }
            }            
            
            break;
          }
          case ECellGrade.Super: {
            // Trigger all cells of the same colour on the level.
            var cells = _cells.Where(c => c.colour == cell.colour).ToList();
            for (int r = 0, count = cells.Count; r < count; ++ r) {
              cells[r].states |= ECellState.Matching;
              queue.Enqueue(cells[r]);
            }
            
            break;
          }
            
        }
      }
    }
    
    /// <summary>
    /// Only empty cells are filled. The cell it pulls from is cleared, and _Fill reaches that cell
    /// later in the same column because rows are walked upwards.
    /// </summary>
    private void _FillCell(Cell cell) {
      // Empty cell only.
      if (cell.colour == ECellColour.NONE) {
        // Pull the nearest cell above.
        for (int above = cell.row - 1; above >= 0; -- above) {
          var aboveIndex = _ToIndex(cell.column, above);
          var aboveCell = _cells[aboveIndex];
          if (aboveCell.colour != ECellColour.NONE) {
            _MoveCell(aboveCell, cell);
            // By the time this fires, aboveCell is already empty. Handlers get its position, not
            // its old colour.
            OnCellFilled?.Invoke(aboveCell, cell);
            return;
          }
        }
        
        // Spawn.
        _ClearCell(cell);
        _SetCell(cell);
        OnCellFilled?.Invoke(null, cell);
      }
    }
    
    private void _Fill() {
      // Try to fill the cells with the ones above or with brand new ones.
      for (int col = 0; col < NUM_COLUMNS; ++ col) {
        // Rows go bottom to top, so every gap takes the nearest tile above it before anything is
        // spawned. Walking top to bottom would spawn new tiles under tiles that have not fallen
        // yet.
        for (int row = NUM_ROWS - 1; row >= 0; -- row) {
          _FillCell(_cells[_ToIndex(col, row)]);
        }
      }
    }
    
    private Boolean _IsMatchingAfterSwap(Cell cell1, Cell cell2) {
      var result = false;
      
      if (cell1 != null && cell2 != null) {
        // The exchange is undone straight after the test, so the board ends unchanged. A null
        // neighbour at the grid edge yields false.
        _ExchangeCells(cell1, cell2);
        result = cell1.CanMatch() || cell2.CanMatch();
        _ExchangeCells(cell1, cell2);
      }

      return result;
    }
    
    // Returns true if matches.
    private Boolean _DetectMatches(Boolean markCells) {
      var foundMatch = false;
      
      for (int index = 0, count = _cells.Length; index < count; ++ index) {
        var cell = _cells[index];
        if (cell.CanMatch()) {
          foundMatch = true;
          
          if (markCells) {
            cell.states |= ECellState.Matching;
          }
        }
      }
      
      return foundMatch;
    }
    
    // Returns true if activable or swappable.
    private Boolean _DetectActions(Boolean markCells) {
      var foundActions = false;

      for (int row = 0, index = 0; row < Match3MiniGameComponent.NUM_ROWS; ++ row) {
        // The index steps row-major, the same order as _ToIndex and the constructor, so it always
        // points at the cell at (column, row).
        for (int column = 0; column < Match3MiniGameComponent.NUM_COLUMNS; ++ column, ++ index) {
          var cell = _cells[index];
          var states = (ECellState)0;
          
          if (cell.CanActivate())
            states |= ECellState.Activable;
          
          if (_IsMatchingAfterSwap(cell, cell.LeftCell))
            states |= ECellState.SwappableLeft;
            
          if (_IsMatchingAfterSwap(cell, cell.RightCell))
            states |= ECellState.SwappableRight;
            
          if (_IsMatchingAfterSwap(cell, cell.UpCell))
            states |= ECellState.SwappableUp;
            
          if (_IsMatchingAfterSwap(cell, cell.DownCell))
            states |= ECellState.SwappableDown;
          
          if (markCells) {
            cell.states = states;
          }
          
          // Actionable covers the four swap bits and Activable. Any one of them counts as a move.
          foundActions = foundActions || states.TestAny(ECellState.Actionable);
        }
      }

      return foundActions;
    }
    
    private void _NextState() {
      switch (_state) {
        case EState.Idle: {
          break;
        }
        case EState.Matching: {
          // Clearing and setting Falling overwrite the old flags. Fresh move flags come only from
          // _DetectActions once Filling finds no match.
          var matching = _cells.Where(c => c.states.TestAny(ECellState.Matching)).ToList();
          for (int i = 0, count = matching.Count; i < count; ++ i) {
            _ClearCell(matching[i]);
            matching[i].states = ECellState.Falling;
          }
          
          _Fill();
          _SetState(EState.Filling);
          break;
        }
        case EState.Filling: {
          // Any match now ?
          if (_DetectMatches(markCells: true)) {
            // Trigger specials.
            _cells.Where(c => c.states.TestAny(ECellState.Matching)).ForEach(c =>  _TriggerCell(c));
            _SetState(EState.Matching);
          }
          else {
            var useful = _DetectActions(true);
            // No move is left, so the board is regenerated with a new random fill.
            if (!useful) {
              _InitialFill();
            }

            _SetState(EState.Idle);
          }
          break;
        }
        case EState.Shuffling: {
          _SetState(EState.Idle);
          break;
        }
      }
    }
    
    private void _ActivateCell(Int32 cellIdx) {
      // Moves are only taken while Idle. Input during a Matching or Filling step is dropped.
      if (_state != EState.Idle)
        return;

      // Safeguard.
      if (cellIdx < 0 || _cells.Length <= cellIdx)
        return;

      var cell = _cells[cellIdx];

      if (!cell.states.TestAny(ECellState.Activable))
        return;

      // Cancelling.
      if (cell.grade == ECellGrade.Normal)
        return;

      _TriggerCell(cell);
      _SetState(EState.Matching);
    }
    
    private void _SwapCells(Int32 cell1Idx, Int32 cell2Idx) {
      // Safeguards.
      if (cell1Idx < 0 || _cells.Length <= cell1Idx)
        return;
      
      if (cell2Idx < 0 || _cells.Length <= cell2Idx)
        return;

      // Lookup cells.
      var cell1 = _cells[cell1Idx];
      var cell2 = _cells[cell2Idx];

      if (!cell1.states.TestAny(ECellState.Swappable)) {
        return;
      }

      if (!cell2.states.TestAny(ECellState.Swappable)) {
        return;
      }

      // OK. Do the actual swapping.
      _ExchangeCells(cell1, cell2);
      
      // After swapping, one move is done. Mark any possible match and manage specials.
      cell1.AllMatches.Where(c => c.CanMatch()).ForEach(c => {
        c.states |= ECellState.Matching; 
        _TriggerCell(c);
      });
      
      cell2.AllMatches.Where(c => c.CanMatch()).ForEach(c => {
        c.states |= ECellState.Matching;
        _TriggerCell(c);
      });
      
      // Swapped cells that are part of a match are marked, and then any specials on them are set off.
      if (cell1.CanMatch())
        cell1.states |= ECellState.Matching;
      if (cell2.CanMatch())
        cell2.states |= ECellState.Matching;
      
      _TriggerCell(cell1);
      _TriggerCell(cell2);
      
      _SetState(EState.Matching);
    }

    #endregion
    
    #region Public API
    
    public void NextState() {
      _NextState();
    }

    public void ActivateCell(ICell cell) {
      _ActivateCell(cell.Index);
    }

    public void SwapCells(ICell cell1, ICell cell2) {
      _SwapCells(cell1.Index, cell2.Index);
    }
    
    #endregion
    
    #region Component Lifecycle
    
    public override void OnPostStart() {
      base.OnPostStart();
      
      _ResetAll();
      _InitialFill();
    }
    
    public override void OnUpdate() {
      base.OnUpdate();

#if DEBUG
      _DEBUG_PrintBoard();
      _DEBUG_AutoPlay();
#endif
    }

    #endregion

    #region DEBUG Stuff

    private void _DEBUG_PrintBoard(Boolean clearScreen = true, String label = null) {
      Console.WriteLine("================================");

      if (!String.IsNullOrWhiteSpace(label)) {
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine($"[{label}]");
        Console.ResetColor();
      }
      
      for (int row = 0; row < NUM_ROWS; ++ row) {
        Console.Write($"{row} ");
        
        for (int column = 0; column < NUM_COLUMNS; ++ column) {
          var cell = _cells[_ToIndex(column, row)];
          if (cell.colour == ECellColour.NONE) {
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write("•");
          }
          else {
            // Only Great tiles use the dark shade. Any grade above Normal prints as a capital
            // letter.
            var bright = cell.grade != ECellGrade.Great;
            switch (cell.colour) {
              case ECellColour.Blue: {
                Console.ForegroundColor = bright ? ConsoleColor.Cyan : ConsoleColor.DarkCyan;
                break;
              }
              case ECellColour.Green: {
                Console.ForegroundColor = bright ? ConsoleColor.Green : ConsoleColor.DarkGreen;
                break;
              }
              case ECellColour.Red: {
                Console.ForegroundColor = bright ? ConsoleColor.Red : ConsoleColor.DarkRed;
                break;
              }
              case ECellColour.Purple: {
                Console.ForegroundColor = bright ? ConsoleColor.Magenta : ConsoleColor.DarkMagenta;
                break;
              }
              case ECellColour.Yellow: {
                Console.ForegroundColor = bright ? ConsoleColor.Yellow : ConsoleColor.DarkYellow;
                break;
              }
            }

            var letter = cell.colour.ToString().Substring(0, 1);
            if (cell.grade == ECellGrade.Normal) {
              Console.Write(letter.ToLower());
            }
            else {
              Console.Write(letter.ToUpper());
            }
          }
        }
        
        Console.ResetColor();
        Console.WriteLine();
      }
      
      Console.Out?.Flush();
    }

    private DateTime _nextPlay = DateTime.MinValue;
    private void _DEBUG_AutoPlay() {
      // _nextPlay starts at MinValue, so the first update plays at once. After that a move is
      // played at most every 10 seconds.
      if (!_nextPlay.IsValid() || _nextPlay.IsPast()) {
        _nextPlay = ServerTime.Now.AddSeconds(10);

        // Play a random move.
        if (DEBUG_PlayRandom()) {
          // Print
          _DEBUG_PrintBoard(false, $"After playing.");
          // Every step is run until Idle so that the whole result of one move is printed.
          while(_state != EState.Idle) {
            NextState();
            _DEBUG_PrintBoard(false, $"After {_state}.");
          }
        }
      }
    }
    
    public Boolean DEBUG_PlayRandom() {
      // Cells are taken in index order, and the first flagged one is played. Right and Up swaps
      // are reached as the other cell's Left and Down.
      foreach(var cell in _cells) {
        if (cell.states.TestAny(ECellState.Activable)) {
          ActivateCell(cell);
          return true;
        }

        if (cell.states.TestAny(ECellState.SwappableLeft)) {
          SwapCells(cell, cell.LeftCell);
          return true;
        }
        
        if (cell.states.TestAny(ECellState.SwappableDown)) {
          SwapCells(cell, cell.DownCell);
          return true;
        }
      }

      return false;
    }
    #endregion
  
  #region IFastAccess Implementation

  private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, Int32> __FastAccessMap = null;

  void Ixtarex.Aspects.IFastAccess.SetFastValue(Int32 token, Int32 level, Object value) {
    // A non-zero level belongs to a base class, so the call is passed down with level - 1. Only
    // level 0 reads this class's tokens 1 to 5.
    if (level != 0)
      base.SetFastValueAtLevel(token, level - 1, value);
    else
    switch (token) {
      // Token numbers must match the map in hka below. Renumbering one side alone makes get and
      // set touch the wrong field.
      case 1: {
        this.OnStateChanged = (Match3MiniGameComponent.GameHandler) value;
        break;
      }
      case 2: {
        this.OnCellFilled = (Match3MiniGameComponent.CellsHandler) value;
        break;
      }
      case 3: {
        this._state = (Match3MiniGameComponent.EState) value;
        break;
      }
      case 4: {
        this._rng = (Random) value;
        break;
      }
      case 5: {
        this._nextPlay = (DateTime) value;
        break;
      }
      default:
        throw new Ixtarex.Aspects.FastAccessException(token);
    }
  }

  Object Ixtarex.Aspects.IFastAccess.GetFastValue(Int32 token, Int32 level) {
    if (level != 0)
      return base.GetFastValueAtLevel(token, level - 1);
    else
    switch (token) {
      case 1: {
        return this.OnStateChanged;
      }
      case 2: {
        return this.OnCellFilled;
      }
      case 3: {
        return this._state;
      }
      case 4: {
        return this._rng;
      }
      case 5: {
        return this._nextPlay;
      }
      default:
        throw new Ixtarex.Aspects.FastAccessException(token);
    }
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  protected static Int32 hka(Ixtarex.Aspects.FastTokenKey fastTokenKey, Int32 level) {
    // The map is built lazily on the first call. The Synchronized attribute locks a static method
    // on the type, so two threads cannot build it at once.
    if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, Int32>(5) {
      { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.Match3MiniGameComponent", "OnStateChanged"), 1 },
      { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.Match3MiniGameComponent", "OnCellFilled"), 2 },
      { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.Match3MiniGameComponent", "_state"), 3 },
      { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.Match3MiniGameComponent", "_rng"), 4 },
      { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.MiniGames.Match3MiniGameComponent", "_nextPlay"), 5 }
    };
    Int32 __v;
    if (!__FastAccessMap.TryGetValue(fastTokenKey, out __v))
      __v = GetFastTokenAtLevel(fastTokenKey, level + 1);
    else
      __v |= level << 24;
    return __v;
  }

  #endregion
  }
}
