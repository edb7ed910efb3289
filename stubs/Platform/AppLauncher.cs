// Stands in for the Android head's IAppLauncher: an app launches when its name is in InstalledApps
// (empty unless the host or a test adds one); each launched name is kept in Launched.
using System.Collections.Generic;
using System.Threading.Tasks;
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Droid
{
    public class AppLauncher : IAppLauncher
    {
        public HashSet<string> InstalledApps { get; } = new HashSet<string>();

        public List<string> Launched { get; } = new List<string>();

        public Task<bool> LaunchApp(string packageName)
        {
            if (!InstalledApps.Contains(packageName))
            {
                return Task.FromResult(false);
            }

            Launched.Add(packageName);
            return Task.FromResult(true);
        }
    }
}
