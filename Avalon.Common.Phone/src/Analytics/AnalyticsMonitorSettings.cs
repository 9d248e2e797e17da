/*
 * Holds options for an analytics monitor; the constructor sets only ProductId, and every other
 * property keeps its default (0, null, TimeSpan.Zero or false) until assigned. AnalyticsMonitor
 * passes ProductId to its LocalyticsSession.
 */
#region

using System;

#endregion

namespace Avalon.Common.Analytics
{
    public class AnalyticsMonitorSettings
    {
        public AnalyticsMonitorSettings(string productId)
        {
            ProductId = productId;
        }

        public int DailyNetworkUtilizationInKB { get; set; }
        public int MaxStorageSizeInKB { get; set; }
        public string ProductId { get; set; }
        public Uri ServerUri { get; set; }

        public TimeSpan StorageSaveInterval { get; set; }
        public bool SynchronizeAutomatically { get; set; }
        public bool TestMode { get; set; }
        public Version Version { get; set; }
    }
}
