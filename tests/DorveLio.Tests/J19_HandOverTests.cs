/*
 * Tests handing records from one user to another through ReplaceCustomerToUser and its contact and
 * lead variants, over Soap and Api. Records() builds a customer with two contacts and a linked
 * lead, then back-dates FModifierDate on all three tables. The refusal test skips Records, and a
 * freshly made customer there is refused with TimeLack, so the back-dating is what lets the other
 * hand-overs run. The asserts cover result messages, new FToUser values, team rows left behind,
 * pool quotas, rights and pool membership.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DorveLio.Tests
{
    public class J19_HandOverTests : CustomerRecordsTest
    {
        /// <summary>
        /// Set by Records; xUnit builds a new instance for each test, so these never carry over
        /// between tests.
        /// </summary>
        int c, k1, k2, l;

        void Records()
        {
            c = NewCustomer("客户甲", Owner);
            k1 = NewContact(c, "李四", Owner);
            k2 = NewContact(c, "张三", Owner);
            l = NewLead("王五", "客户甲", Owner);
            // No where clause is needed because c is the only customer at this point; linking the
            // lead lets the lead flags of a hand-over reach it.
            Sql("update crm_Customer set FSaleLead=@p0", l);
            Sql("update crm_Customer set FModifierDate='2020-01-01' update crm_CustContact set FModifierDate='2020-01-01' update crm_SaleLead set FModifierDate='2020-01-01'");
        }

        [Fact]
        public void ResigningOwnerHandsCustomerWithContactsAndLeadToColleague()
        {
            Records();
            var result = Soap.ReplaceCustomerToUser(c.ToString(), Owner, Other, "true", "true", "false", "true", "true");
            // The customer entry holds a plain value ("1") while the contact and lead entries hold
            // messages, and each kind gets its own key.
            Assert.Equal(new Dictionary<string, string> { ["更换客户负责人"] = "1", ["更换联系人负责人"] = "操作成功", ["更换销售线索负责人"] = "操作成功" }, result);
            Assert.Equal(Other, Cell("select FToUser from crm_Customer"));
            Assert.Equal(new[] { Other.ToString(), Other.ToString() }, Col(Sql("select FToUser from crm_CustContact"), "FToUser"));
            Assert.Equal(Other, Cell("select FToUser from crm_SaleLead"));
            // Union all returns one label per row found: Owner keeps rows in the customer and lead
            // team tables, while the contact team table has no rows at all.
            Assert.Equal(new[] { "crm_CustomerTeam", "crm_SaleLeadTeam" }, Col(Sql("select 'crm_CustomerTeam' t from crm_CustomerTeam where FUserID=@p0 union all select 'crm_CustContactTeam' from crm_CustContactTeam union all select 'crm_SaleLeadTeam' from crm_SaleLeadTeam where FUserID=@p0", Owner), "t"));
        }

        [Fact]
        public void SeveralCustomersAreHandedOverWithTheirLeads()
        {
            Records();
            int c2 = NewCustomer("客户乙", Owner), l2 = NewLead("赵六", "客户乙", Owner);
            Sql("update crm_Customer set FSaleLead=@p0 where FID=@p1 update crm_Customer set FModifierDate='2020-01-01' update crm_SaleLead set FModifierDate='2020-01-01'", l2, c2);
            var result = Soap.ReplaceCustomerToUser(c + "," + c2, Owner, Other, "false", "false", "false", "true", "false");
            // With two ids the customer entry becomes "2", and no contact key appears because the
            // contact flags are false.
            Assert.Equal(new Dictionary<string, string> { ["更换客户负责人"] = "2", ["更换销售线索负责人"] = "操作成功" }, result);
            Assert.Equal(new[] { Other.ToString(), Other.ToString() }, Col(Sql("select FToUser from crm_SaleLead"), "FToUser"));
        }

        [Fact]
        public void MiniProgramHandsOverCustomerLeadAndContactsOneByOne()
        {
            Records();
            // The Api variant takes the receiver as a string and answers with one text that has a
            // part for each kind of record.
            string text = (string)Json(Api.ReplaceCustomerToUser(c.ToString(), Owner, Other.ToString(), "false", "true", "false", "true", "false"))["Result"];
            Assert.EndsWith("客户负责人:更换成功，联系人负责人:更换成功，销售线索负责人:更换成功", text);
            // One row of four subqueries checks the customer, both contacts and the lead in a
            // single assert.
            Assert.Equal(new object[] { Other, Other, Other, Other }, Sql("select (select FToUser from crm_Customer),(select FToUser from crm_CustContact where FEntryID=@p0),(select FToUser from crm_CustContact where FEntryID=@p1),(select FToUser from crm_SaleLead)", k1, k2).Rows[0].ItemArray);

            Assert.Equal("操作成功", (string)Json(Api.ReplacSaleLeadToUser(l.ToString(), Other, Third.ToString(), "true", true))["Result"]);
            Assert.Equal("操作成功", (string)Json(Api.ReplacContactToUser(k1.ToString(), Other, Third.ToString(), "false", true))["Result"]);
            // The lead is back-dated again before it is handed on a second time.
            Sql("update crm_SaleLead set FModifierDate='2020-01-01'");
            Assert.Equal("操作成功", Soap.ReplacSaleLeadToUser(l.ToString(), Third, Owner, "false", true));
            Assert.Equal(new object[] { Owner, Third }, Sql("select (select FToUser from crm_SaleLead),(select FToUser from crm_CustContact)").Rows[0].ItemArray);
            Assert.Equal(Other, Cell("select FUserID from crm_SaleLeadTeam"));
        }

        [Fact]
        public void HandOverStopsAtTheReceiversPoolQuota()
        {
            Records();
            NewCustomer("客户乙", Other);
            // Both pools get FMax 1, and Other already holds one customer and one lead in them, so
            // receiving one more of either would exceed the limit.
            Sql(@"insert into crm_CustomerSea(FID,FName,FMax) values(7,N'华东公海',1) update crm_Customer set FToSeaID=7,FModifierDate='2020-01-01'
                insert into crm_SaleLeadSea(FID,FName,FMax) values(8,N'线索池',1) insert into crm_SaleLead(FName,FToSeaID,FToUser) values(N'他的线索',8,@p0)
                update crm_SaleLead set FToSeaID=8,FModifierDate='2020-01-01'", Other);
            Assert.Equal("ExceedNumber", Soap.ReplaceCustomerToUser(c.ToString(), Owner, Other, "false", "false", "false", "false", "false")["更换客户负责人"]);
            Assert.Equal("所选用户负责客户数量超过公海池限制", Soap.ReplacSaleLeadToUser(l.ToString(), Owner, Other, "false", true));
            // Neither refused hand-over moved anything, and Owner still holds both records.
            Assert.Equal(new object[] { Owner, Owner }, Sql("select (select FToUser from crm_Customer where FID=@p0),(select FToUser from crm_SaleLead where FID=@p1)", c, l).Rows[0].ItemArray);
        }

        [Fact]
        public void HandOverIsRefusedTooSoonWithoutRightsOrOutsideTheReceiversPool()
        {
            int c2 = NewCustomer("客户乙", Owner);
            // c2 is not back-dated, so the hand-over is refused as too soon.
            Assert.Equal("TimeLack", Soap.ReplaceCustomerToUser(c2.ToString(), Owner, Other, "false", "false", "false", "false", "false")["更换客户负责人"]);
            // Other does not own c2, so the answer arrives under the 提示 key instead of the
            // customer key.
            Assert.Equal("无此数据的操作权限！", Soap.ReplaceCustomerToUser(c2.ToString(), Other, Third, "false", "false", "false", "false", "false")["提示"]);
            Assert.Equal("您无相关权限", Soap.ReplacContactToUser(NewContact(c2, "李四", Owner).ToString(), Other, Third, "false", true));
            // Third becomes the only member of the pool that now holds the customer, so Other is
            // outside it and the refusal names the pool.
            Sql("insert into crm_CustomerSea(FName) values(N'华东公海') update crm_Customer set FToSeaID=1 insert into crm_CustomerSeaLeaguerUser(FID,FUserID) values(1,@p0)", Third);
            Assert.Equal("所选用户不属于 华东公海 成员", (string)Json(Api.ReplaceCustomerToUser(c2.ToString(), Owner, Other.ToString(), "false", "false", "false", "false", "false"))["Result"]);
            Assert.Equal(Owner, Cell("select FToUser from crm_Customer"));
        }
    }
}
