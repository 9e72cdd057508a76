using System;
using System.IO;
using UnityEngine;
using Xunit;

// Tests share the engine's static state (Application.streamingAssetsPath, the console log): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaNia.Tests
{
    // A folder of its own for the bundle files a test writes, with the log that the code writes.
    public abstract class BundleFolder : IDisposable
    {
        /// <summary>
        /// Each test instance gets a fresh temporary folder, deleted again in Dispose.
        /// </summary>
        protected readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        protected readonly StringWriter _log = new StringWriter();

        protected BundleFolder()
        {
            Application.streamingAssetsPath = _folder;
            // The output is captured so that tests can check what the code logged.
            Console.SetOut(_log);
        }

        // Single quotes in json stand for double quotes.
        protected string WriteBundle(string name, string json)
        {
            // The full path comes back, ready to hand to a job as its bundle file name.
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, json.Replace('\'', '"'));
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}
