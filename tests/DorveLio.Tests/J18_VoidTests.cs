/*
 * Tests voiding (作废) of customers, contacts and leads through the Soap and Api entry points. They
 * check the ban status before and after the void, and that a voided record then refuses edits and
 * a second void. The second test checks that a comma-joined void fails as a whole, with one
 * message, when any id lacks rights or is already voided.
 */
using System;
using Xunit;

namespace DorveLio.Tests
{
    public class J18_VoidTests : CustomerRecordsTest
    {
        [Fact]
        public void OwnerVoidsCustomerLeadAndContactWhichThenRefuseBusiness()
        {
            int c = NewCustomer("客户甲", Owner), k = NewContact(c, "李四", Owner), l = NewLead("王五", "某公司", Owner);
            // Before the void this check passes; the same call at the end of the test returns the
            // refusal, so the pair shows the change of state.
            Assert.Equal("OK", Soap.IsBanStatus(53, c.ToString()));
            Assert.Equal("OK", Soap.DiscardCustomer(c.ToString(), Owner));
            Assert.Equal("操作成功", (string)Json(Api.DiscardSaleLead(l.ToString(), Owner))["Result"]);
            Assert.Equal("OK", Soap.DiscardContact(k.ToString(), Owner));

            Assert.Equal("数据已作废，不允许业务操作！", Soap.IsBanStatus(53, c.ToString()));
            Assert.Equal("showMessage", (string)Json(Api.IsBanStatus(56, l.ToString()))["Code"]);
            Assert.Equal("数据已作废，不允许业务操作！", Soap.IsBanStatus(54, k.ToString()));
            // Voiding the lead sets FBan, records the voiding user in FBanerID and fills FBanDate,
            // which is why the date filter finds the lead row.
            Assert.Equal(new object[] { true, Owner }, Sql("select FBan,FBanerID from crm_SaleLead where FBanDate is not null").Rows[0].ItemArray);
            Assert.Equal("数据已作废，不允许进行业务操作！", Soap.OperationOneCustomer("修改", CustData("改"), c, Owner, "customer"));
            Assert.Equal("数据已作废，不允许进行业务操作！", Soap.OperationOneSaleLead("修改", l, Owner, LeadData("改", "某公司"), "salelead"));
            Assert.Equal("该联系人已作废,无法进行操作", (string)Json(Api.DiscardContact(k.ToString(), Owner))["Result"]);
        }

        [Fact]
        public void VoidingNeedsRightsOnEveryRecord()
        {
            int mine = NewCustomer("客户甲", Owner), theirs = NewCustomer("客户乙", Other);
            // The list mixes an owned customer with one owned by Other, and the call answers with
            // a single failure message.
            Assert.Equal("包含无权限项，操作失败！", Soap.DiscardCustomer(mine + "," + theirs, Owner));
            Assert.Equal("您没有操作权限", (string)Json(Api.DiscardCustomer(theirs.ToString(), Owner))["Result"]);
            // A team row with FPower 1 on the other customer is enough to let Owner void it.
            Sql("insert into crm_CustomerTeam(FID,FUserID,FPower) values(@p0,@p1,1)", theirs, Owner);
            Assert.Equal("OK", Soap.DiscardCustomer(theirs.ToString(), Owner));
            Assert.Equal("包含已作废数据，操作失败！", Soap.IsBanStatus(53, mine + "," + theirs));
            Assert.Equal("包含已作废数据，操作失败！", Soap.DiscardCustomer(mine + "," + theirs, Owner));
            Assert.Equal("OK", Soap.IsBanStatus(58, mine.ToString()));
            // A non-numeric id returns 数据异常 instead of throwing.
            Assert.Equal("数据异常", Soap.DiscardSaleLead("x", Owner));
        }
    }
}
