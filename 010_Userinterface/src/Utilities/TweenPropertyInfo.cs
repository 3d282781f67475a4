/*
 * Holds a reflected property together with an original value and a factor, stored exactly as
 * passed with no checks.
 */
using System.Reflection;

namespace UserInterface.Utilities
{
  internal class TweenPropertyInfo
  {
    public PropertyInfo pi;
    public object originalValue;
    public object factor;

    public TweenPropertyInfo(PropertyInfo pi, object v1, object v2)
    {
      this.pi = pi;
      this.originalValue = v1;
      this.factor = v2;
    }
  }
}
