/*
 * Drives the generic pool engine, Sea_ButtonMethod, which takes a bill number and an action name
 * such as claim, assign, change group, delete or batch member changes. Extra arguments travel as a
 * JSON string. Bill 53 is used with customer ids, 56 with lead ids, and 59 and 58 with customer
 * and lead pools. Tree pickers return the pools a user may pick for claiming, moving or managing.
 * Engine claims enforce same-pool batches, quota, membership and a re-claim interval counted from
 * the operation log, and each successful action writes a log entry.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J28_PoolEngineTests : PoolTest
    {
        /// <summary>
        /// DataTable.Select with an empty filter returns every row; the ids are sorted as strings,
        /// which matches numeric order for these equal-length ids.
        /// </summary>
        static string Ids(DataTable t, string where = "") => string.Join(",", t.Select(where).Select(r => r["id"].ToString()).OrderBy(i => i));

        /// <summary>
        /// Wraps the engine call with an empty JSON object and zeros for the last two arguments.
        /// </summary>
        string Sea(int bill, string action, int user, string ids, string json = "{}") => Soap.Sea_ButtonMethod(bill, action, user, ids, json, 0, 0);

        [Fact]
        public void PoolRecordsAreClaimedAssignedAndRegroupedThroughTheEngineWithTreePickers()
        {
            Assert.Equal(3, Soap.GetSeaGroup(59, 3).Tables[0].Rows.Count);
            // The API delivers the lead pool groups as a JSON string inside Result, so it is
            // parsed again; the two rows are the two lead pools.
            Assert.Equal(2, Newtonsoft.Json.Linq.JArray.Parse((string)Json(Api.GetSeaGroup(58, 1))["Result"]).Count);
            var receive = Soap.GetSeaTreeData_Receive(53, 3, "1003");
            // For customer 1003 the claim picker offers only its own pool 1007, in both tables.
            Assert.Equal("1007", Ids(receive.Tables[0]));
            Assert.Equal("1007", Ids(receive.Tables[1]));
            Assert.Equal("OK", Sea(53, "领取", 3, "1003"));
            // An engine claim sets the owner and FGetStatus 1.
            Assert.Equal("1", Cell("select FGetStatus from crm_Customer where FID=1003 and FToUser=3"));

            var transfer = Soap.GetSeaTreeData_Transfer(53, 2, "1002");
            Assert.Equal("1006,1007,1008", Ids(transfer.Tables[0]));
            Assert.Equal("1006", Ids(transfer.Tables[1]));                     // the pool does not allow moving elsewhere
            // Assignment takes the new owner and target pool from the JSON; the API reports
            // success as Code "ok".
            Assert.Equal("ok", (string)Json(Api.Sea_ButtonMethod(53, "分配", 2, "1002", "{\"FToUserID\":\"4\",\"FToSeaID\":\"1006\"}", 0, 0))["Code"]);
            // Change group moves the unowned customer 1005 into pool 1007.
            Assert.Equal("OK", Sea(53, "改变分组", 2, "1005", "{\"FToSeaID\":\"1007\"}"));
            Assert.Equal("1007", Cell("select FToSeaID from crm_Customer where FID=1005"));
            var members = Soap.GetUserGroupTreeData_Sea(53, "1006");
            // The member picker for 1006 returns its members 3 and 4 in its second table.
            Assert.Equal("3,4", string.Join(",", members.Tables[1].Rows.Cast<DataRow>().Select(r => (int)r["FID"]).OrderBy(i => i)));
            // Every engine action logs its action name followed by the customer name in brackets,
            // in call order.
            Assert.Equal("领取(丙公司),分配(乙公司),改变分组(戊公司)", string.Join(",", Sql("select FOperType from crm_OperationLog order by FID").Rows.Cast<DataRow>().Select(r => r[0])));
        }

        [Fact]
        public void EngineClaimChecksClaimedBatchQuotaMembershipAndReclaimInterval()
        {
            Assert.Equal("OK", Sea(56, "领取", 3, "3001"));
            // The lead claimed a line earlier is refused to a second user.
            Assert.Equal("数据已被领取，领取失败！", Sea(56, "领取", 4, "3001"));
            // 1002 and 1003 belong to different pools, so the batch is refused as a whole.
            Assert.Equal("只能批量领取同一公海池的客户！", Sea(53, "领取", 3, "1002,1003"));
            Assert.Equal("你无当前公海池成员权限！", Sea(53, "领取", 5, "1001"));

            // a pool with a 3-day re-claim rule: a customer claimed today can't be claimed again, one claimed long ago can
            Sql("update crm_CustomerSea set FGetRule=3 where FID=1006");
            Assert.Equal("OK", Sea(53, "领取", 3, "1001"));
            // 1001 is already held, so adding 1002 and 1005 would reach 3 against the quota of 2;
            // the batch is refused and the pool named.
            Assert.Equal("以下公海池超出最大保有量：<br/>华东公海", Sea(53, "领取", 3, "1002,1005"));
            // Releasing 1001 by hand leaves its claim in the operation log, dated today.
            Sql("update crm_Customer set FToUser=null,FGetStatus=0 where FID=1001");
            // The claim logged today falls inside the 3-day rule, so the claim is refused with the
            // customer's name.
            Assert.Equal("甲公司，领取时间不在所属公海领取规则内，领取失败！", Sea(53, "领取", 4, "1001"));
            // Backdating the log places the earlier claim outside the 3 days, so the claim passes.
            Sql("update crm_OperationLog set FDate='2020-01-01'");
            Assert.Equal("OK", Sea(53, "领取", 4, "1001"));
            // An unknown action name is refused.
            Assert.Equal("参数错误", Sea(53, "飞", 4, "1001"));
        }

        [Fact]
        public void ACustomerClaimedThroughTheEngineAndReturnedThroughEitherClientIsInThePoolAgain()
        {
            Assert.Equal("OK", Sea(53, "领取", 3, "1001"));
            Assert.Equal("OK", Soap.ReturnCustomer("1001", 3, ""));
            // After a SOAP return, the bill 55 list for pool 1006 shows the customer again, and
            // user 4 can claim it through the engine.
            Assert.Contains(1001, Crm.Ids(Soap.GetListData(55, 1, 1, 20, 1006, "", "FID", "asc").Tables[1]));
            Assert.Equal("OK", Sea(53, "领取", 4, "1001"));
            Assert.Equal("操作成功", Res(Api.ReturnCustomer("1001", 4, "")));
            Assert.Equal("OK", Sea(53, "领取", 3, "1001"));
        }

        [Fact]
        public void ManagersAssignDeleteAndEditMembersWithinTheirPoolTree()
        {
            // User 3 neither holds 1001 nor manages its pool.
            Assert.Equal("无此数据的操作权限！", Sea(53, "分配", 3, "1001", "{\"FToUserID\":\"4\",\"FToSeaID\":\"\"}"));
            // User 5 is not a member of 1006; the message names the user and the pool.
            Assert.Equal("王五无“华东公海”公海权限！", Sea(53, "分配", 2, "1001", "{\"FToUserID\":\"5\",\"FToSeaID\":\"1006\"}"));
            Assert.Equal("OK", Sea(53, "分配", 2, "1003", "{\"FToUserID\":\"4\",\"FToSeaID\":\"\"}"));   // 1007 is under 1006
            // 1003 is owned now, so its group cannot change.
            Assert.Equal("数据已被领取，改变分组失败！", Sea(53, "改变分组", 2, "1003", "{\"FToSeaID\":\"1008\"}"));

            Sql("insert into crm_WorkServiceReq(FReqCustID) values(1002)");
            // A service request that references the customer blocks its deletion.
            Assert.Equal("该客户在服务工单中有服务记录，不能删除", Sea(53, "删除", 2, "1002"));
            Assert.Equal("无此数据的操作权限！", Sea(53, "删除", 3, "1005"));
            Assert.Equal("OK", Sea(53, "删除", 2, "1005"));
            // The engine delete removed the customer row.
            Assert.Equal("0", Cell("select count(1) from crm_Customer where FID=1005"));

            Assert.Equal("OK", Sea(59, "批量添加成员", 1, "1007,1008", "{\"FUserIDs\":\"4,5\"}"));
            Assert.Equal("OK", Sea(59, "批量删除成员", 1, "1008", "{\"FUserIDs\":\"3,5\"}"));
            // 1007 keeps member 3 and gains 4 and 5; in 1008 only user 4 remains after 3 and 5
            // were removed.
            Assert.Equal("1007:3,1007:4,1007:5,1008:4", string.Join(",", Sql("select FID,FUserID from crm_CustomerSeaLeaguerUser where FID>1006 order by FID,FUserID").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));
        }

        [Fact]
        public void PoolTreeShowsManageAndMemberRightsPerUser()
        {
            var member = Soap.GetSeaTreeData(59, 3, "All", false, false).Tables[0];
            // User 3, a member of 1006 and 1008, sees all three pools with member rights and
            // without manage rights; 1007 is a child of 1006.
            Assert.Equal("1006,1007,1008", Ids(member, "IsLeaguerPower=1 and IsManagePower=0"));
            var manager = Soap.GetSeaTreeData(59, 2, "Manage", false, true);
            // With the last flag true, manager 2's pools come in the second table.
            Assert.Equal("1006,1007,1008", Ids(manager.Tables[1]));
            // User 5 belongs to no pool and gets an empty manage tree.
            Assert.Equal(0, Soap.GetSeaTreeData(59, 5, "Manage", false, false).Tables[0].Rows.Count);
            // In Edit mode all three pools carry IsManagePower=1 for user 3.
            Assert.Equal("1006,1007,1008", Ids(Soap.GetSeaTreeData(59, 3, "Edit", false, false).Tables[0], "IsManagePower=1"));
            Assert.Equal("1006,1007,1008", Ids(Soap.GetSeaTreeData(59, 3, "Leaguer", true, false).Tables[0], "IsLeaguerPower=1"));
            var admin = Json(Api.GetSeaTreeData(58, 1, "All", false, true))["Result"];
            // The admin's lead pool tree lists both lead pools in Table1.
            Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)admin["Table1"]).Count);
            // For lead 3003 the API claim picker offers its pool 2002.
            Assert.Equal("2002", (string)Json(Api.GetSeaTreeData_Receive(56, 3, "3003"))["Result"]["Table1"][0]["id"]);
        }
    }
}
