/*
 * Stores items in a circular array so both ends can grow and shrink without shifting elements.
 * _cursor is the physical slot of the front item and _size counts live items, so logical index i
 * lives at _cursor + i, wrapped once around the array. Every push first calls _EnsureCapacity,
 * which reallocates and unwinds the ring so the front lands at slot 0. The Unsafe helpers then
 * read or write with no bounds or capacity checks. Pops reset the vacated slot to default so the
 * array keeps no stale references.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
  public class Deque<T> : IEnumerable<T>
  {
    const int DEFAULT_CAPACITY = 20;
    /// <summary>
    /// Growth adds DEFAULT_INCREMENT spare slots beyond the requested size, so pushing a 21st item
    /// into a default deque yields a 31-slot buffer.
    /// </summary>
    const int DEFAULT_INCREMENT = 10;
    
    private T[] _buffer;
    private int _cursor;
    private int _size;
    
    public int Capacity { get => _buffer.Length; }
    public int Count { get => _size; }
    
    /// <summary>
    /// Both accessors are valid only while Count &gt; 0, since neither checks the size before
    /// indexing.
    /// </summary>
    public T Front { get => _UnsafeGetAt(0); }
    public T Back { get => _UnsafeGetAt(_size - 1); }
    
    public Deque()
    {
      _Init(DEFAULT_CAPACITY);
    }
    
    public Deque(int capacity)
    {
      _Init(capacity);
    }
    
    public Deque(ICollection<T> other)
    {
      if (other != null && other.Count > 0)
      {
        _Init(other.Count);
        _AppendRange(other, other.Count);
      }
      else
        _Init(DEFAULT_CAPACITY);
    }
    
    public Deque(IEnumerable<T> other)
    {
      // Count() enumerates the source once to size the buffer and _AppendRange enumerates it
      // again, so the sequence must yield the same items both times.
      var count = other?.Count() ?? 0;
      if (count > 0)
      {
        _Init(count);
        _AppendRange(other, count);
      }
      else
        _Init(DEFAULT_CAPACITY);
    }
    
    void _Init(int capacity)
    {
      _buffer = new T[capacity];
      _cursor = 0;
      _size = 0;
    }

    void _EnsureCapacity(int newCapacity)
    {
      if (Capacity < newCapacity)
      {
        var newBuffer = new T[newCapacity + DEFAULT_INCREMENT];
        // Example: capacity 20, cursor 15, size 10 wraps; firstPart is 5, so slots 15–19 move to
        // 0–4, slots 0–4 move to 5–9, and the cursor resets to 0.
        if ((_cursor + _size) <= Capacity)
        {
          Array.Copy(_buffer, _cursor, newBuffer, 0, _size);
        }
        else
        {
          int firstPart = Capacity - _cursor;
          Array.Copy(_buffer, _cursor, newBuffer, 0, firstPart);
          Array.Copy(_buffer, 0, newBuffer, firstPart, _size - firstPart);
        }
        
        _buffer = newBuffer;
        _cursor = 0;
      }
    }
    
    T _UnsafeGetAt(int index)
    {
      // With index in [0, Count) and _cursor below Capacity, pos stays under twice Capacity, so
      // one subtraction is enough to wrap it.
      var pos = _cursor + index;
      
      if (pos >= Capacity)
        pos -= Capacity;
      
      return _buffer[pos];
    }
    
    void _UnsafeClearAt(int index)
    {
      var pos = _cursor + index;
      
      if (pos >= Capacity)
        pos -= Capacity;
      
      _buffer[pos] = default(T);
    }
    
    void _UnsafeAppend(T item)
    {
      T tmp = item;
      var pos = _cursor + _size;
      if (pos < Capacity)
      {
        _buffer[pos] = tmp;
      }
      else
      {
        pos -= Capacity;
        
        T TMP = tmp;
        _buffer[pos] = TMP;
      }
      ++_size;
    }
    
    void _Append(T item)
    {
      _EnsureCapacity(_size + 1);
      _UnsafeAppend(item);
    }
    
    void _AppendRange(IEnumerable<T> items, int count)
    {
      _EnsureCapacity(_size + count);
      foreach (var item in items)
      {
        _UnsafeAppend(item);
      }
    }
    
    void _RemoveTail()
    {
      _UnsafeClearAt(_size - 1);
      --_size;
    }
    
    void _UnsafePrepend(T item)
    {
      T tmp = item;
      
      // Stepping the cursor back one slot makes that slot the new front; from slot 0 it wraps to
      // Capacity - 1.
      --_cursor;
      ++_size;
      if (_cursor < 0)
        _cursor += Capacity;
      
      _buffer[_cursor] = tmp;
    }
    
    void _Prepend(T item)
    {
      _EnsureCapacity(_size + 1);
      _UnsafePrepend(item);
    }
    
    void _PrependRange(IEnumerable<T> items, int count)
    {
      _EnsureCapacity(_size + count);
      // Each item goes in front of the previous one, so the range lands at the front in reverse
      // order: prepending [a, b] gives b, a, followed by the old items.
      foreach (var item in items)
        _UnsafePrepend(item);
    }
    
    void _RemoveHead()
    {
      _UnsafeClearAt(0);
      // After the old front is cleared, the cursor steps forward and wraps to 0 when it passes the
      // last slot.
      ++_cursor;
      --_size;
      if (_cursor >= Capacity)
        _cursor -= Capacity;
    }
    
    public void PushBack(T item)
    {
      _Append(item);
    }
    
    public void PopBack()
    {
      _RemoveTail();
    }
    
    public void PushFront(T item)
    {
      _Prepend(item);
    }
    
    public void PopFront()
    {
      _RemoveHead();
    }
    
    public void Clear()
    {
      // Every slot is reset, not just the live ones, so the buffer keeps its size but holds no
      // references.
      for (int i = 0, n = _buffer.Length; i < n; ++i)
        _buffer[i] = default(T);
      
      _size = 0;
      _cursor = 0;
    }
    
    IEnumerator IEnumerable.GetEnumerator()
    {
      for (int i = 0; i < _size; ++i)
        yield return _UnsafeGetAt(i);
    }
    
    public IEnumerator<T> GetEnumerator()
    {
      for (int i = 0; i < _size; ++i)
        yield return _UnsafeGetAt(i);
    }
    
    public T this[int index]
    {
      get => _UnsafeGetAt(index);
    }
  }
}
