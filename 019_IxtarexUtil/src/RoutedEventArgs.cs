/*
 * Carries a routed event's source node and its Handled flag, which halts delivery once set;
 * ItemRoutedEventArgs adds one item payload.
 */
using System;
using Newtonsoft.Json;

namespace Ixtarex.Util
{
    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs()
        {
            Source = null;
            Handled = false;
        }

        [JsonIgnore]
        public static RoutedEventArgs Empty
        {
            get
            {
                // Each read creates a new instance, so Handled set during one raise never carries
                // over.
                return new RoutedEventArgs();
            }
        }

        [JsonIgnore]
        public IRoutedEventNode Source { get; internal set; }

        [JsonIgnore]
        public bool Handled { get; set; }
    }

    public class ItemRoutedEventArgs<T> : RoutedEventArgs
    {
        public ItemRoutedEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}
