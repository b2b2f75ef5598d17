// Stands in for Prime31's ActionExtensions: fire() invokes an event's delegate when it has subscribers.
using System;

namespace Prime31
{
    public static class ActionExtensions
    {
        public static void fire(this Action handler) { if (handler != null) handler(); }
        public static void fire<T>(this Action<T> handler, T param) { if (handler != null) handler(param); }
    }
}
