/*
 * Tests the lead-pool counterparts of the customer pool operations on the same fixture. SOAP
 * claims return a DataSet whose first cell holds either the number of leads claimed or an error
 * code such as "DataCover", "ExceedNumber" or "TimeLack". API claims return a message string
 * unwrapped through Res. The last test checks that a lead placed into a pool, claimed and returned
 * through either client shows up in the listings of both clients.
 */
using System;
using Xunit;

namespace DorveLio.Tests
{
    public class J27_LeadPoolTests : PoolTest
    {
        [Fact]
        public void SalespeopleClaimReturnAndAssignAndMoveLeads()
        {
            // One name row for each of the two lead pools.
            Assert.Equal(2, Soap.QuerySaleLeadSeaLeadName().Tables[0].Rows.Count);
            Assert.Equal(2, Soap.QuerySaleLeadSeaLeadList(2001, 3, 1, 20, "", "").Tables[1].Rows.Count);
            // The num column counts the leads the claim took, here one.
            Assert.Equal(1, Convert.ToInt32(Soap.ReceiveSaleLead("3001", 3).Tables[0].Rows[0]["num"]));
            Age();
            Assert.Equal("OK", Soap.ReturnSaleLead("3001", 3, "无效"));
            Assert.Equal("无效", Cell("select FReturn from crm_SaleLead where FToUser is null and FID=3001"));

            var seas = Json(Api.QuerySaleLeadSeaList("池一"))["Result"]["Table"];
            // Searching "池一" matches only pool 2001, whose ReceiveCount is its two leads.
            Assert.Equal(2, (int)Assert.Single(seas)["ReceiveCount"]);
            Assert.Equal("领取成功", Res(Api.ReceiveSaleLead("3002", 3)));
            Age();
            Assert.Equal("操作成功", Res(Api.DistributionSaleLead("3002", "4", 3)));
            // Adding user 4 as a manager of 2001 comes right before the move of 3002 into the
            // child pool 2002, which then succeeds.
            Sql("insert into crm_SaleLeadSeaManageUser values(2001,4)");
            Assert.Equal("操作成功", Res(Api.TransferSaleLead("3002", "4", "2002", "3")));
            // Searching "钱" inside 2002 for user 4 finds only the moved lead; Table1 carries the
            // total count used for paging.
            var list = Json(Api.QuerySaleLeadSeaLeadList(2002, "钱", 4, 1))["Result"];
            Assert.Equal(3002, (int)Assert.Single(list["Table"])["FID"]);
            Assert.Equal(1, (int)list["Table1"][0]["count"]);
            Assert.Equal(3, ((Newtonsoft.Json.Linq.JArray)Json(Api.QuerySaleLeadSeaLeadList(-1, "", 4, 1))["Result"]["Table"]).Count);   // -1: every pool
            Assert.Equal("OK", Soap.ReturnSaleLead("3002", 4, ""));
        }

        [Fact]
        public void ClaimingChecksQuotaOwnerIntervalAndMembership()
        {
            // Reads the first cell of the first table, where a claim leaves either the claimed
            // count or an error code.
            string Error(string ids, int user) => Soap.ReceiveSaleLead(ids, user).Tables[0].Rows[0][0].ToString();
            Sql("insert into crm_SaleLead(FID,FName,FToSeaID,FToUser,FModifierDate) values(3009,N'无主线索',2002,0,'2020-01-01')");   // 0: nobody holds it
            // An owner of 0 counts as unowned, so the claim succeeds with a count of 1.
            Assert.Equal("1", Error("3009", 3));
            // Two leads claimed at once; user 3 now holds two leads in 2001, its quota.
            Assert.Equal("2", Error("3001,3002", 3));
            // 3001 already belongs to user 3, so user 4 gets "DataCover".
            Assert.Equal("DataCover", Error("3001", 4));
            Sql("insert into crm_SaleLead(FName,FToSeaID,FModifierDate) values(N'新线索',2001,'2020-01-01')");
            // The lead just inserted received an identity FID, so the largest FID is its id.
            string id = Cell("select max(FID) from crm_SaleLead");
            // User 3 is at the quota of 2001, so a third lead is refused.
            Assert.Equal("ExceedNumber", Error(id, 3));
            // A fresh modification date puts the lead inside the five-second interval, so user 4
            // gets "TimeLack" although under quota.
            Sql("update crm_SaleLead set FModifierDate=getdate() where FID=" + id);
            Assert.Equal("TimeLack", Error(id, 4));
            // A non-numeric id returns a DataSet with no tables instead of an error code.
            Assert.Equal(0, Soap.ReceiveSaleLead("x", 3).Tables.Count);

            Assert.Equal("您已达该线索所属线索领取规则上限", Res(Api.ReceiveSaleLead(id, 3)));
            Assert.Equal("您不是该线索所属线索池成员，无法领取", Res(Api.ReceiveSaleLead("3003", 4)));
            Assert.Equal("该线索已有所属人，请刷新重试", Res(Api.ReceiveSaleLead("3001", 4)));
            // After the five seconds passed, user 4 is under quota and the lead is free, so the
            // API claim succeeds.
            Assert.Equal("领取成功", Res(Api.ReceiveSaleLead(id, 4)));
            Assert.Equal("参数异常", Res(Api.ReceiveSaleLead("", 3)));
        }

        [Fact]
        public void AssigningAndMovingNeedTheOwnerAPoolMemberAndTheManager()
        {
            Assert.Equal("领取成功", Res(Api.ReceiveSaleLead("3001", 3)));
            Age();
            Assert.Equal("您没有操作权限", Res(Api.DistributionSaleLead("3001", "4", 2)));
            // The message names the pool of the lead when the chosen user is not a member of it.
            Assert.Equal("所选用户不属于 线索池一 成员", Res(Api.DistributionSaleLead("3001", "5", 3)));
            Assert.Equal("所选用户不属于 线索池一 成员", Res(Api.TransferSaleLead("3001", "3", "2002", "5")));
            Assert.Equal("您无相关权限", Res(Api.TransferSaleLead("3001", "3", "2002", "3")));
            Assert.Equal("您没有操作权限", Res(Api.ReturnSaleLead("3001", 4, "")));
            Assert.Equal("无此数据的操作权限！", Soap.ReturnSaleLead("3001", 4, ""));

            // User 3 holds 3001, so moving it into 2002 succeeds; the immediate move back falls
            // inside the five-second interval.
            Assert.Equal("OK", Soap.TransferSaleLead("3001", 3, 2002));
            Assert.Equal("TimeLack", Soap.TransferSaleLead("3001", 3, 2001));
            Assert.Equal("2002", Cell("select FToSeaID from crm_SaleLead where FID=3001"));
            Sql("insert into crm_SaleLeadTeam(FID,FUserID,FPower,FBan) values(3001,4,1,0)");
            Age();
            Assert.Equal("无此数据的操作权限！", Soap.DistributionSaleLead("3001", 4, 2));   // who assigns must hold the lead, whatever the new owner holds
            Assert.Equal("OK", Soap.DistributionSaleLead("3001", 4, 3));
            // The holder's assignment made user 4 the owner.
            Assert.Equal("4", Cell("select FToUser from crm_SaleLead where FID=3001"));
            // An empty id list is refused before any lookup.
            Assert.Equal("参数异常", Soap.DistributionSaleLead("", 4, 2));
        }

        [Fact]
        public void ALeadPutIntoAPoolFromEitherClientIsListedAndClaimedByBoth()
        {
            // LeadData builds the lead form JSON; setting Sea to 2002 and passing "sea" creates
            // the lead directly inside that pool.
            var lead = Newtonsoft.Json.Linq.JObject.Parse(CustomerRecordsTest.LeadData("周线索", "丁厂"));
            lead["Sea"] = "2002";
            Assert.Equal("OK", Soap.OperationOneSaleLead("新增", 0, 2, lead.ToString(), "sea"));
            string id = Cell("select max(FID) from crm_SaleLead");
            Assert.Equal(id, (string)Assert.Single(Json(Api.QuerySaleLeadSeaLeadList(2002, "周", 3, 1))["Result"]["Table"])["FID"]);
            // The same new lead appears in the SOAP list for bill 57 filtered on pool 2002.
            Assert.Contains(int.Parse(id), Crm.Ids(Soap.GetListData(57, 1, 1, 20, 2002, "", "FID", "asc").Tables[1]));

            // pool 2002 has no quota: one member claims from both clients, and a lead returned from either is back in both lists
            Assert.Equal("领取成功", Res(Api.ReceiveSaleLead(id, 3)));
            Assert.Equal(1, Convert.ToInt32(Soap.ReceiveSaleLead("3003", 3).Tables[0].Rows[0]["num"]));
            // With both of its leads claimed, the pool list for 2002 is empty.
            Assert.Empty(Soap.GetListData(57, 1, 1, 20, 2002, "", "FID", "asc").Tables[1].Rows);
            Assert.Equal("OK", Soap.ReturnSaleLead(id, 3, ""));
            Assert.Equal("操作成功", Res(Api.ReturnSaleLead("3003", 3, "")));
            Assert.Equal(2, Soap.QuerySaleLeadSeaLeadList(2002, 3, 1, 20, "", "").Tables[1].Rows.Count);
            // After the two returns, one through each client, both leads are listed again by both
            // query paths.
            Assert.Equal(2, Soap.GetListData(57, 1, 1, 20, 2002, "", "FID", "asc").Tables[1].Rows.Count);
        }
    }
}
