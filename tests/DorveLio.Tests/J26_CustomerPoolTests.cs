/*
 * Builds the shared customer-pool and lead-pool fixture used by the pool tests, then tests the
 * customer side of it. Salespeople claim customers from pools and return them; managers assign and
 * move them, and quotas, membership, voided data and a five-second re-edit interval are enforced.
 * SOAP calls answer "OK" or a message string, while API calls wrap their message in JSON that Res
 * unwraps. Tests call Age between two changes of the same record, because without it the second
 * change is refused with "TimeLack".
 */
using System.Data;
using Xunit;

namespace DorveLio.Tests
{
    /// <summary>
    /// Pools of the J26-J29 tests. Users 1 admin, 2 manager, 3 and 4 members, 5 outsider. Customer pools: 1006 (quota 2;
    /// manager 2; members 3, 4) with child 1007 (member 3), 1008 (claim by assignment only; manager 2; member 3); customers
    /// 1001, 1002, 1005 in 1006, 1003 in 1007, 1004 in 1008. Lead pools: 2001 (quota 2; manager 2; members 3, 4) with child
    /// 2002 (member 3); leads 3001, 3002 in 2001, 3003 in 2002. Nothing modified in the last five seconds.
    /// </summary>
    public abstract class PoolTest : ServiceTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this seeding runs before each test
        /// method.
        /// </summary>
        protected PoolTest()
        {
            // Users 3 to 5 get display names that later appear in messages and member lists; the
            // admin and manager keep their login as display name.
            foreach (var u in new[] { "admin", "mgr", "u3", "u4", "u5" }) AddUser(u, u == "u3" ? "张三" : u == "u4" ? "李四" : u == "u5" ? "王五" : u, "1");
            // Every pool, customer and lead is inserted with a fixed FID so the tests can address
            // them by number; child pools point to their parent through FParentID.
            Sql(@"insert into t_RoleUser(FID,FUserID) values(1,1)
                insert into crm_CustomerSea(FID,FNumber,FName,FParentID,FMax,FGoAndGetRule) values(1006,'S1',N'华东公海',0,2,0),(1007,'S2',N'上海公海',1006,0,0),(1008,'S3',N'华南公海',0,0,1)
                insert into crm_CustomerSeaManageUser values(1006,2),(1008,2)
                insert into crm_CustomerSeaLeaguerUser values(1006,3),(1006,4),(1007,3),(1008,3)
                insert into crm_Customer(FID,FNumber,FName,FToSeaID,FModifierDate) values(1001,'C1',N'甲公司',1006,'2020-01-01'),(1002,'C2',N'乙公司',1006,'2020-01-01'),
                    (1003,'C3',N'丙公司',1007,'2020-01-01'),(1004,'C4',N'丁公司',1008,'2020-01-01'),(1005,'C5',N'戊公司',1006,'2020-01-01')
                insert into crm_SaleLeadSea(FID,FNumber,FName,FParentID,FMax) values(2001,'L1',N'线索池一',0,2),(2002,'L2',N'线索池二',2001,0)
                insert into crm_SaleLeadSeaManageUser values(2001,2)
                insert into crm_SaleLeadSeaLeaguerUser values(2001,3),(2001,4),(2002,3)
                insert into crm_SaleLead(FID,FNumber,FName,FCompanyName,FToSeaID,FModifierDate) values(3001,'X1',N'赵线索',N'甲厂',2001,'2020-01-01'),
                    (3002,'X2',N'钱线索',N'乙厂',2001,'2020-01-01'),(3003,'X3',N'孙线索',N'丙厂',2002,'2020-01-01')");
        }

        /// <summary>Moves the last change of every record out of the five-second re-edit interval.</summary>
        protected static void Age() => Sql("update crm_Customer set FModifierDate='2020-01-01' update crm_SaleLead set FModifierDate='2020-01-01'");

        /// <summary>
        /// Returns the first cell of the query as text; Convert.ToString turns a DBNull cell into
        /// an empty string, which some assertions rely on.
        /// </summary>
        protected static string Cell(string sql) => System.Convert.ToString(Sql(sql).Rows[0][0]);

        /// <summary>The "Result" of a CRMApi answer whose result is a one-row table (or a plain string).</summary>
        protected static string Res(string answer)
        {
            // CRMApi answers either put a message string straight into Result or wrap it in a
            // table whose first row has a Result column; both shapes are handled.
            var r = Json(answer)["Result"];
            return r.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)r : (string)r["Table"][0]["Result"];
        }
    }

    public class J26_CustomerPoolTests : PoolTest
    {
        [Fact]
        public void SalespeopleClaimReturnAndManagersAssignAndMoveCustomers()
        {
            var list = Soap.QuerySeaList(-1, "", 1, 20, "", 3);
            Assert.Equal(4, System.Convert.ToInt32(list.Tables[0].Rows[0]["count"]));   // 1004 is in an assign-only pool
            // Pool 1006 lists its three own customers (1001, 1002, 1005); 1003 sits in the child
            // pool 1007 and is not included.
            Assert.Equal(3, Soap.QueryCustomerSeaList(1006, 3, 1, 20, "", "").Tables[1].Rows.Count);
            // One row for each of the three seeded customer pools.
            Assert.Equal(3, Soap.QueryCustomerSeaName().Tables[0].Rows.Count);

            Assert.Equal("OK", Soap.ReceiveCustomer("1001", 3));
            Assert.Equal("OK", Soap.ReturnCustomer("1001", 3, "无需求"));
            // The return clears the owner and keeps the given reason in FReturn.
            Assert.Equal("无需求", Cell("select FReturn from crm_Customer where FToUser is null and FID=1001"));

            Assert.Equal("领取成功", Res(Api.ReceiveCustomer("1002", "3")));
            // After 1001 was returned and 1002 claimed, user 3 holds one customer in 1006, against
            // the pool's FMax of 2.
            var count = Json(Api.QuerySeaReceiveCount(1006, 53, 3))["Result"]["Table"][0];
            Assert.Equal(1, (int)count["count"]);
            Assert.Equal(2, (int)count["FMax"]);
            // Without aging, the assignment would fall inside the five-second interval after the
            // claim above.
            Age();
            Assert.Equal("操作成功", Res(Api.DistributionCustomer("1002", 4, 2)));
            Age();
            // Moving 1002 into pool 1008 keeps user 4 as its owner, as the next assertion checks.
            Assert.Equal("OK", Soap.TransferCustomer("1002", 4, 1008));
            Assert.Equal("1008", Cell("select FToSeaID from crm_Customer where FID=1002 and FToUser=4"));
            // The move target list holds the three customer pools.
            Assert.Equal(3, Soap.GetTransferSeaInfo("customer").Tables[0].Rows.Count);
        }

        [Fact]
        public void PoolsShowTheirQuotaAndAnEmptyQuotaSetsNoLimitOnAssigning()
        {
            // The pool's FMax is reported as FCustQty.
            Assert.Equal(2, Soap.QueryOneSea(1006).Tables[0].Rows[0]["FCustQty"]);
            Assert.Equal(2, Soap.QueryOneSaleLeadSea(2001).Tables[0].Rows[0]["FLeadQty"]);
            Assert.Equal("2", Rows(Soap.QuerySaleLeadSeaList(-3, "", 1, 10, "", 2).Tables[1], "FLeadQty"));
            Sql("insert into crm_SaleLeadSeaManageUser values(2001,4)");
            Assert.Equal("2", Rows(Soap.QuerySaleLeadSeaList(-1, "", 1, 10, "", 2).Tables[1], "FLeadQty"));   // listed once with two managers

            // FMax 0 removes the quota of 1006, and the team row gives user 2 a share in customer
            // 1001.
            Sql("update crm_CustomerSea set FMax=0 where FID=1006 insert into crm_CustomerTeam(FID,FUserID,FPower,FBan) values(1001,2,1,0)");
            Assert.Equal("操作成功", Res(Api.DistributionCustomer("1002", 4, 2)));
            Assert.Equal("OK", Soap.DistributionCustomer("1001", 4, 2));
            // Both assignments went through, so user 4 now holds two claimed customers.
            Assert.Equal("2", Cell("select count(1) from crm_Customer where FToUser=4 and FGetStatus=1"));
        }

        [Fact]
        public void MovingCustomersChecksTheQuotaOfThePoolTheyGoTo()
        {
            // 4 holds 1001, 1002, 1005 in 1006 (quota 2) and 1003 in 1007 (quota 1); 1008 has no quota
            Sql("update crm_Customer set FToUser=4 where FID in(1001,1002,1003,1005) update crm_CustomerSea set FMax=1 where FID=1007");
            // Pool 1008 has no quota, so the move passes although user 4 holds four customers.
            Assert.Equal("OK", Soap.TransferCustomer("1002", 4, 1008));
            Assert.Equal("操作成功", Res(Api.TransferCustomer("1005", 2, 1008)));
            // User 4 already holds 1003 in pool 1007, whose quota is now 1, so a second customer
            // there is refused.
            Assert.Equal("请检查客户所属负责人在转到公海池负责的客户数量", Soap.TransferCustomer("1001", 4, 1007));
            // The refused move leaves the customer in its old pool.
            Assert.Equal("1006", Cell("select FToSeaID from crm_Customer where FID=1001"));
        }

        [Fact]
        public void ClaimingChecksMembershipQuotaOwnerAndVoid()
        {
            // User 5 is not a member of 1006.
            Assert.Equal("你无当前公海池成员权限！", Soap.ReceiveCustomer("1001", 5));
            // Comma-separated ids are claimed as one batch; this batch brings user 3 to the quota
            // of 2.
            Assert.Equal("OK", Soap.ReceiveCustomer("1001,1002", 3));
            // A third customer from 1006 exceeds the quota, and the message names the pool.
            Assert.Equal("华东公海，超出最大保有量，<br/>领取失败！", Soap.ReceiveCustomer("1005", 3));
            Assert.Equal("已有负责人，领取失败！", Soap.ReceiveCustomer("1001", 4));
            Sql("update crm_Customer set FBan=1 where FID=1003");
            // FBan=1 marks the customer as voided, which blocks the claim.
            Assert.Equal("数据已作废，领取失败！", Soap.ReceiveCustomer("1003", 3));
            // A non-numeric id list is refused with a generic error.
            Assert.Equal("数据异常", Soap.ReceiveCustomer("x", 3));

            Assert.Equal("您不是该客户所属公海池成员，无法领取", Res(Api.ReceiveCustomer("1005", "5")));
            Assert.Equal("您已达该客户所属公海领取规则上限", Res(Api.ReceiveCustomer("1005", "3")));
            Assert.Equal("该客户已有所属人，请刷新重试", Res(Api.ReceiveCustomer("1002", "4")));
            // User 4 holds no customer in 1006 yet, so this claim stays under the quota.
            Assert.Equal("领取成功", Res(Api.ReceiveCustomer("1005", "4")));
        }

        [Fact]
        public void OnlyOwnersAndPoolManagersChangeCustomersAndNotTwiceInFiveSeconds()
        {
            Assert.Equal("OK", Soap.ReceiveCustomer("1001", 3));
            // User 4 neither holds 1001 nor manages its pool, so the return, assignment and move
            // below are all refused.
            Assert.Equal("无此数据的操作权限！", Soap.ReturnCustomer("1001", 4, ""));
            Assert.Equal("您没有操作权限", Res(Api.ReturnCustomer("1001", 4, "")));
            Assert.Equal("您无相关权限", Res(Api.DistributionCustomer("1001", 4, 3)));
            Assert.Equal("您无相关权限", Soap.TransferCustomer("1001", 4, 1007));
            Sql("insert into crm_CustomerTeam(FID,FUserID,FPower,FBan) values(1001,4,1,0)");
            Assert.Equal("无此数据的操作权限！", Soap.DistributionCustomer("1001", 4, 2));   // who assigns must hold the customer, whatever the new owner holds
            // No Age call comes after this assignment, so the next two changes of 1001 fall inside
            // the five-second interval.
            Assert.Equal("OK", Soap.DistributionCustomer("1001", 4, 3));
            Assert.Equal("TimeLack", Soap.DistributionCustomer("1001", 3, 4));
            Assert.Equal("TimeLack", Res(Api.TransferCustomer("1001", 2, 1008)));
            // The team row added above was the only one, so the successful assignment also removed
            // it.
            Assert.Equal("0", Cell("select count(1) from crm_CustomerTeam"));
        }

        [Fact]
        public void PoolsAreSearchedAndTransferRulesAndRecordsReported()
        {
            // The search matches only pool 1006; its ReceiveCount of 3 equals the three customers
            // seeded into it.
            var seas = Json(Api.QuerySeaList("华东"))["Result"]["Table"];
            Assert.Single(seas);
            Assert.Equal(3, (int)seas[0]["ReceiveCount"]);

            Sql("update crm_CustomerSea set FTransferRule=1 where FID=1007");
            // A batch that includes customer 1003 from pool 1007, which now has FTransferRule=1,
            // is refused with a message listing customer names; 1001 alone passes.
            Assert.Equal("以下客户所属公海规定领取后不允许改变公海：【甲公司】，您可单独转移这些客户", Soap.CheckCustSeaTran(53, "1001,1003"));
            Assert.Equal("OK", Soap.CheckCustSeaTran(53, "1001"));

            Sql(@"insert into crm_Record(FCustomerName,distributor,FState,createtime) values(N'甲公司',N'经销商A',N'已报备','2024-01-01'),
                (N'甲公司',N'经销商B',N'跟进中','2024-02-01'),(N'乙公司',N'经销商C',N'x','2024-03-01')");
            DataTable rec = Soap.RecordQuery("甲公司", 1, 10).Tables[0];
            // Of the two report rows for the same customer name, only one comes back.
            Assert.Equal("经销商B", ((DataRow)Assert.Single(rec.Rows))["distributor"]);
            // An empty customer name yields no DataSet at all.
            Assert.Null(Soap.RecordQuery("", 1, 10));
        }
    }
}
