/*
 * Walks a work order through its life. A role confirmation moves the status, the administrator
 * sets the service mode and serving user, and the server records a start step and an end step with
 * photos. Closing sets status 9, after which changes are refused. The second fact runs the same
 * steps against wrong buttons, states and arguments, and resets a recorded step.
 */
using Xunit;

namespace DorveLio.Tests
{
    public class J34_WorkOrderFlowTests : WorkOrderTest
    {
        [Fact]
        public void OrderIsConfirmedDispatchedServedAndClosed()
        {
            int id = NewOrder();
            // 技术负责人确认 moves a submitted order from 3 to 4.
            Assert.Equal("OK", Json(Api.SureWorkServer(Admin, id, "技术负责人确认"))["Result"]);
            Assert.Equal(4, Status(id));

            // Dispatch mode with company 1 and Ts as server: Ts then joins the served customer's
            // team and is appended to FSerUserName.
            Assert.Equal("ok", Json(Api.UpdateServiceType(Admin, id, "Dispatch", "1", Ts.ToString()))["Code"]);
            Assert.Equal(new object[] { "Dispatch", 1 }, Sql("select FServiceMode,FCompany from crm_WorkServiceReq where FID=@p0", id).Rows[0].ItemArray);
            Assert.Equal(1, Sql("select count(1) from crm_CustomerTeam where FID=2 and FUserID=@p0", Ts).Rows[0][0]);
            Assert.EndsWith(",服务专员", (string)Soap.GetOneWorkServerData(id, Ts).Tables[0].Rows[0]["FSerUserName"]);

            // Step 1 records the start and step 2 the end; each returns the order id.
            Assert.Equal(id.ToString(), Json(Api.UpdateServiceDispatch(Tech, id, 1, "到达现场", "/file/s1.png,/file/s2.png"))["Result"]);
            Assert.Equal(id.ToString(), Soap.UpdateServiceDispatch(Tech, id, 2, "已修复", ""));
            var start = Soap.GetServiceDispatch(id, 1);
            Assert.Equal(new object[] { "到达现场", "技术员" }, new[] { start.Tables[0].Rows[0]["FContent"], start.Tables[0].Rows[0]["FUserName"] });
            // Table 1 holds the step's images, one row per comma-separated path.
            Assert.Equal(2, start.Tables[1].Rows.Count);
            Assert.Equal("已修复", Json(Api.GetServiceDispatch(id, 2))["Result"]["Table"][0]["FContent"]);
            // The end step's text also appears on the order as FEndContent.
            Assert.Equal("已修复", Soap.GetOneWorkServerData(id, Tech).Tables[0].Rows[0]["FEndContent"]);

            Assert.Equal("OK", Soap.StatementWorkServer(Admin, id.ToString()));
            Assert.Equal(9, Status(id));
            // A second close is refused because the status is already 9.
            Assert.Equal("服务工单状态已更新，无法进行修改", Json(Api.StatementWorkServer(Admin, id.ToString()))["Result"]);
        }

        [Fact]
        public void WorkflowStepsCheckButtonsStatesAndArguments()
        {
            int open = NewOrder(), served = NewOrder(4);
            // ts确认 is refused on an order at status 3, with the state message rather than a button
            // refusal.
            Assert.Equal("服务工单状态已更新，无法进行修改", Soap.SureWorkServer(Admin, open, "ts确认"));
            Assert.Equal("无此按钮的点击权限！", Soap.SureWorkServer(Ts, open, "区域主管确认"));
            // 产品技术人员确认 takes a submitted order straight to 5.
            Assert.Equal("OK", Soap.SureWorkServer(Admin, open, "产品技术人员确认"));
            Assert.Equal(5, Status(open));

            // The Online mode call with an empty company and user is rejected as 参数错误.
            Assert.Equal("参数错误", Soap.UpdateServiceType(Admin, served, "Online", "", ""));
            // Only steps 1 and 2 are accepted; step 3 is 参数错误.
            Assert.Equal("参数错误", Soap.UpdateServiceDispatch(Tech, served, 3, "x", ""));
            Assert.Equal("参数错误", Soap.StatementWorkServer(Admin, "x"));
            Assert.Equal("无此按钮的点击权限！", Soap.StatementWorkServer(Ts, served.ToString()));

            Soap.UpdateServiceDispatch(Tech, served, 1, "开始", "/file/s1.png");
            // The reset clears the step's text and its images, as read below.
            Assert.Equal("OK", Soap.ResetServiceDispatch(Tech, served, 1));
            var start = Soap.GetServiceDispatch(served, 1);
            Assert.Equal(new object[] { System.DBNull.Value, 0 }, new[] { start.Tables[0].Rows[0]["FContent"], start.Tables[1].Rows.Count });

            Assert.Equal("OK", Soap.StatementWorkServer(Admin, served.ToString()));
            // After closing, neither steps nor the service mode can change.
            Assert.Equal("服务工单状态已更新，无法进行修改", Soap.UpdateServiceDispatch(Tech, served, 2, "x", ""));
            Assert.Equal("服务工单状态已更新，无法进行修改", Soap.UpdateServiceType(Admin, served, "Report", "", ""));
        }
    }
}
