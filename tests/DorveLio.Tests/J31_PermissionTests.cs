/*
 * Checks the CRM permission rules end to end. MakeRoles seeds three users, a sales role with menu
 * and button rows, two customers owned by the sales user (one voided), a team entry and an org
 * node. Each fact then asks the Soap and Api entry points who may see which menus, press which
 * buttons and act on which records. Api answers are JSON carrying Code and Result, so Result
 * flattens them to "Code:Result" for one-line asserts. The last fact drives BLL_CRM_Role directly
 * to create, copy, rename, fill, staff and delete a data role.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DorveLio.BLL._101CRM;
using DorveLio.Module;
using Xunit;

namespace DorveLio.Tests
{
    public class J31_PermissionTests : ServiceTest
    {
        /// <summary>
        /// Hold the ids returned by AddUser. xUnit builds a new instance for each fact, so every
        /// fact that reads them must call MakeRoles first.
        /// </summary>
        int admin, sales, other;

        // role 2 销售: CRM, 客户管理 menu, 客户 (53: 新增, 修改) and 联系人 (54: 新增); customer 1 owned by sales, 2 voided
        void MakeRoles()
        {
            // Only the administrator joins role 1 and only sales joins role 2 below. The user
            // named other gets no role row at all, just a team entry on customer 1.
            admin = AddUser("administrator", "管理员", "1");
            sales = AddUser("sales", "销售", "1");
            other = AddUser("other", "其他", "1");
            // Button rows carry the button name in FBtnID, while menu rows leave it empty. Both
            // customers have FToUser set to sales, and the second one has FBan 1.
            Sql(@"insert into t_Role(FID,FName) values(2,N'销售') insert into t_RoleOrg(FID) values(2)
                insert into t_RoleUser(FID,FUserID) values(1,@p0),(2,@p1)
                insert into t_RoleMenu(FID,FBillID,FBtnID) values(2,103,''),(2,1031,''),(2,53,N'新增'),(2,53,N'修改'),(2,54,N'新增')
                insert into crm_Customer(FName,FToUser,FBan) values(N'甲',@p1,0),(N'乙',@p1,1)
                insert into crm_CustomerTeam(FID,FUserID,FPower,FBan) values(1,@p2,1,0)", admin, sales, other);
            // Puts sales in the only org node, which QueryOpenType lists after 全公司.
            Sql("insert into crm_OrgStructure(FParentID,FName) values(0,N'东部公司') insert into crm_OrgStructureEntry(FID,FUserID) values(1,@p0)", sales);
        }

        /// <summary>
        /// Parses the answer once per field; for example, a menu refusal becomes
        /// "showMessage:无此菜单的访问权限！".
        /// </summary>
        static string Result(string answer) => (string)Json(answer)["Code"] + ":" + (string)Json(answer)["Result"];

        [Fact]
        public void UserSeesHisMenusButtonsAndRecordRights()
        {
            MakeRoles();
            // Table 0 holds the top menus and table 1 their children, each row with an FName.
            var menu = Soap.QureUserMenu(sales);
            Assert.Equal("客户管理", menu.Tables[0].Rows.Cast<DataRow>().Single()["FName"]);
            Assert.Equal("客户,联系人", string.Join(",", menu.Tables[1].Rows.Cast<DataRow>().Select(r => r["FName"])));
            // The 12 is a sum over every table the administrator's menu query returns, not just
            // the role rows inserted here.
            Assert.Equal(12, Soap.QureUserMenu(admin).Tables.Cast<DataTable>().Sum(t => t.Rows.Count));
            // Each button name is preceded by a space, and the order differs from the insert
            // order.
            Assert.Equal(" 修改, 新增", Soap.QureUserMenuButton(sales, 53));
            Assert.Equal("OK", Soap.IsHaveButtomPower(sales, 53, "修改"));
            Assert.Equal("无此按钮的点击权限！", Soap.IsHaveButtomPower(sales, 53, "删除"));
            // The administrator passes even for a button name that no role row lists for this
            // bill.
            Assert.Equal("OK", Soap.IsHaveButtomPower(admin, 53, "打卡点维护"));
            // Api refusals differ by call: IsHaveButtomPower keeps Code "ok" and puts the message
            // in Result, while the Monitor calls below answer with showMessage.
            Assert.Equal("ok:无此按钮的点击权限！", Result(Api.IsHaveButtomPower(other, 53, "新建")));
            Assert.Equal("ok: 修改, 新增", Result(Api.MonitorUserJurisdiction(sales.ToString(), "53")));
            Assert.Equal("ok:有权限", Result(Api.MonitorUserMenuJurisdiction(sales.ToString(), "客户")));
            Assert.Equal("showMessage:无此菜单的访问权限！", Result(Api.MonitorUserMenuJurisdiction(sales.ToString(), "销售线索")));
            Assert.Equal("ok:有权限", Result(Api.MonitorUserActionJurisdiction(sales.ToString(), "客户", "新增")));
            Assert.Equal("showMessage:无此按钮的点击权限！", Result(Api.MonitorUserActionJurisdiction(sales.ToString(), "联系人", "修改")));
            // Record rights follow the customer team: other is on customer 1's team and gets 有权限
            // although it holds no role.
            Assert.Equal("ok:有权限", Result(Api.QueryUserActionJurisdiction("1", other, "crm_Customer")));
            // Skips the first table and reads the first cell of each remaining one, giving true
            // and then false for other on customer 1.
            Assert.Equal("true,false", string.Join(",", Soap.QueryActionJurisdiction("1", other, "客户").Tables.Cast<DataTable>().Skip(1).Select(t => t.Rows[0][0])));
            // Sales owns customer 1, so the ban-and-power check passes.
            Assert.Equal("OK", Soap.IsBanAndPower("crm_Customer", "crm_CustomerTeam", sales, "1"));
            Assert.Equal("全公司,东部公司", string.Join(",", Json(Api.QueryOpenType(sales))["Result"].Select(d => (string)d["FName"])));
        }

        [Fact]
        public void RightsAreRefusedForStrangersVoidedRecordsAndBadInput()
        {
            MakeRoles();
            // A user without any role gets an empty string, not a refusal text.
            Assert.Equal("", Soap.QureUserMenuButton(other, 53));
            // A user id that is not a number is rejected as 参数异常.
            Assert.Equal("showMessage:参数异常", Result(Api.MonitorUserJurisdiction("abc", "53")));
            Assert.Equal("showMessage:无此菜单的访问权限！", Result(Api.MonitorUserMenuJurisdiction(admin.ToString(), "不存在")));
            Assert.Equal("showMessage:无此按钮的点击权限！", Result(Api.MonitorUserActionJurisdiction(admin.ToString(), "不存在", "新增")));
            // Even the administrator is refused here, because he is neither owner nor team member
            // of customer 1.
            Assert.Equal("showMessage:您没有操作权限", Result(Api.QueryUserActionJurisdiction("1", admin, "crm_Customer")));
            // Customer 2 is voided, and that refusal applies even though sales owns it.
            Assert.Equal("showMessage:该客户已作废,无法进行操作", Result(Api.QueryUserActionJurisdiction("2", sales, "crm_Customer")));
            // A record id with a trailing semicolon counts as bad input.
            Assert.Equal("showMessage:参数异常", Result(Api.QueryUserActionJurisdiction("1;", sales, "crm_Customer")));
            // The whole id list fails when any one of its records is voided.
            Assert.Equal("包含已作废数据，操作失败！", Soap.IsBanAndPower("crm_Customer", "crm_CustomerTeam", sales, "1,2"));
            Assert.Equal("无此数据的操作权限！", Soap.IsBanAndPower("crm_Customer", "crm_CustomerTeam", admin, "1"));
            // A non-numeric id list gives 数据异常, a different text from the Api's 参数异常.
            Assert.Equal("数据异常", Soap.IsBanAndPower("crm_Customer", "crm_CustomerTeam", sales, "x"));
        }

        [Fact]
        public void AdministratorMaintainsDataRolesTheirPowersAndUsers()
        {
            // Runs without MakeRoles, so only the roles saved in this fact exist.
            var role = new BLL_CRM_Role();
            // A zero first argument creates a role and returns its new id. The fresh role gets
            // power rows for bills 53, 54 and 56, each with FQuery 2.
            int blank = Convert.ToInt32(role.Save(0, 0, 2, "销售", "只看下属"));
            Assert.Equal("53:2,54:2,56:2", Powers(role, blank));
            // A non-zero second argument copies the power rows of that role into the new one.
            int copy = Convert.ToInt32(role.Save(0, blank, 0, "销售副本", ""));
            Assert.Equal("53:2,54:2,56:2", Powers(role, copy));
            // A non-zero first argument updates that role in place and returns the same id.
            Assert.Equal(copy, Convert.ToInt32(role.Save(copy, 0, 0, "经理", "全部")));
            Assert.Equal("经理", role.GetOneCrmRole(copy).Tables[0].Rows[0]["FName"]);
            // SaveDetailData replaces the role's power rows: after it runs, only bill 53 remains,
            // with FQuery 4.
            Assert.Equal("OK", role.SaveDetailData(copy, new List<crm_RolePower> { new crm_RolePower { FBillID = 53, FQuery = 4, FEdit = 3, FDelete = 1, FTransfer = 1 } }));
            Assert.Equal("53:4", Powers(role, copy));
            // GetRightData rows carry a display name, 客户 for bill 53.
            Assert.Equal("客户", role.GetRightData(copy).Tables[0].Rows[0]["FName"]);

            int u1 = AddUser("u1", "甲", "1"), u2 = AddUser("u2", "乙", "1");
            // The dictionary values are passed as null, and the save still succeeds.
            Assert.Equal("OK", role.SaveAddUser(copy, new Dictionary<int, DataRow> { { u1, null }, { u2, null } }));
            // Removing u1 leaves u2 as the role's only user.
            Assert.Equal("OK", role.DeleteRoleUser(copy, new Dictionary<int, string> { { u1, "甲" } }));
            Assert.Equal("乙", role.GetUserListData(copy).Tables[0].Rows.Cast<DataRow>().Single()["FName"]);
            // Deleting the role also removes its user and power rows, which the query below
            // checks.
            Assert.Equal("OK", role.Delete(copy));
            Assert.Equal("销售", role.GetData().Tables[0].Rows.Cast<DataRow>().Single()["FName"]);
            // crm_RoleUser is read without an id filter, so any remaining role user at all fails
            // the assert.
            Assert.Empty(Sql("select 1 from crm_RoleUser union all select 1 from crm_RolePower where FID=@p0", copy).Rows);
        }

        /// <summary>
        /// Lists a role's powers as "bill:FQuery" sorted by bill, for example "53:2,54:2,56:2" for
        /// a fresh role.
        /// </summary>
        static string Powers(BLL_CRM_Role role, int id) =>
            string.Join(",", role.GetRightData(id).Tables[0].Rows.Cast<DataRow>().OrderBy(r => r["FBillID"]).Select(r => r["FBillID"] + ":" + r["FQuery"]));
    }
}
