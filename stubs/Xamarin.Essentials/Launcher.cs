// Stands in for Xamarin.Essentials' Launcher, Map and PhoneDialer: nothing is opened; each request is
// kept in the stand-in lists (Launcher.OpenedUris, Launcher.OpenedFiles, Map.OpenedLocations,
// PhoneDialer.DialedNumbers) where a test can read it. Launcher.CanOpen is the answer of CanOpenAsync.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static bool CanOpen { get; set; } = true;

        public static List<string> OpenedUris { get; } = new List<string>();

        public static List<string> OpenedFiles { get; } = new List<string>();

        /// <summary>
        /// The uri argument is ignored, so every uri gets the same CanOpen answer, whereas
        /// Xamarin.Essentials asks the platform whether that uri can be opened.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(CanOpen);

        public static Task OpenAsync(string uri)
        {
            lock (OpenedUris)
            {
                OpenedUris.Add(uri);
            }

            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            lock (OpenedFiles)
            {
                OpenedFiles.Add(request.File.FullPath);
            }

            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public static class Map
    {
        public static List<Location> OpenedLocations { get; } = new List<Location>();

        public static Task OpenAsync(Location location)
        {
            lock (OpenedLocations)
            {
                OpenedLocations.Add(location);
            }

            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static List<string> DialedNumbers { get; } = new List<string>();

        public static void Open(string number)
        {
            lock (DialedNumbers)
            {
                DialedNumbers.Add(number);
            }
        }
    }
}
