/*
 * Covers the service work order. The abstract WorkOrderTest seeds users, role buttons, a branch
 * with a technical director and two customers in its constructor, so each fact starts from fresh
 * rows. NewOrder submits the shared Order JSON as the clerk, then writes a status straight into
 * crm_WorkServiceReq. The facts raise, list, view, edit and delete orders, check which buttons and
 * statuses allow each action, and read the list groups driven by service plans. Soap answers plain
 * strings or DataSets, and Api wraps the same answers in JSON with Code and Result.
 */
using System;
using System.Data;
using Xunit;

namespace DorveLio.Tests
{
    /// <summary>Service centre data (J33-J37): an administrator, a service clerk with buttons of bills 63/53, a technical director
    /// of the branch company 1, an applying customer (1) and a served customer (2).</summary>
    public abstract class WorkOrderTest : ServiceTest
    {
        /// <summary>
        /// Set in constructor order. J35's plan JSON and its "3,2" to "技术员,服务专员" check depend on Ts
        /// and Tech getting ids 2 and 3.
        /// </summary>
        protected readonly int Admin, Ts, Tech;
        /// <summary>
        /// FReqCustID 1 is the applying customer and FServiceCustID 2 the served one. Tests replace
        /// the text 屏幕黑屏 to check edits and rating views.
        /// </summary>
        protected const string Order = "{\"FServiceType\":\"1\",\"FReqCustID\":\"1\",\"FServiceCustID\":\"2\",\"FServiceCustName\":\"终端客户\",\"FProblemDes\":\"屏幕黑屏\",\"FContacts\":\"李四\",\"FTelPhonoe\":\"13900000000\",\"FDate\":\"2024-05-01\",\"FAddress\":\"苏州\"}";

        protected WorkOrderTest()
        {
            Admin = AddUser("admin", "管理员", "1");
            Ts = AddUser("ts", "服务专员", "1");
            Tech = AddUser("tech", "技术员", "1");
            // Admin joins role 1 and Ts joins role 2, which gets the 新建, 编辑 and 删除 buttons of bill
            // 63 and 打卡点维护 of bill 53. Tech is FTecDirector of branch 1, customer 1 is owned by
            // Admin and customer 2 by Ts.
            Sql(@"insert into t_RoleUser(FID,FUserID) values(1,@p0),(2,@p1)
                insert into t_RoleOrg(FID) values(2)
                insert into t_RoleMenu(FID,FBillID,FBtnID) values(2,63,N'新建'),(2,63,N'编辑'),(2,63,N'删除'),(2,53,N'打卡点维护')
                insert into crm_OrgStructure(FParentID,FCreateOrgID,FName) values(0,100,N'苏州分公司')
                insert into crm_OrgStructureEntry(FID,FUserID,FCreateOrgID,FTecDirector) values(1,@p2,100,1)
                insert into crm_Customer(FType,FCompanyID,FNumber,FName,FToUser,FGetStatus) values(1,1,'C001',N'申请客户',@p0,1),(1,1,'C002',N'终端客户',@p1,1)", Admin, Ts, Tech);
        }

        /// <summary>
        /// Submits as Ts in add mode with Tech as server, then overwrites the status. The default 3
        /// is what a fresh submit shows as 提交, while 4, 5 and 9 are reached in J34 by 技术负责人确认,
        /// 产品技术人员确认 and closing.
        /// </summary>
        protected int NewOrder(int status = 3)
        {
            int id = int.Parse(Soap.SubmitWorkServer(Order, "", "", "ts", "add", 0, Ts, Tech.ToString()));
            Sql("update crm_WorkServiceReq set FServiceStatus=@p1 where FID=@p0", id, status);
            return id;
        }

        /// <summary>
        /// Returns the raw boxed column, so callers compare it against an int literal.
        /// </summary>
        protected static object Status(int id) => Sql("select FServiceStatus from crm_WorkServiceReq where FID=@p0", id).Rows[0][0];
    }

    public class J33_WorkOrderTests : WorkOrderTest
    {
        [Fact]
        public void ClerkRaisesListsViewsEditsAndDeletesAWorkOrder()
        {
            var products = "[{\"seq\":1,\"id\":\"10\",\"name\":\"HMI\",\"type\":\"\",\"number\":\"1\",\"model\":\"MT8071\",\"note\":\"\"}]";
            // The second argument is a comma list of image paths, and the products array becomes
            // the order's goods rows.
            var first = Json(Api.SubmitWorkServer(Order, "/file/a.png,/file/b.png", products, "ts", "add", 0, Ts, Tech.ToString()));
            int id = int.Parse((string)first["Result"]);
            // An empty server list is accepted as well.
            int second = int.Parse(Soap.SubmitWorkServer(Order, "", "", "ts", "add", 0, Ts, ""));
            // Order numbers are FW plus today's date plus a three-digit counter, so these two
            // become …001 and …002.
            var no = "FW" + DateTime.Now.ToString("yyyyMMdd");
            // Tech sees both orders although Ts raised them; table 0 holds the count and table 1
            // the rows.
            var rows = Soap.GetWorkServerList(Tech, 1, 20, -1, "", "FID", "asc", 0).Tables[1];
            Assert.Equal(new object[] { no + "001", "提交", no + "002" }, new[] { rows.Rows[0]["FServiceNo"], rows.Rows[0]["FServiceStatusText"], rows.Rows[1]["FServiceNo"] });
            Assert.Equal(2, Convert.ToInt32(Json(Api.GetWorkServerList(Ts, 1, 20, -1, "", "FID", "desc"))["Result"]["Table"][0]["count"]));
            // A filter of "[]" gives the same rows as no filter.
            Assert.Equal(2, Soap.GetWorkServerList(Tech, 1, 20, -1, "[]", "FID", "asc", 0).Tables[1].Rows.Count);

            var one = Soap.GetOneWorkServerData(id, Tech);
            // Table 0 is the header, table 1 the goods and table 2 the images. IsTecDirector reads
            // "1" because Tech directs the branch the order belongs to.
            Assert.Equal(new object[] { 3, 888, "技术员,技术员", "苏州分公司", "1" },
                new[] { one.Tables[0].Rows[0]["FServiceStatus"], one.Tables[0].Rows[0]["FServiceSrc"], one.Tables[0].Rows[0]["FSerUserName"], one.Tables[0].Rows[0]["FCompanyName"], one.Tables[0].Rows[0]["IsTecDirector"] });
            Assert.Equal("MT8071", one.Tables[1].Rows[0]["FGoodsModel"]);
            Assert.Equal(2, one.Tables[2].Rows.Count);
            // Raising the order puts the server on the served customer's team.
            Assert.Equal(1, Sql("select count(1) from crm_CustomerTeam where FID=2 and FUserID=@p0", Tech).Rows[0][0]);

            // Edit mode returns the id. It replaces the goods with the empty list and the images
            // with the single new path, as the counts below show.
            Assert.Equal(id.ToString(), Soap.SubmitWorkServer(Order.Replace("屏幕黑屏", "通讯故障"), "/file/c.png", "", "ts", "edit", id, Ts, ""));
            one = Soap.GetOneWorkServerData(id, Ts);
            Assert.Equal("通讯故障", one.Tables[0].Rows[0]["FProblemDes"]);
            Assert.Equal(new[] { 0, 1 }, new[] { one.Tables[1].Rows.Count, one.Tables[2].Rows.Count });

            Assert.Equal("终端客户", Json(Api.GetCustomerList(Ts, "WeChat", 1, "终端", 0, 0))["Result"]["Table"][0]["name"]);
            Sql("insert into t_Goods(FNumber,FName,FModel) values('G1','HMI','MT8071')");
            Assert.Equal("MT8071", Soap.GetWorkServerGoods("WeChat", 1, "MT").Tables[0].Rows[0]["FModel"]);

            // One call deletes both orders from a comma list of ids.
            Assert.Equal("OK", Soap.RemoveWorkServer(Ts, id + "," + second));
            Assert.Equal(0, Sql("select count(1) from crm_WorkServiceReq").Rows[0][0]);
        }

        [Fact]
        public void ButtonsStatesAndListGroupsRuleWorkOrders()
        {
            // For "all", the administrator's answer lists every work-order button in this order.
            Assert.Equal("新建,编辑,删除,结单,ts确认,区域主管确认,技术负责人确认,产品技术人员确认,Plan,Analyze", Soap.IsHave_WorkServer_BtnJurisdiction(Admin, "all"));
            Assert.Equal("无此按钮的点击权限！", Soap.IsHave_WorkServer_BtnJurisdiction(Ts, "结单"));
            // Tech has no 新建 button on bill 63, so his submit is refused.
            Assert.Equal("无此按钮的点击权限！", Soap.SubmitWorkServer(Order, "", "", "tech", "add", 0, Tech, ""));

            int open = NewOrder(), busy = NewOrder(4);
            // Once the status has moved past 3, the order can no longer be edited.
            Assert.Equal("服务工单状态已更新，无法进行修改", Soap.SubmitWorkServer(Order, "", "", "ts", "edit", busy, Ts, ""));
            // A non-numeric id fails the whole list with 参数错误.
            Assert.Equal("参数错误", Soap.RemoveWorkServer(Ts, open + ",x"));
            // A single order past 提交 stops the whole delete.
            Assert.Equal("含有非提交状态工单", Soap.RemoveWorkServer(Ts, open + "," + busy));
            // For a single id, the Api words the refusal differently.
            Assert.Equal("只能删除提交状态的工单", Json(Api.RemoveWorkServer(Ts, busy.ToString()))["Result"]);

            // -2 / -6: orders whose plan names me (-6 only while being served); other groups: nothing
            Sql("insert into crm_WorkServicePlan(FWorkServiceID,FStatus) values(@p0,0),(@p1,0) insert into crm_WorkServicePlan_Entry(FPlanID,FTechUserID) values(1,@p2),(2,@p2)", open, busy, Ts);
            // The entry rows point at plans 1 and 2, relying on the plans getting those ids in
            // insert order.
            Assert.Equal(2, Soap.GetWorkServerList(Ts, 1, 20, -2, "", "FID", "", 0).Tables[1].Rows.Count);
            Assert.Equal(busy, Soap.GetWorkServerList(Ts, 1, 20, -6, "", "FID", "", 0).Tables[1].Rows[0]["FID"]);
            // An unknown group returns no tables at all, not an empty table.
            Assert.Empty(Soap.GetWorkServerList(Ts, 1, 20, 7, "", "FID", "", 0).Tables);
        }

        [Fact]
        public void AdministratorMayPlanAndAnalyze()
        {
            Assert.Equal("OK", Json(Api.IsHave_WorkServer_BtnJurisdiction(Admin, "Plan"))["Result"]);
            Assert.Equal("OK", Soap.IsHave_WorkServer_BtnJurisdiction(Admin, "Analyze"));
        }

        [Fact]
        public void AFilterOnAColumnTheListLacksIsAnError()
        {
            NewOrder();
            var filter = "[{\"Field\":\"FNoSuchField\",\"Compare\":\"包含\",\"KeyWord\":\"x\"}]";
            // An unknown filter field is not answered with a coded message: the call throws, and
            // the test pins SQL Server's invalid-column text.
            Assert.Equal("Invalid column name 'FNoSuchField'.", Assert.ThrowsAny<Exception>(() => Api.GetWorkServerList(Ts, 1, 20, -1, filter, "FID", "desc")).Message);
        }
    }
}
