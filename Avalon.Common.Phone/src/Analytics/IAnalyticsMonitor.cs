using System;
using System.Collections.Generic;

namespace Avalon.Common.Analytics
{
    /// <summary>
    /// Contract only; every call goes through an implementation, so which calls need Start first
    /// and what happens on null names is up to that implementation.
    /// </summary>
    public interface IAnalyticsMonitor
    {
        void Dispose();
        void ForceSync();

        /// <summary>
        /// Sets the log message that should be sent to the portal
        /// </summary>
        /// <param name="logMessage">The log message</param>
        void SendLog(string logMessage);

        /// <summary>
        /// Sets a formatted log message that should be sent to the portal using formatting parameters
        /// </summary>
        /// <param name="messageFormat">The log message format</param>
        /// <param name="args">The parameters</param>
        void SendLog(string messageFormat, params object[] args);

        /// <summary>
        /// Returns settings for the given installation, so custom properties can be attached
        /// through the result after the id is set.
        /// </summary>
        IInstallationSettings SetInstallationInfo(string installationId);

        void Start();
        void Stop();
        void TrackEvent(string eventName, string attributeName, string attributeValue);

        /// <summary>
        /// Track an event, attaching custom attributes to the event
        /// </summary>
        /// <param name="eventName">This is the name of the event (is shown in the events tree)</param>
        /// <param name="attributes">The attributes</param>
        void TrackEvent(string eventName, Dictionary<string, string> attributes);

        /// <summary>
        /// Track an exception eg. NullPointerException.
        /// </summary>
        void TrackException(Exception exception);

        /// <summary>
        /// Track an exception eg. NullPointerException.
        /// </summary>
        /// <param name="exception">The Exception</param>
        /// <param name="message">Optional message to attach to the exception</param>
        void TrackException(Exception exception, string message);

        void TrackFeature(string featureName);
        void TrackFeature(string featureName, string featureAttribute);
        void TrackFeatureCancel(string featureName);
        /// <summary>
        /// Start, Stop and Cancel share one feature name, so the same string must be passed to each
        /// call that belongs to one timing.
        /// </summary>
        void TrackFeatureStart(string featureName);
        void TrackFeatureStop(string featureName);
        /// <summary>
        /// Records a numeric value under the feature name, as a long rather than a count.
        /// </summary>
        void TrackFeatureValue(string featureName, long trackedValue);
    }
}
