/*
 * Checks that SetStatus refuses without an active check and, after a pickup, stamps that check
 * with AssignStatus data.
 */
using Xunit;

namespace OISClient.Tests
{
    public class SetStatusTests : OpsTest
    {
        [Fact]
        public void StampsTheActiveCheckAndNeedsOne()
        {
            Assert.Contains("ERROR: " + Text("OPEN_CHECK_REQUIRED"), Run(() => App.SetStatus("ID=Ready,Data=Table 5")));
            Workstation.PickUp(101);

            Run(() => App.SetStatus("ID=Ready,Data=Table 5"));

            // Assert.Single proves that exactly one data item reached c101, added by the second
            // call alone.
            var data = Assert.Single(CheckByGuid("c101").Data);
            Assert.Equal("AssignStatus", data.Name);
            Assert.StartsWith("Status=Ready;", data.StringData);
            Assert.Contains(";Data=Table 5;ToEmp=101;WS=3", data.StringData);
        }
    }
}
