/*
 * Satisfies IInstallationSettings with one method that throws NotImplementedException whatever
 * dictionary it is given.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Avalon.Common.Analytics
{
    public class InstallationSettings : IInstallationSettings
    {
        public bool SetInstallationProperties(Dictionary<string, string> installationProperties)
        {
            throw new NotImplementedException();
        }
    }
}
