/*
 * Tests service plans attached to a work order. Plan builds the plan JSON with technician entries
 * 3 and then 2, which the fixture gives to Tech and Ts, and PlanStatus reads FStatus by FEntryID.
 * SubmitServerPlan takes an action name, the JSON, a plan id and add or edit mode. The facts show
 * Audit setting 1, ConfirmServerPlan 2, CancelServerPlan 0, the Cancel action 3 and Login 4.
 * Multi-plan calls join their ids with "||". The last fact lists customers without service within
 * a user's scope.
 */
using Xunit;

namespace DorveLio.Tests
{
    public class J35_ServicePlanTests : WorkOrderTest
    {
        /// <summary>
        /// Only the order id and the content vary; the end date stays empty.
        /// </summary>
        static string Plan(int order, string content = "更换主板") =>
            "{\"FWorkServiceID\":\"" + order + "\",\"FPlanContent\":\"" + content + "\",\"FStartDate\":\"2024-05-03\",\"FEndDate\":\"\",\"Entry\":[{\"FTechUserID\":\"3\"},{\"FTechUserID\":\"2\"}]}";

        /// <summary>
        /// Plans are keyed by FEntryID, the id that SubmitServerPlan returns.
        /// </summary>
        static object PlanStatus(int plan) => Sql("select FStatus from crm_WorkServicePlan where FEntryID=@p0", plan).Rows[0][0];

        [Fact]
        public void PlanIsSavedSubmittedApprovedCancelledAndDeleted()
        {
            int order = NewOrder();
            var saved = Json(Api.SubmitServerPlan(Ts, "Save", Plan(order), 0, "add"));
            Assert.Equal("ok", saved["Code"]);
            int plan = int.Parse((string)saved["Result"]);
            // A second plan on the same order, used by the "||" calls below.
            int other = int.Parse(Soap.SubmitServerPlan(Ts, "Save", Plan(order, "远程指导"), 0, "add"));

            var one = Soap.GetOneServerPlan(plan).Rows[0];
            // FTechUserID keeps the entry order "3,2", and the names follow that order.
            Assert.Equal(new object[] { "保存", "3,2", "技术员,服务专员", "服务专员" }, new[] { one["FStatusText"], one["FTechUserID"], one["FTechUserName"], one["FBillerName"] });
            var list = Soap.GetServerPlanList(order, 1, "主板", 10);
            // The order plus the keyword 主板 finds only the first plan; table 0 holds the count.
            Assert.Equal(new object[] { 1, plan }, new[] { list.Tables[0].Rows[0]["count"], list.Tables[1].Rows[0]["FEntryID"] });
            // Order 0 with no keyword still counts both plans.
            Assert.Equal(2, (int)Json(Api.GetServerPlanList(0, 1, "", 10))["Result"]["Table"][0]["count"]);
            // The plan entries name Ts, so group -2 of Ts's work-order list counts the order once.
            Assert.Equal(1, Soap.GetWorkServerList(Ts, 1, 20, -2, "", "FID", "", 0).Tables[0].Rows[0]["count"]);

            // An edit with Audit saves the new content and moves the plan to 1.
            Assert.Equal(plan.ToString(), Soap.SubmitServerPlan(Ts, "Audit", Plan(order, "更换主板和屏幕"), plan, "edit"));
            Assert.Equal(1, PlanStatus(plan));
            Assert.Equal("OK", Json(Api.ConfirmServerPlan(plan + "||" + other, order.ToString(), Admin))["Result"]);
            Assert.Equal(2, PlanStatus(other));
            Assert.Equal("OK", Soap.CancelServerPlan(other.ToString(), order.ToString(), Admin));
            Assert.Equal(0, PlanStatus(other));
            Assert.Equal(plan.ToString(), Soap.SubmitServerPlan(Ts, "Cancel", Plan(order), plan, "edit"));
            Assert.Equal(3, PlanStatus(plan));

            Assert.Equal("OK", Json(Api.DeleteServerPlan(Ts, plan + "||" + other, order))["Result"]);
            Assert.Equal(0, Sql("select count(1) from crm_WorkServicePlan_Entry").Rows[0][0]);
        }

        [Fact]
        public void PlanStatesOrdersAndArgumentsAreChecked()
        {
            int order = NewOrder(), closed = NewOrder(9);
            Assert.Equal("服务工单不存在或已结单", Soap.SubmitServerPlan(Ts, "Save", Plan(closed), 0, "add"));
            Assert.Equal("参数错误", Json(Api.SubmitServerPlan(Ts, "Close", Plan(order), 0, "add"))["Result"]);
            Assert.Equal("方案状态已更新，无法进行修改", Soap.SubmitServerPlan(Ts, "Login", Plan(order), 0, "add"));
            // A blocked word gets showMessage, and the count below shows that none of these four
            // calls left a plan row.
            Assert.Equal("showMessage", Json(Api.SubmitServerPlan(Ts, "Save", "{\"FWorkServiceID\":\"" + order + "\",\"FPlanContent\":\"违禁词\"}", 0, "add"))["Code"]);
            Assert.Equal(0, Sql("select count(1) from crm_WorkServicePlan").Rows[0][0]);

            // Approval can create a plan directly; from that state Save, Confirm and Delete are
            // refused, while Login moves it to 4.
            int plan = int.Parse(Soap.SubmitServerPlan(Ts, "Approval", Plan(order), 0, "add"));
            Assert.Equal("方案状态已更新，无法进行修改", Soap.SubmitServerPlan(Ts, "Save", Plan(order), plan, "edit"));
            // Confirming against a closed order gives the same state message.
            Assert.Equal("方案状态已更新，无法进行修改", Soap.ConfirmServerPlan(plan.ToString(), closed.ToString(), Admin));
            Assert.Equal("方案状态已更新，无法进行修改", Soap.ConfirmServerPlan(plan.ToString(), order.ToString(), Admin));
            Assert.Equal("只能删除保存或取消执行状态的方案", Soap.DeleteServerPlan(Ts, plan.ToString(), order));
            Assert.Equal("参数错误", Soap.CancelServerPlan("x", order.ToString(), Admin));
            Assert.Equal(plan.ToString(), Soap.SubmitServerPlan(Ts, "Login", Plan(order), plan, "edit"));
            Assert.Equal(4, PlanStatus(plan));
        }

        [Fact]
        public void CustomersWithoutServiceFollowTheUsersScope()
        {
            // With scope -1, Ts sees only the customer he owns, 终端客户.
            var mine = Json(Api.GetNotServerCustomer(Ts, 1, 20, -1, "", "FID", "desc", 0))["Result"];
            Assert.Equal(new object[] { 1, "终端客户" }, new object[] { (int)mine["Table"][0]["count"], (string)mine["Table1"][0]["FName"] });
            // Both customer names contain 客户, yet the administrator gets only 申请客户, the one he
            // owns.
            var all = Soap.GetNotServerCustomer(Admin, 1, 20, -1, "[{\"Field\":\"FName\",\"Compare\":\"包含\",\"KeyWord\":\"客户\"}]", "FID", "asc", 2);
            Assert.Equal("申请客户", all.Tables[1].Rows[0]["FName"]);
            Assert.Equal(1, all.Tables[1].Rows.Count);
            // Group 5 yields no customers for Ts.
            Assert.Equal(0, Soap.GetNotServerCustomer(Ts, 1, 20, 5, "", "FID", "", 0).Tables[1].Rows.Count);
        }
    }
}
