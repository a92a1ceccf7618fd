/*
 * Checks the extension end to end: through the OpsHost entry point, through the text cache that a
 * database reload refreshes, and through the argument parsers MethodArg and VoidParams.
 */
using System;
using System.IO;
using System.Reflection;
using EOSS2;
using Xunit;

namespace OISClient.Tests
{
    public class ExtensionTests : OpsTest
    {
        /// <summary>
        /// Invokes the host's top-level program with the given arguments and returns its exit code;
        /// the host loads its own workstation, separate from the test's.
        /// </summary>
        private static int Host(params string[] args)
        {
            return (int)Assembly.Load("OpsHost").EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void HostCallsTheNamedMethodAndShowsTextsFromOISClientText()
        {
            string output = Run(() => Assert.Equal(0, Host("/o", "EOSS2.Application", "/m", "Assign", "/args:ServiceTotalNumber=20")), "2001\n101\n");

            // PromptForEmployee shows the title and the prompt joined by a colon and a space.
            Assert.Contains(Text("SWIPE_CARD") + ": " + Text("ENTER_RUNNDER_ID"), output);
            Assert.Single(output.Split('\n'), l => l.StartsWith(Text("ASSIGN_CHECK_TITLE", "Rob Runner")));
            Assert.Contains("Check 101 transferred to Rob Runner", output);

            var error = new StringWriter();
            Console.SetError(error);
            // An unknown method exits with 1 after writing to standard error, which the test has
            // redirected.
            Assert.Equal(1, Host("/o", "EOSS2.Application", "/m", "Nope"));
            Assert.Contains("Unknown method 'Nope'", error.ToString());
        }

        [Fact]
        public void DatabaseReloadMakesTheExtensionReadItsTextsAfresh()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "OISClientText.txt");
            string original = File.ReadAllText(file);
            try
            {
                Assert.Contains(Text("SERVICE_TOTAL_OPTION_NOT_DEFINED"), Run(() => App.Assign("")));
                File.WriteAllText(file, original.Replace("SERVICE_TOTAL_OPTION_NOT_DEFINED=", "SERVICE_TOTAL_OPTION_NOT_DEFINED=Changed "));
                // ApplicationContent keeps each file's texts once read, so the edited file is not
                // seen yet.
                Assert.DoesNotContain("Changed", Run(() => App.Assign("")));

                // Reload raises OpsDatabaseTablesChangedEvent, after which the extension reads the
                // file again.
                Workstation.Reload();

                Assert.Contains("ERROR: Changed ", Run(() => App.Assign("")));
            }
            finally
            {
                // Restoring the file matters because Text and the other tests read the same file.
                File.WriteAllText(file, original);
            }
        }

        [Fact]
        public void MethodArgAndVoidParamsRules()
        {
            var ma = new MethodArg(" ID = Ready ,Count=12,Big=9000000000,Amount=2.5,Flag=1,Off=false,Bad=x,NoValue");
            Assert.Equal("Ready", ma.Get("ID", "Assigned"));
            Assert.Equal(12, ma.Get("Count", 0));
            Assert.Equal(9000000000L, ma.Get("Big", 0L));
            Assert.Equal(2.5M, ma.Get("Amount", 0M));
            Assert.True(ma.Get("Flag", false));
            Assert.False(ma.Get("Off", true));
            Assert.Equal(7, ma.Get("Bad", 7));
            // Nine billion does not fit an int, so Get falls back to the default, as it does for
            // Bad=x.
            Assert.Equal(7, ma.Get("Big", 7));
            Assert.False(ma.ContainsKey("NoValue"));
            Assert.Equal("Closed by 5", ma.Get("Reason", "Closed by {0}", 5));

            var numbers = new VoidParams("FG:2:x:4");
            Assert.Equal("FG", numbers.ItemTypeID);
            Assert.True(numbers.Contains(2) && numbers.Contains(4));
            Assert.False(numbers.Contains(3));
            Assert.True(new VoidParams("Sides:*").Contains(99));
            Assert.Equal(string.Empty, new VoidParams(string.Empty).ItemTypeID);
        }
    }
}
