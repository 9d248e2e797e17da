#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;

#endregion

namespace Avalon.Common.Analytics
{
    /// <summary>
    /// Sends tracking to Localytics through one session created from the settings' ProductId.
    /// </summary>
    public class AnalyticsMonitor : IAnalyticsMonitor
    {
        private readonly AnalyticsMonitorSettings _analyticsMonitorSettings;
        private LocalyticsSession _appSession;
        private Timer _timer;

        public AnalyticsMonitor(AnalyticsMonitorSettings analyticsMonitorSettings)
        {
            _analyticsMonitorSettings = analyticsMonitorSettings;
            _appSession = new LocalyticsSession(analyticsMonitorSettings.ProductId);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _appSession = null;
        }

        /// <summary>
        /// Skips the upload when no network is available, so a timer tick while offline does
        /// nothing, as does a tick already under way when Dispose ran.
        /// </summary>
        public void ForceSync()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return;

            _appSession?.upload();
        }

        public void SendLog(string logMessage)
        {
            throw new NotImplementedException();
        }

        public void SendLog(string messageFormat, params object[] args)
        {
            throw new NotImplementedException();
        }

        public IInstallationSettings SetInstallationInfo(string installationId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does nothing in the designer, so design-time views never open a session. The session is
        /// opened before the first upload.
        /// </summary>
        public void Start()
        {
            if (DesignerProperties.IsInDesignTool)
                return;

            _appSession.open();
            ForceSync();


            // Due time 0 and period 10000 ms mean a second upload right after the ForceSync above,
            // then one every 10 seconds. Callbacks run on a thread-pool thread. Keeping the timer
            // in a field keeps it from being collected, and lets a second Start, Stop and Dispose
            // end it.
            _timer?.Dispose();
            _timer = new Timer(e => ForceSync(), null, 0, 10000);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _appSession.close();
        }

        public void TrackEvent(string eventName, string attributeName, string attributeValue)
        {
            var dictionary = new Dictionary<string, string> { { attributeName, attributeValue } };
            _appSession.tagEvent(eventName, dictionary);
        }

        public void TrackEvent(string eventName, Dictionary<string, string> attributes)
        {
            _appSession.tagEvent(eventName, attributes);
        }

        public void TrackException(Exception exception)
        {
            TrackException(exception, string.Empty);
        }

        /// <summary>
        /// Logged as a "Crash" event. "Description" is added only for a non-empty message, and
        /// "Message" only when there is an exception. At most two inner exception levels are kept,
        /// and deeper ones are dropped.
        /// </summary>
        public void TrackException(Exception exception, string message)
        {
            var dictionary = new Dictionary<string, string> { };

            if (!string.IsNullOrEmpty(message))
            {
                dictionary.Add("Description", message);
            }

            if (exception != null)
            {
                dictionary.Add("Message", exception.Message);
            }

            if (exception?.InnerException != null)
            {
                dictionary.Add("InterException Message", exception.InnerException.Message);

                if (exception.InnerException.InnerException != null)
                {
                    dictionary.Add("InterInterException Message", exception.InnerException.InnerException.Message);
                }
            }

            _appSession.tagEvent("Crash", dictionary);
        }

        public void TrackFeature(string featureName)
        {
            TrackFeature(featureName, string.Empty);
        }

        /// <summary>
        /// With a non-empty attribute, the event is featureName with "Value" set. Otherwise a
        /// dotted name is split: "Search.Voice" becomes event "Search" with Type "Voice", and for
        /// "A.B.C" only "A" and "B" are used. A null featureName throws.
        /// </summary>
        public void TrackFeature(string featureName, string featureAttribute)
        {
            var dictionary = new Dictionary<string, string> { };

            if (!string.IsNullOrEmpty(featureAttribute))
            {
                dictionary.Add("Value", featureAttribute);
                _appSession.tagEvent(featureName, dictionary);
            }
            else
            {
                if (featureName.Contains("."))
                {
                    var eventParts = featureName.Split(new[] { '.' });
                    dictionary.Add("Type", eventParts[1]);
                    _appSession.tagEvent(eventParts[0], dictionary);
                }
                else
                {
                    _appSession.tagEvent(featureName, null);
                }
            }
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
        /// Uses the same dotted-name split as TrackFeature to pick the event and its Type, and
        /// sends the tracked value as "Value".
        /// </summary>
        public void TrackFeatureValue(string featureName, long trackedValue)
        {
            var dictionary = new Dictionary<string, string> { { "Value", trackedValue.ToString() } };

            if (featureName.Contains("."))
            {
                var eventParts = featureName.Split(new[] { '.' });
                dictionary.Add("Type", eventParts[1]);
                _appSession.tagEvent(eventParts[0], dictionary);
            }
            else
            {
                _appSession.tagEvent(featureName, dictionary);
            }
        }
    }
}
