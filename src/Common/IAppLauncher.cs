/*
 * Contract for launching another app by package name, returning a bool.
 */
using System.Threading.Tasks;

namespace RapidServiceRequest.Common
{
    public interface IAppLauncher
    {
        Task<bool> LaunchApp(string packageName);
    }
}
