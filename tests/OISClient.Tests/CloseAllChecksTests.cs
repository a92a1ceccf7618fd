/*
 * Runs CloseAllChecks against the workstation's open checks, answering its confirmation with a
 * typed y or n, and compares the open check GUIDs before and after, along with the voids, added
 * data and summary messages.
 */
using System.Linq;
using Xunit;

namespace OISClient.Tests
{
    public class CloseAllChecksTests : OpsTest
    {
        /// <summary>
        /// CheckSummaryDataList copies Checks in file order, so the array comparisons depend on
        /// that order.
        /// </summary>
        private string[] OpenGuids => Workstation.CheckSummaryDataList.Where(c => c.IsOpenCheck).Select(c => c.Guid).ToArray();

        [Fact]
        public void ClosesOnlyTheOpenChecksOfTheOrderTypeAndEmployee()
        {
            string output = Run(() => App.CloseAllChecks("PaymentNumber=2,Reason=EndOfDay,OrderTypeFilter=1,EmployeeFilter=101"), "y\n");

            Assert.Equal(new[] { "c102", "c104", "c105a", "c105b" }, OpenGuids);
            foreach (var guid in new[] { "c101", "c103" })
            {
                var check = CheckByGuid(guid);
                // Closing voids every line still unvoided before paying, so no line survives.
                Assert.All(check.Detail, d => Assert.True(d.Voided));
                var data = Assert.Single(check.Data);
                Assert.Equal("CloseStatus", data.Name);
                Assert.StartsWith("Reason=EndOfDay;", data.StringData);
            }
            // The completed and skipped counts must print on consecutive lines; carriage returns
            // are stripped so the match holds with Windows line endings.
            Assert.Contains(Text("CANCEL_ALL_COMPLETE", 2) + "\n" + Text("CANCEL_ALL_SKIPPED_COUNT", 5), output.Replace("\r", ""));
            Assert.NotNull(Workstation.EmplSession);
        }

        [Fact]
        public void ErrorsAndRefusalsCloseNothing()
        {
            var open = OpenGuids;
            Assert.Contains("ERROR: " + Text("PAYMENT_NOT_FOUND"), Run(() => App.CloseAllChecks("OrderTypeFilter=1"), "y\n"));
            string unknownTender = Run(() => App.CloseAllChecks("PaymentNumber=9"), "y\n");
            // An unknown tender is reported on exactly one line, not once per check, and nothing
            // is counted as closed.
            Assert.Single(unknownTender.Split('\n'), l => l.Contains(Text("TENDER_MEDIA_DEFINITION_NOT_FOUND")));
            Assert.Contains(Text("CANCEL_ALL_COMPLETE", 0), unknownTender);
            Assert.Contains(Text("NO_OPEN_CHECKS_TO_CANCEL", 7), Run(() => App.CloseAllChecks("PaymentNumber=1,OrderTypeFilter=3"), "y\n"));
            Assert.DoesNotContain(Text("CANCEL_ALL_COMPLETE", 0), Run(() => App.CloseAllChecks("PaymentNumber=1"), "n\n"));
            Workstation.PickUp(101);
            Assert.Contains("ERROR: " + Text("NOT_ALLOWED_IN_TRANSACTION"), Run(() => App.CloseAllChecks("PaymentNumber=1"), "y\n"));

            Assert.Equal(open, OpenGuids);
        }
    }
}
