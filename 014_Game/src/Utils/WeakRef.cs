/*
 * Holds a weak reference to an object; Target reads null once the object has been collected or if
 * none was set.
 */
using System;

namespace Game.Utils
{
  public class WeakRef<T> where T: class
  {
    private WeakReference<T> _weakRef = new WeakReference<T>(default(T));
    
    public T Target
    {
      get
      {
        T target;
        
        _weakRef.TryGetTarget(out target);
        
        return target;
      }
      set { _weakRef.SetTarget(value); }
    }
    
    public WeakRef(T target = null)
    {
      Target = target;
    }
  }
}
