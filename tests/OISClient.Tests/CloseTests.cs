/*
 * Exercises Close on a picked-up check: a successful close by family group, then each refusal,
 * which must leave the check open, unpaid, unvoided and without data.
 */
using System.Linq;
using Xunit;

namespace OISClient.Tests
{
    public class CloseTests : OpsTest
    {
        [Fact]
        public void VoidsTheFamilyGroupWithModifiersAndPaysTheCheck()
        {
            Workstation.PickUp(101);

            Run(() => App.Close("PaymentNumber=1,Reason=Done,VoidParams=FG:1"));

            var check = CheckByGuid("c101");
            // Voiding family group 1 takes the menu item together with its modifier and additional
            // item, listed in detail order.
            Assert.Equal(new[] { "Burger", "No onions", "Extra fries" }, check.Detail.Where(d => d.Voided).Select(d => d.Name));
            // Pay adds Total minus Payment, and Total sums only unvoided lines, so 2.50 is what
            // remains after the three voids.
            Assert.Equal(2.50M, check.Payment);
            Assert.False(check.IsOpenCheck);
            Assert.False(Workstation.CheckActive);
            var data = Assert.Single(check.Data);
            Assert.Equal("CloseStatus", data.Name);
            Assert.StartsWith("Reason=Done;", data.StringData);
            Assert.EndsWith(";VoidParams=FG:1", data.StringData);
        }

        [Fact]
        public void ErrorsLeaveTheCheckOpen()
        {
            Assert.Contains("ERROR: " + Text("OPEN_CHECK_REQUIRED"), Run(() => App.Close("PaymentNumber=1")));
            // Each PickUp replaces the active check, so every following call works on the check
            // just picked up.
            Workstation.PickUp(104);
            Assert.Contains("ERROR: " + Text("CLOSE_NOT_ALLOWED_WITH_PAYMENT"), Run(() => App.Close("PaymentNumber=1")));
            Workstation.PickUp(101);
            Assert.Contains("ERROR: " + Text("TENDER_IS_NOT_PAYMENT", 20), Run(() => App.Close("PaymentNumber=20")));
            Assert.Contains("ERROR: " + Text("OPERATION_NOT_ALLOWED_FOR_ORDERTYPE"), Run(() => App.Close("PaymentNumber=1,OrderTypeFilter=2:3,VoidParams=FG:*")));
            Run(() => App.Close("PaymentNumber=1,PromptConfirm=true,VoidParams=FG:*"), "n\n");

            var check = CheckByGuid("c101");
            Assert.True(Workstation.CheckActive && check.IsOpenCheck);
            Assert.Equal(0M, check.Payment);
            Assert.Empty(check.Data);
            Assert.DoesNotContain(check.Detail, d => d.Voided);
        }
    }
}
