/*
 * Tests for the operation log. Button actions on a record write log rows. GetOperationLog pages
 * one object's history newest first, filling in user name, avatar, bill and object names, and a
 * split date and time. OperationLogList pages every log row of a bill type, and the API variant
 * wraps the same tables in JSON. Each test starts from the Crm seed data and adds its own rows
 * through Sql.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J38_OperationLogTests : ServiceTest
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so the seed runs before every test and no log
        /// rows carry over between tests.
        /// </summary>
        public J38_OperationLogTests() => Crm.Seed(Sql);

        [Fact]
        public void RecordHistoryShowsWhoDidWhatNewestFirst()
        {
            // Only user 3 gets an avatar, so the newest row shows /h3.png while user 2's row shows
            // the default image path.
            Sql("update crm_User set FHeadPortraitUrl='/h3.png' where FID=3");
            Assert.Equal("OK", Soap.ButtonMethod(53, "新增团队成员", 2, "1", "{\"TeamUser\":\"4\",\"FPower\":\"0\",\"FIsContact\":\"0\",\"FIsContactPower\":\"0\"}", 0, 0));
            // This runs before the second action, so only the first log row is pinned to
            // 2024-03-01 08:30 and its FYMD and FMMHHss values can be checked exactly.
            Sql("update crm_OperationLog set FDate='2024-03-01 08:30:00'");
            Assert.Equal("OK", Soap.ButtonMethod(53, "移除团队成员", 3, "1", "{\"TeamUser\":\"4\"}", 0, 0));

            // The arguments are bill 53, object 1, page 1 and page size 20, so both rows of the
            // object come back on one page.
            var log = Soap.GetOperationLog(53, 1, 1, 20).Tables[0].Rows;
            Assert.Equal(2, log.Count);
            Assert.Equal(("移除团队成员(测试科技)", "李四", "/h3.png", "客户", "测试科技"), ((string)log[0]["FOperType"], (string)log[0]["FUserName"], (string)log[0]["FHeadPortraitUrl"], (string)log[0]["FBillName"], (string)log[0]["FObjName"]));
            Assert.Equal(("张三", "/images/employee_default_120_120.png", "2024-03-01", "08:30:00"), ((string)log[1]["FUserName"], (string)log[1]["FHeadPortraitUrl"], (string)log[1]["FYMD"], (string)log[1]["FMMHHss"]));
            // Page 2 with a page size of 1 skips the newest row and returns only 张三's older entry.
            Assert.Equal("张三", Soap.GetOperationLog(53, 1, 2, 1).Tables[0].Rows.Cast<DataRow>().Single()["FUserName"]);

            // Table 0 holds the page count and table 1 the rows. Two rows at a page size of 1 give
            // PageCount 2.
            var list = Soap.OperationLogList(53, "1", 1, 1);
            Assert.Equal(2, list.Tables[0].Rows[0]["PageCount"]);
            Assert.Equal(("李四", "客户", "测试科技"), ((string)list.Tables[1].Rows[0]["FUserName"], (string)list.Tables[1].Rows[0]["FObjectType"], (string)list.Tables[1].Rows[0]["FObjectName"]));
            // The JSON result exposes the second table as Table1. Page 2 at size 1 is the older
            // 新增团队成员 entry.
            var api = Json(Api.OperationLogList(53, "1", 2, 1))["Result"]["Table1"].Single();
            Assert.Equal("新增团队成员(测试科技)", (string)api["FOperType"]);
        }

        [Fact]
        public void WorkOrderAndContactLogsAndAnUnloggedBill()
        {
            // The new work order is named W001, and the bill-63 list shows that as its object
            // name.
            Sql("insert into crm_WorkServiceReq(FServiceNo) values('W001')");
            // The log rows are inserted directly, so the list's type, object name and user name
            // come from the bill, object and user ids rather than from an action.
            Sql("insert into crm_OperationLog(FBillID,FObjID,FOperUserID,FOperType) values(63,1,2,N'新增'),(54,2,3,N'修改(陈一)')");
            var wo = Soap.OperationLogList(63, "1", 1, 20).Tables[1].Rows[0];
            Assert.Equal(("服务工单", "W001", "张三"), ((string)wo["FObjectType"], (string)wo["FObjectName"], (string)wo["FUserName"]));
            Assert.Equal(("联系人", "陈一"), ((string)Soap.GetOperationLog(54, 2, 1, 20).Tables[0].Rows[0]["FBillName"], (string)Soap.GetOperationLog(54, 2, 1, 20).Tables[0].Rows[0]["FObjName"]));
            Assert.Equal("OK", Soap.ButtonMethod(53, "删除", 1, "4", "{}", 0, 0));
            // The new customer gets id 5, and its history holds only its own 新增 row.
            Assert.Equal("5", Soap.ButtonMethod(53, "新增", 2, "0", Crm.Customer, 2, 2));   // a new id: the deleted one's log is not inherited
            Assert.Equal("新增(新客户)", Soap.GetOperationLog(53, 5, 1, 20).Tables[0].Rows.Cast<DataRow>().Single()["FOperType"]);
            // A bill with no log rows returns a DataSet with no tables, and the API returns an
            // empty Result object.
            Assert.Equal(0, Soap.OperationLogList(57, "1", 1, 20).Tables.Count);
            Assert.Equal("{\"Code\":\"ok\",\"Result\":{}}", Api.OperationLogList(57, "1", 1, 20));
        }
    }
}
