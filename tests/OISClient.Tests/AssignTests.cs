/*
 * Drives the extension's Assign call on a freshly loaded workstation, feeding typed answers
 * through Run, then checks which checks changed owner, what data they gained and whether the
 * operator stayed signed in.
 */
using System.Linq;
using Xunit;

namespace OISClient.Tests
{
    public class AssignTests : OpsTest
    {
        [Fact]
        public void MultipleChecksGoToOneRunnerAndSignOutIsBlocked()
        {
            // The lines answer the prompts in order; OpsContext.Read returns an empty string once
            // the reader runs out.
            string output = Run(() => App.Assign("ID=Assigned,MultipleChecks=1,ServiceTotalNumber=20"), "2001\n101\n102\n0\n");

            foreach (var guid in new[] { "c101", "c102" })
            {
                var check = CheckByGuid(guid);
                Assert.True(check.IsOpenCheck);
                Assert.Equal(201, check.EmployeeNumber);
                var data = Assert.Single(check.Data);
                Assert.Equal("AssignStatus", data.Name);
                Assert.StartsWith("Status=Assigned;", data.StringData);
                Assert.Contains(";ByEmp=101;ToEmp=201;WS=3", data.StringData);
            }
            Assert.Equal(101, CheckByGuid("c103").EmployeeNumber);
            // TransferCheckToEmployee prints one "Check N transferred" line per transfer, so
            // exactly two such lines means no further transfer ran.
            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("Check 10")));
            // In pop-up mode EndTransaction signs the operator out unless the extension aborts
            // OpsSignOutPreviewEvent.
            Assert.NotNull(Workstation.EmplSession);
        }

        [Fact]
        public void ErrorsStopTheAssignment()
        {
            Assert.Contains("ERROR: " + Text("TENDER_IS_NOT_SERVICE_TOTAL", 1), Run(() => App.Assign("ServiceTotalNumber=1"), "2001\n101\n"));
            Assert.Contains("ERROR: " + Text("CHECK_NOT_FOUND"), Run(() => App.Assign("MultipleChecks=1,ServiceTotalNumber=20"), "2001\n999\n101\n"));
            Assert.Contains("ERROR: " + Text("MULTIPLE_CHECKS_FOUND"), Run(() => App.Assign("ServiceTotalNumber=20"), "2001\n105\n"));
            Workstation.PickUp(101);
            Assert.Contains("ERROR: " + Text("NOT_ALLOWED_IN_TRANSACTION"), Run(() => App.Assign("ServiceTotalNumber=20"), "2001\n101\n"));

            // Data is not read from workstation.json, so every check starts with none; no failed
            // call may add any.
            Assert.All(Workstation.Checks, c => Assert.Empty(c.Data));
        }
    }
}
