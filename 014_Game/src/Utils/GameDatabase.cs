/*
 * Wraps an engine Database loaded from a file and hands out typed table wrappers, cached per table
 * name. Every instance adds itself to the static s_dbs list when constructed and leaves it when
 * finalized, so FindList and FindDict can search all live databases in creation order. Get checks
 * the file at most once every UPDATE_DELAY_MSEC. When the engine returns a different database or
 * table set, Get refreshes the cached wrappers and raises the static OnReloaded event. Setting
 * File reloads only when the path differs and discards all cached wrappers.
 */
using System;
using Ixtarex.Engine;
using System.IO;
using Game.Utils;
using System.Collections.Generic;
using Game.Components.Scene;
using static Game.Components.Scene.GameDataComponent;

namespace Game.Utils
{
  public class GameDatabase
  {
    private const int UPDATE_DELAY_MSEC = 5000;
    
    public delegate void OnReloadedHandler(GameDatabase db);
    
    public static event OnReloadedHandler OnReloaded;
    
    private class Tables : Dictionary<string, IGameDataTable> {}
    private class DBList : List<GameDatabase> {}
    
    private delegate IGameDataTable _TableCreator(GameDatabase db, string tableName);
    
    private string _path = string.Empty;
    private Database _db = null;
    private DateTime _next = DateTime.UtcNow;
    private Tables _tables = new Tables();
    
    private static DBList s_dbs = new DBList();
    
    public static int NumDBs { get => s_dbs.Count; }
    
    public string File
    {
      get => _path;
      set => _Load(value);
    }
    
    /// <summary>
    /// _path already starts empty, so _Load sees no change here and loads nothing; Get returns null
    /// until File is set to a real path.
    /// </summary>
    public GameDatabase() : this(string.Empty) {}
    
    public GameDatabase(string filePath)
    {
      _Load(filePath);
      s_dbs.Add(this);
    }
    
    ~GameDatabase()
    {
      s_dbs.Remove(this);
      
      _Load(string.Empty);
    }
    
    private static void _Log(string msg)
    {
    }

    private static bool _StartsWith(byte[] array, byte[] head)
    {
      if (array.Length >= head.Length)
      {
        for (int i = 0, n = head.Length; i < n; ++i)
        {
          if (array[i] != head[i])
            return false;
        }
        return true;
      }
      
      return false;
    }
    
    private static bool _RequiresToBeBuilt(string path)
    {
      bool requiresIt = false;
      
      _Log("  \"" + path + "\" does not require to be compiled...");
      
      return requiresIt;
    }
    
    void _Load(string path)
    {
      if (_path != path)
      {
        _tables.Clear();
        
        try
        {
          _path = path ?? string.Empty;
          
          _db = Database.GetDatabase(_path, _RequiresToBeBuilt(_path));
          
          // Schedules the first reload check UPDATE_DELAY_MSEC after the load.
          _next = DateTime.UtcNow.AddMilliseconds(UPDATE_DELAY_MSEC);
        }
        catch (FileNotFoundException)
        {
          // A missing file leaves both _path and _db null, so Get returns null and any later
          // non-null path, even an empty one, counts as a change.
          _path = null;
          _db = null;
        }
      }
    }
    
    void _TablesLoaded(object sender, EventArgs e)
    {
      foreach (var table in _tables.Values)
        table.Refresh();
      
      OnReloaded?.Invoke(this);
    }
    
    IGameDataTable _GetTable(string tableName, _TableCreator creator)
    {
      IGameDataTable table = null;
      if (!string.IsNullOrWhiteSpace(tableName))
      {
        lock (_tables)
        {
          if (_tables.ContainsKey(tableName))
            table = _tables[tableName];
          
          // Get may reload here, and then call Refresh on every cached wrapper, while the lock is
          // held. When the database lists the table, a new wrapper replaces the cached one. A
          // cached wrapper is returned only when the name is no longer listed. A blank name or an
          // unknown table yields null.
          if (Get()?.Tables?.ContainsKey(tableName) ?? false)
            table = _tables[tableName] = creator(this, tableName);
        }
      }
      
      return table;
    }
    
    public Database Get()
    {
      if (_db != null && _next < DateTime.UtcNow)
      {
        var tables = _db.Tables;
        Database temp = Database.GetDatabase(_path, true);
        // A changed file may also be reloaded in place, into the same database with new tables.
        if (temp != null && (temp != _db || temp.Tables != tables))
        {
          _db = temp;
          _TablesLoaded(this, EventArgs.Empty);
        }
        
        // The timer restarts after every check, whether or not anything changed, so an edited file
        // is picked up up to five seconds later.
        _next = DateTime.UtcNow.AddMilliseconds(UPDATE_DELAY_MSEC);
      }
      
      return _db;
    }

    public GameDataTable<DataType> GetTable<DataType>(string tableName, bool forceList = false) 
        where DataType: class, IGameDataType
    {
      // The creator builds a list wrapper, so GetTable hands back the same kind of object as
      // GetList; the as cast gives null rather than throwing when the wrapper found under the name
      // has another type.
      return _GetTable(tableName, (GameDatabase d, string n) => new GameDataTableList<DataType>(d, n)) as GameDataTableList<DataType>;
    }
    
    public GameDataTableList<DataType> GetList<DataType>(string tableName) 
        where DataType: class, IGameDataType
    {
      return _GetTable(tableName, (GameDatabase d, string n) => new GameDataTableList<DataType>(d, n)) as GameDataTableList<DataType>;
    }

    public GameDataTableDict<KeyType, DataType> GetDict<KeyType, DataType>(string tableName)
        where DataType : class, IGameDataType, Ixtarex.Engine.TableLoader.GenericElement<KeyType>
    {
      return _GetTable(tableName, (GameDatabase d, string n) => new GameDataTableDict<KeyType, DataType>(d, n)) as GameDataTableDict<KeyType, DataType>;
    }
    
    static void _EnsureLoaded()
    {
      // In the editor, GameDataComponent.LoadAll runs before every static lookup; elsewhere the
      // search covers only databases that are already constructed.
      if (MainLoop.IsEditor)
        GameDataComponent.LoadAll();
    }
    
    public static GameDataTableList<DataType> FindList<DataType>(string tableName)
        where DataType : class, IGameDataType
    {
      _EnsureLoaded();
      
      // Databases are tried in the order they were constructed, and the first one that yields a
      // non-null table wins.
      for (int i = 0, n = s_dbs.Count; i < n; ++i)
      {
        var list = s_dbs[i].GetList<DataType>(tableName);
        if (list != null)
          return list;
      }
      
      
      return null;
    }
    
    public static GameDataTableDict<KeyType, DataType> FindDict<KeyType, DataType>(string tableName)
        where DataType: class, IGameDataType, Ixtarex.Engine.TableLoader.GenericElement<KeyType>
    {
      _EnsureLoaded();
      
      for (int i = 0, n = s_dbs.Count; i < n; ++i)
      {
        var dict = s_dbs[i].GetDict<KeyType, DataType>(tableName);
        if (dict != null)
          return dict;
      }
      
      return null;
    }
  }
}
