/*
 * Event payload pairing a message with the caught exception; Settings publishes it on storage
 * failures.
 */
using System;

namespace Avalon.DualWeather.Infrastructure.Events
{
    public class SomethingBadHappenedEvent
    {
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }
    }
}
