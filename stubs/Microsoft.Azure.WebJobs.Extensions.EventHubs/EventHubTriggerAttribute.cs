/*
 * Stand-in for the Event Hubs extension of the WebJobs SDK (not served here): the trigger
 * attribute that marks a function's message parameter with the event hub it listens to. The
 * functions host stand-in (stubs/FunctionsHost) reads it to pick the functions of an event hub.
 */
using System;

namespace Microsoft.Azure.WebJobs
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class EventHubTriggerAttribute : Attribute
    {
        public string EventHubName { get; }

        /// <summary>
        /// The app setting that names the event hub's connection; the host stand-in needs none.
        /// </summary>
        public string Connection { get; set; }

        public EventHubTriggerAttribute(string eventHubName)
        {
            EventHubName = eventHubName;
        }
    }
}

namespace Microsoft.Azure.WebJobs.Extensions.EventHubs
{
    /// <summary>
    /// The function app imports this namespace; the stand-in declares it so that the import
    /// resolves. It holds nothing else.
    /// </summary>
    public static class EventHubsExtension
    {
    }
}
