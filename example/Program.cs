/*
 * Lists the packages of a bundle folder and prints the assets of each package named on the command
 * line. The job system only advances when Update is called, and the wait loops here are the only
 * place that calls it. So after Initialize, and after each RequestPackage, the program pumps
 * frames until the manager reports the work finished. Each package is requested and released under
 * the same requester, "example". A name the manager cannot request gives null and is skipped.
 */
using GalsaNia.JobSystem;
using GalsaNia.ResourceSystem;
using System;
using UnityEngine;

namespace GalsaNia.Example
{
    // Does the engine's part: creates the job system and the resource manager and runs frames.
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <bundle folder> <package>...");
                return;
            }

            Application.streamingAssetsPath = args[0];
            var jobs = new MainThreadJobSystem();
            var manager = new AssetBundleResourcePackageManager(jobs);
            manager.Initialize();
            // This loop has no frame limit. It ends only when IsInitialized becomes true.
            while (!manager.IsInitialized)
                jobs.Update();

            foreach (var package in manager.Manifest.Packages)
                Console.WriteLine("Package " + package.Name + " in " + package.BaseFolder);

            for (int i = 1; i < args.Length; i++)
            {
                if (manager.RequestPackage(args[i], "example") == null)
                    continue;
                while (!manager.IsPackageLoaded(args[i]))
                    jobs.Update();
                foreach (var asset in manager.GetAssets<UnityEngine.Object>(args[i]))
                    Console.WriteLine(args[i] + ": " + asset.name);
                // The release uses the same requester string as the request. The tests show that a
                // package stays loaded until every requester has released it.
                manager.ReleasePackage(args[i], "example");
            }
        }
    }
}
