/*
 * Crm seeds a small CRM shared by the list, button and merge tests. It has users and an employee
 * chain, two roles with power levels 1 and 2 on bills 53, 54 and 56, customer and lead pools with
 * managers and members, four customers, two contacts and three leads. J21 checks the screens
 * GetListData builds: field lists, saved filters, paging, detail reads, scope by role power and by
 * the group argument, pool screens, and quiet handling of unknown bills and odd sort text.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    /// <summary>A small CRM (users 1 admin, 2 张三, 3 李四 his superior, 4 王五; customers, contacts, leads, pools) for J21-J23, J38.</summary>
    static class Crm
    {
        /// <summary>
        /// Form JSON for adding a customer through the button engine. ProductUsage is a JSON string
        /// nested inside the JSON, hence the triple escapes. Of the three cat_PCC codes, J22 finds
        /// the county 320102 stored on the new customer.
        /// </summary>
        public const string Customer = "{\"custtype\":\"1\",\"FDeptVal\":\"2\",\"FToDeptVal\":\"2\",\"companyid\":\"1\",\"number\":\"C9\",\"name\":\"新客户\",\"IsExact\":\"0\",\"cat_PCC\":\"32,3201,320102\",\"Sea\":\"1\",\"IsDeal\":\"0\",\"lat\":\"\",\"lng\":\"\",\"MapPalce\":\"\",\"DealerReferences\":\"\",\"address\":\"玄武路9号\",\"ProductUsage\":\"[{\\\"FModel\\\":\\\"MT8071\\\",\\\"FQty\\\":\\\"5\\\"}]\",\"FHmiData\":\"[]\"}";

        /// <summary>
        /// The tests refer to rows by the ids they get in insert order, for example C1 as customer
        /// 1 and the ownerless pool customer C4 as 4. Customer 3 gets today as FGetTime while 1 and
        /// 2 were got long ago, and user 2 gets a power-1 team row on customer 3.
        /// </summary>
        public static void Seed(System.Func<string, object[], DataTable> sql)
        {
            sql(@"insert into t_User(FNumber,FName,FPwd,FBan,FEmpID) values('admin',N'管理员','1',0,null),('zs',N'张三','1',0,2),('ls',N'李四','1',0,1),('ww',N'王五','1',0,null)
                insert into crm_User(FID) select FID from t_User
                insert into t_RoleUser(FID,FUserID) values(1,1)
                insert into t_Emp(FName,FSupEmpID) values(N'李四',0),(N'张三',1)
                insert into crm_OrgStructure(FParentID,FCreateOrgID,FName) values(0,1,N'公司'),(1,1,N'销售部')
                insert into crm_OrgStructureEntry(FID,FUserID) values(2,2),(2,3),(1,4)
                insert into crm_RoleUser(FRoleID,FUserID) values(1,2),(2,3)
                insert into crm_RolePower(FID,FBillID,FQuery,FEdit,FDelete,FTransfer) values(1,53,1,1,1,1),(1,54,1,1,1,1),(1,56,1,1,1,1),(2,53,2,2,2,2),(2,54,2,2,2,2),(2,56,2,2,2,2)
                insert into crm_CustomerSea(FNumber,FName,FParentID) values('S1',N'华东公海',0),('S2',N'江苏公海',1)
                insert into crm_CustomerSeaManageUser values(1,3)
                insert into crm_CustomerSeaLeaguerUser values(1,2),(1,3)
                insert into crm_SaleLeadSea(FNumber,FName,FParentID) values('L1',N'线索池A',0)
                insert into crm_SaleLeadSeaManageUser values(1,3)
                insert into crm_SaleLeadSeaLeaguerUser values(1,2),(1,3)
                insert into crm_Customer(FType,FNumber,FName,FToUser,FToSeaID,FGetStatus,FPhone,FAddress,FBan,FGetTime) values
                (1,'C1',N'测试科技',2,1,1,'025-1111',N'南京路1号',0,'2024-01-01'),(2,'C2',N'测试科技',3,2,1,'025-2222',N'南京路2号',0,'2024-01-01'),
                (1,'C3',N'远方公司',4,1,1,'010-3333',N'北京路3号',0,getdate()),(1,'C4',N'公海客户',null,1,0,'021-4444',N'上海路4号',0,null)
                insert into crm_CustomerTeam(FID,FUserID,FPower,FBan) values(3,2,1,0)
                insert into crm_HMIAnalysis(FID,FBrand,FModel) values(1,N'威纶','MT8071')
                insert into crm_CustContact(FID,FNumber,FName,FMobilePhone,FToUser,FBan) values(1,'P1',N'陈一','13700000001',2,0),(2,'P2',N'陈一','13700000002',3,0)
                insert into crm_SaleLead(FNumber,FName,FCompanyName,FMobilePhone,FToUser,FGetStatus,FToSeaID,FBan) values
                ('X1',N'赵六',N'新线索公司','13600000001',2,1,1,0),('X2',N'钱七',N'新线索公司','13600000002',3,1,1,0),('X3',N'孙八',N'公海线索公司','13600000003',null,0,1,0)", new object[0]);
        }

        /// <summary>
        /// Converts the column to ints and sorts them ascending, so asserts do not depend on row
        /// order; a DBNull value in the column would throw.
        /// </summary>
        public static int[] Ids(DataTable t, string col = "FID") => t.Rows.Cast<DataRow>().Select(r => System.Convert.ToInt32(r[col])).OrderBy(i => i).ToArray();
    }

    public class J21_ListScreensTests : ServiceTest
    {
        /// <summary>
        /// Each test reseeds in its constructor, because xUnit builds a new instance per test.
        /// </summary>
        public J21_ListScreensTests() => Crm.Seed(Sql);

        /// <summary>
        /// The sort is fixed to FID ascending, and by default the list shows the first page of 20.
        /// </summary>
        DataSet List(int bill, int user, int group, string filter = "", int page = 1, int limit = 20) =>
            Soap.GetListData(bill, user, page, limit, group, filter, "FID", "asc");

        [Fact]
        public void SalesmanOpensCustomerScreenWithSavedFilterAndOneCustomer()
        {
            var fields = Soap.GetBillField(53).Tables[0];
            Assert.Equal("FID", fields.Rows[0]["FieldName"]);
            Assert.Contains(Soap.GetBillField(57).Tables[0].Rows.Cast<DataRow>(), r => (int)r["FSN"] == 13);
            Assert.DoesNotContain(Soap.GetBillField(357).Tables[0].Rows.Cast<DataRow>(), r => (int)r["FSN"] == 13);

            string filter = "[{\"Field\":\"FName\",\"Compare\":\"包含\",\"KeyWord\":\"科技\"},{\"Field\":\"FPhone\",\"Compare\":\"右包含\",\"KeyWord\":\"025\"}]";
            // Saving an empty filter and then the real one leaves a single saved programme, so the
            // second save replaces the first.
            Soap.SaveFilterProgramme("2", "53", "[]");
            Soap.SaveFilterProgramme("2", "53", filter);
            var saved = Soap.GetFilterProgramme("2", "53");
            Assert.Equal(filter, Assert.Single(saved.Rows.Cast<DataRow>())["FFilterJson"]);

            // User 2 sees customers 1 and 3; only 1 has 科技 in its name and a phone containing 025.
            var ds = List(53, 2, -1, filter);
            Assert.Equal(1, ds.Tables[0].Rows[0]["count"]);
            Assert.Equal(new[] { 1 }, Crm.Ids(ds.Tables[1]));
            // User 3 sees three customers; with page 2 and a limit of 1, the one row returned has
            // num 2.
            var api = Json(Api.GetListData(53, 3, 2, 1, -1, "", "FName", "desc"));
            Assert.Equal(3, (int)api["Result"]["Table"][0]["count"]);
            Assert.Equal(2, (int)api["Result"]["Table1"][0]["num"]);

            var one = Soap.GetOneData(53, 1);
            Assert.Equal("测试科技", one.Tables[0].Rows[0]["FName"]);
            // The second table of the detail read carries the HMI model seeded for customer 1.
            Assert.Equal("MT8071", one.Tables[1].Rows[0]["FModel"]);
            Assert.Equal("陈一", Soap.GetOneData(54, 1).Tables[0].Rows[0]["FName"]);
            Sql("insert into crm_CustAreaFilter(FName,FParentID) values(N'华东',0),(N'江苏',1)");
            // The parent ids 0 and 1 show the second area nested under the first.
            Assert.Equal(new[] { 0, 1 }, Crm.Ids(Soap.GetCustAreaFilter().Tables[0], "parentid"));
        }

        [Fact]
        public void ListScopeFollowsRolePowerAndSolution()
        {
            Assert.Equal(new[] { 1, 3 }, Crm.Ids(List(53, 2, -1).Tables[1]));      // own + team member
            Assert.Equal(new[] { 1, 2, 3 }, Crm.Ids(List(53, 3, -1).Tables[1]));   // level 2: subordinates
            Assert.Equal(new[] { 1, 2, 3 }, Crm.Ids(List(53, 1, -1).Tables[1]));   // admin; pool customer 4 never
            // Groups -2, -3 and -4 each narrow user 2's set of 1 and 3 to a different subset.
            Assert.Equal(new[] { 1 }, Crm.Ids(List(53, 2, -2).Tables[1]));
            Assert.Equal(new[] { 3 }, Crm.Ids(List(53, 2, -3).Tables[1]));
            Assert.Equal(new[] { 1 }, Crm.Ids(List(53, 2, -4).Tables[1]));         // got long ago, no visit
            // An unknown group gives no rows instead of an error.
            Assert.Empty(List(53, 2, -9).Tables[1].Rows);
            // Customer 2 sits in pool 2 and the others in pool 1. Pool 2's parent is pool 1, so
            // filtering on 1 also takes in pool 2, while filtering on 2 keeps only customer 2.
            Assert.Equal(new[] { 2 }, Crm.Ids(List(53, 1, -1, "[{\"Field\":\"quyu\",\"Compare\":\"in\",\"KeyWord\":\"2\"}]").Tables[1]));
            Assert.Equal(new[] { 1, 2, 3 }, Crm.Ids(List(53, 1, -1, "[{\"Field\":\"quyu\",\"Compare\":\"in\",\"KeyWord\":\"1\"}]").Tables[1]));
            Assert.Equal(new[] { 1, 2, 3 }, Crm.Ids(List(53, 1, -1, "[{\"Field\":\"quyu\",\"Compare\":\"in\",\"KeyWord\":\"99\"}]").Tables[1]));   // a label with no pool
            // A 不为空 condition and an in-list with no keyword leave the admin's list as it was.
            Assert.Equal(new[] { 1, 2, 3 }, Crm.Ids(List(53, 1, -1, "[{\"Field\":\"FName\",\"Compare\":\"不为空\",\"KeyWord\":\"\"},{\"Field\":\"FID\",\"Compare\":\"in\",\"KeyWord\":\"\"}]").Tables[1]));
            // Contacts are keyed by FEntryID, and user 2 sees only contact 1, which he owns.
            Assert.Equal(new[] { 1 }, Crm.Ids(List(54, 2, -1).Tables[1], "FEntryID"));
            // User 3 sees both owned leads but not lead 3, which has no owner and sits in the
            // pool.
            Assert.Equal(new[] { 1, 2 }, Crm.Ids(List(56, 3, -1).Tables[1]));
        }

        [Fact]
        public void PoolScreensShowWhatMembersAndManagersMayClaim()
        {
            // User 2 is a member of pool 1 and sees the ownerless customer 4; user 4 is in no pool
            // and sees nothing.
            Assert.Equal(new[] { 4 }, Crm.Ids(List(55, 2, -1).Tables[1]));
            Assert.Empty(List(55, 4, -1).Tables[1].Rows);
            Assert.Empty(List(55, 1, 2).Tables[1].Rows);
            // Lead 3 is the only ownerless lead in lead pool 1, which user 3 manages.
            Assert.Equal(new[] { 3 }, Crm.Ids(List(57, 3, 1).Tables[1]));
            Assert.Equal(new[] { 3 }, Crm.Ids(List(57, 3, 1, "[{\"Field\":\"FName\",\"Compare\":\"不为空\",\"KeyWord\":\"\"},{\"Field\":\"FID\",\"Compare\":\"in\",\"KeyWord\":\"\"}]").Tables[1]));
            // User 3 with group -2 sees only pool 1, which he manages; user 4 sees both pools.
            Assert.Equal(new[] { 1 }, Crm.Ids(List(59, 3, -2).Tables[1]));
            Assert.Equal(new[] { 1, 2 }, Crm.Ids(List(59, 4, -1).Tables[1]));
            var sea = Soap.GetOneData(59, 1).Tables[0].Rows[0];
            // Manager and member names are joined with commas, and FObjectNum 3 counts customers
            // 1, 3 and 4, which all point at pool 1.
            Assert.Equal(("李四", "张三,李四", 3), ((string)sea["FManageUser"], (string)sea["FLeaguerUser"], System.Convert.ToInt32(sea["FObjectNum"])));
            Assert.Equal("线索池A", Soap.GetOneData(58, 1).Tables[0].Rows[0]["FName"]);
        }

        [Fact]
        public void UnknownBillOrBadSortGivesNoListInsteadOfAnError()
        {
            // An unknown bill gives null from Soap and a JSON null Result from Api.
            Assert.Null(Soap.GetListData(60, 1, 1, 20, -1, "", "FID", "asc"));
            Assert.Equal("null", Json(Api.GetListData(60, 1, 1, 20, -1, null, "FID", "asc"))["Result"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(3, List(53, 1, -1).Tables[0].Rows[0]["count"]);
            // A sort text with a semicolon and a direction of "x" still returns the three
            // customers.
            Assert.Equal(3, Soap.GetListData(53, 1, 1, 20, -1, "", "FID;drop table crm_Customer", "x").Tables[1].Rows.Count);
            Assert.Equal(1, Soap.GetOneData(60, 1).Tables[0].Rows[0][0]);
        }
    }
}
