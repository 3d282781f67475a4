/*
 * Delivers an event to handlers on nodes linked through Parent. Raise stamps the source node on
 * the args, then runs handlers on that node alone, from the source upward, or from the top
 * ancestor down to the source. Setting Handled ends the route.
 */
using System;

namespace Ixtarex.Util
{
    public class RoutedEvent<T> where T : RoutedEventArgs
    {
        private Func<T, IRoutedEventNode, IRoutedEventNode> findNextNode;
        private RoutingStrategy strategy;

        public RoutedEvent()
            : this(RoutingStrategy.Bubble)
        {
        }

        public RoutedEvent(RoutingStrategy routingStrategy)
        {
            findNextNode = (a, c) => c.Parent;

            strategy = routingStrategy;
        }

        internal void Raise(IRoutedEventNode node, T args)
        {
            args.Source = node;

            if (strategy == RoutingStrategy.Direct)
            {
                this.DirectRaise(args);
            }
            else if (strategy == RoutingStrategy.Bubble)
            {
                this.BubbleRaise(args);
            }
            else if (strategy == RoutingStrategy.Tunnel)
            {
                this.TunnelRaise(args.Source, args);
            }
        }

        private void DirectRaise(T args)
        {
            HandleNode(args.Source, args);
        }

        private void BubbleRaise(T args)
        {
            var node = args.Source;

            while (node != null)
            {
                // A false result means a handler set Handled, so no parent node sees the event.
                if (!HandleNode(node, args))
                    return;

                node = findNextNode(args, node);
            }
        }


        private bool TunnelRaise(IRoutedEventNode node, T args)
        {
            var nextNode = findNextNode(args, node);
            if (nextNode != null)
            {
                // Recursing to the outermost ancestor first makes handlers run top-down, and a
                // false result from above skips every node below, including the source.
                if (!TunnelRaise(nextNode, args))
                {
                    return false;
                }
            }

            return HandleNode(node, args);
        }

        private bool HandleNode(IRoutedEventNode node, T args)
        {
            var handlers = node.GetRoutedEventNodeHandlers(false);
            // A null collection means this node has nothing to run, and routing continues.
            if (handlers != null)
            {
                foreach (var handler in handlers.GetHandlers(this))
                {
                    ((RoutedEventHandler<T>)handler).Invoke(node, args);
                    if (args.Handled)
                        return false;
                }
            }

            return true;
        }
    }
}
