/*
 * Accepts key-value properties for the installation that IAnalyticsMonitor.SetInstallationInfo
 * returns.
 */
using System.Collections.Generic;

namespace Avalon.Common.Analytics
{
    public interface IInstallationSettings
    {
        bool SetInstallationProperties(Dictionary<string, string> installationProperties);
    }
}
