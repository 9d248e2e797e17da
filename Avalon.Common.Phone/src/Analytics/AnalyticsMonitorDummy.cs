/*
 * Stands in for the analytics monitor by writing start, stop, event and feature calls to the
 * console instead of sending them, while exception tracking, logging, syncing, disposal and
 * installation info throw NotImplementedException. No call depends on another: each tracking
 * method formats only its own arguments, and the product key is checked once, at construction.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Avalon.Common.Analytics
{
    public class AnalyticsMonitorDummy : IAnalyticsMonitor
    {
        private readonly string _analyticsProductKey;
        private bool _isMonitorStarted;

        public AnalyticsMonitorDummy(string analyticsProductKey)
        {
            // A null or empty key fails construction with an exception, so a dummy can only be
            // built with some key set.
            if (string.IsNullOrEmpty(analyticsProductKey))
            {
                throw new NotImplementedException("You haven't set AnalyticsProductKey.");
            }

            _analyticsProductKey = analyticsProductKey;
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public void ForceSync()
        {
            throw new NotImplementedException();
        }

        public void SendLog(string messageFormat, params object[] args)
        {
            throw new NotImplementedException();
        }

        public void SendLog(string logMessage)
        {
            throw new NotImplementedException();
        }

        public IInstallationSettings SetInstallationInfo(string installationId)
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            Console.WriteLine("Monitor has been started.");

            _isMonitorStarted = true;
        }

        public void Stop()
        {
            Console.WriteLine("Monitor has been stopped.");
            _isMonitorStarted = false;
        }

        /// <summary>
        /// Prints a single line even when attributeName or attributeValue is null, since
        /// string.Format renders null arguments as empty text.
        /// </summary>
        public void TrackEvent(string eventName, string attributeName, string attributeValue)
        {
            Console.WriteLine(string.Format("Tracking event: {0}. {1} = {2}", eventName, attributeName, attributeValue));
        }

        /// <summary>
        /// Prints one line per attribute, so an empty dictionary prints nothing and a null one
        /// throws NullReferenceException from the foreach.
        /// </summary>
        public void TrackEvent(string eventName, Dictionary<string, string> attributes)
        {
            foreach (var attribute in attributes)
            {
                Console.WriteLine(string.Format("Tracking event: {0}. {1} = {2}", eventName, attribute.Key, attribute.Value));
            }
        }

        public void TrackException(Exception exception, string message)
        {
            throw new NotImplementedException();
        }

        public void TrackException(Exception exception)
        {
            throw new NotImplementedException();
        }

        public void TrackFeature(string featureName)
        {
            Console.WriteLine(string.Format("Tracking feature: {0}.", featureName));
        }

        /// <summary>
        /// For TrackFeature("Share", "Mail") this prints "Tracking feature: Share. Value Mail";
        /// unlike AnalyticsMonitor, a dotted name is printed whole and an empty attribute still
        /// gets the Value text.
        /// </summary>
        public void TrackFeature(string featureName, string featureAttribute)
        {
            Console.WriteLine(string.Format("Tracking feature: {0}. Value {1}", featureName, featureAttribute));
        }

        public void TrackFeatureCancel(string featureName)
        {
            throw new NotImplementedException();
        }

        public void TrackFeatureStart(string featureName)
        {
            throw new NotImplementedException();
        }

        public void TrackFeatureStop(string featureName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// For ("Photo.Crop", 42) this prints "Tracking feature: Photo.Crop with a value of: 42."
        /// with the name left unsplit.
        /// </summary>
        public void TrackFeatureValue(string featureName, long trackedValue)
        {
            Console.WriteLine(string.Format("Tracking feature: {0} with a value of: {1}.", featureName, trackedValue));
        }
    }
}
