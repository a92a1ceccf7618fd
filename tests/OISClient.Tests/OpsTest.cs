using System;
using System.IO;
using System.Linq;
using EOSS2;
using Micros.Ops;
using Xunit;

// The tests share the console and the extension's text file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OISClient.Tests
{
    /// <summary>
    /// A fresh stand-in workstation with the extension loaded on it, as Ops loads it.
    /// </summary>
    public abstract class OpsTest
    {
        /// <summary>
        /// xUnit makes a new instance per test, and nothing is written back to workstation.json, so
        /// each test starts from the same checks.
        /// </summary>
        protected readonly OpsContext Workstation = OpsContext.Load();
        protected readonly Application App;

        protected OpsTest()
        {
            // Creating the app attaches it to Workstation, so Reload and sign-out previews reach
            // it.
            App = (Application)new ApplicationFactory().Create(Workstation);
        }

        /// <summary>
        /// Runs a call with the typed answers given and returns what it printed.
        /// </summary>
        protected static string Run(Action call, string answers = "")
        {
            var output = new StringWriter();
            // Both streams are replaced on each call and left in place afterwards.
            Console.SetIn(new StringReader(answers));
            Console.SetOut(output);
            call();
            return output.ToString();
        }

        /// <summary>
        /// The text of a key as OISClientText.txt holds it, with its arguments filled.
        /// </summary>
        protected static string Text(string key, params object[] args)
        {
            // Single throws when the key is missing or appears twice; the text is everything after
            // the first "=".
            var line = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "OISClientText.txt")).Single(l => l.StartsWith(key + "="));
            return string.Format(line.Substring(key.Length + 1), args);
        }

        protected Check CheckByGuid(string guid)
        {
            return Workstation.Checks.Single(c => c.Guid == guid);
        }
    }
}
