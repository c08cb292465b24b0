/*
 * Raises an event only when it has subscribers, in a plain form and a generic EventArgs form;
 * exceptions thrown by handlers are not caught and reach the caller.
 */
using System;

namespace Telerik.MobileTesting.Communication
{
    public class Utilities
    {
        public static void SafeEventCall(EventHandler eventHandler, object sender, EventArgs eventArgs)
        {
            var handler = eventHandler;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }

        public static void SafeEventCall<T>(EventHandler<T> eventHandler, object sender, T eventArgs)
        {
            var handler = eventHandler;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }
    }
}
