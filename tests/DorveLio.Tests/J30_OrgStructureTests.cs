/*
 * Tests the organisation chart: companies, departments and groups in crm_OrgStructure, with user
 * memberships and roles in crm_OrgStructureEntry. MakeOrg seeds a two-company tree with four
 * users, and the first tests query departments, project departments, companies and the user picker
 * through both clients. The picker filters by company, name text, department name and excluded
 * user ids. The last test drives the Crm_OrgStructure business class directly: it saves nodes,
 * reads the tree, adds and flags members, and deletes only once nothing is left underneath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DorveLio.BLL;
using Xunit;

namespace DorveLio.Tests
{
    public class J30_OrgStructureTests : ServiceTest
    {
        /// <summary>
        /// Set by MakeOrg from AddUser; the last test declares its own locals instead.
        /// </summary>
        int admin, zhang, li, wang;

        // 东部公司(1) > 销售一部(2, 转客户项目) > 一组(3); 西部公司(4) > 西部销售(5, 转客户项目)
        void MakeOrg()
        {
            Sql(@"insert into crm_OrgStructure(FParentID,FCreateOrgID,FDepID,FTypeID,FNumber,FName,FIsADDept) values
                (0,1,0,1,'C1',N'东部公司',0),(1,1,1,2,'S1',N'销售一部',1),(2,1,1,3,'G1',N'一组',0),(0,2,0,1,'C2',N'西部公司',0),(4,2,2,2,'S2',N'西部销售',1)");
            admin = AddUser("administrator", "管理员", "1");
            zhang = AddUser("zhang", "张三", "1");
            li = AddUser("li", "李四", "1");
            wang = AddUser("wang", "王五", "1");
            Sql("insert into t_RoleUser(FID,FUserID) values(1,@p0)", admin);
            // Memberships: zhang is department admin in group 3 and also in 5, li is executive
            // director in 2, and wang is technical director in 5.
            Sql(@"insert into crm_OrgStructureEntry(FID,FUserID,FCreateOrgID,FDepAdmin,FExeDirector,FTecDirector) values
                (3,@p0,1,1,0,0),(5,@p0,2,0,0,0),(2,@p1,1,0,1,0),(5,@p2,2,0,0,1)", zhang, li, wang);
        }

        /// <summary>
        /// Joins the chosen column in row order, without sorting.
        /// </summary>
        static string Ids(DataTable t, string col = "id") => string.Join(",", t.Rows.Cast<DataRow>().Select(r => r[col]));

        [Fact]
        public void UserPicksDepartmentsProjectsCompaniesAndColleagues()
        {
            MakeOrg();
            // Zhang's own entries are nodes 3 and 5.
            Assert.Equal("3,5", Ids(Soap.QueryDeptList(zhang.ToString()).Tables[0]));
            // Project departments resolve to 2 and 5: zhang's group 3 maps to its parent 2, while
            // 5 is one itself.
            Assert.Equal("2,5", Ids(Soap.QueryToDeptList(zhang.ToString()).Tables[0]));
            var both = Json(Api.QueryUserDeptAndToDept(li))["Result"];
            Assert.Equal("销售一部", (string)both["Table"][0]["name"]);
            Assert.Equal("东部公司", (string)both["Table1"][0]["companyname"]);
            Assert.True((bool)Json(Api.QueryUserMultiDept(wang))["Result"][0]["FTecDirector"]);
            Assert.Equal("4", Ids(Soap.QueryOrgCompanyList(wang)));
            // Wang only sees his company 4, while the admin sees both companies.
            Assert.Equal("1,4", Ids(Soap.QueryOrgCompanyList(admin)));
            var users = Soap.QueryUsersList(1, 20, "", "", "", 1);
            // Company 1 lists li before zhang; the administrator account is not listed.
            Assert.Equal($"{li},{zhang}", Ids(users.Tables[1], "FID"));
            Assert.Equal("李四,王五", string.Join(",", Json(Api.GetCompanyList())["Result"]["Table1"].Select(u => (string)u["FName"])));
            Assert.Equal(2, (int)Json(Api.GetCompanyUserList(1, 20, "", 1))["Result"]["Table"][0]["count"]);
        }

        [Fact]
        public void UserPickerKeepsTheCompanyWhatEverIsExcluded()
        {
            MakeOrg();
            // Company 0 applies no company filter, so all four users are counted.
            Assert.Equal(4, Convert.ToInt32(Soap.QueryUsersList(1, 20, "", "", "", 0).Tables[0].Rows[0][0]));
            // Searching "张" in company 4 while excluding the admin leaves zhang, who is a member
            // of node 5.
            Assert.Equal($"{zhang}", Ids(Soap.QueryUsersList(1, 20, "", "张", $"{admin}", 4).Tables[1], "FID"));
            Assert.Equal($"{wang}", Ids(Soap.QueryUsersList(1, 20, "", "", $"{zhang}", 4).Tables[1], "FID"));
            // A non-numeric exclusion list excludes nobody.
            Assert.Equal($"{wang},{zhang}", Ids(Soap.QueryUsersList(1, 20, "", "", "x", 4).Tables[1], "FID"));
            Assert.Empty(Soap.QueryDeptList("99").Tables[0].Rows);
            // An unknown user gets no departments and no companies.
            Assert.Empty(Soap.QueryOrgCompanyList(99).Rows);
        }

        [Fact]
        public void UserPickerFindsTheMembersOfADepartmentByItsName()
        {
            MakeOrg();
            // The search text also matches department names, so "一组" finds its member zhang.
            Assert.Equal($"{zhang}", Ids(Soap.QueryUsersList(1, 20, "", "一组", "", 0).Tables[1], "FID"));
        }

        [Fact]
        public void AdministratorMaintainsTheOrgChartAndItsMembers()
        {
            var org = new Crm_OrgStructure();
            // Saving a new node returns its id; parent 0 makes it a top-level company.
            int company = Convert.ToInt32(org.Save("新增", 0, 0, 0, 1, 1, "C1", "东部公司", "", 0));
            int dept = Convert.ToInt32(org.Save("新增", 0, company, 7, 1, 2, "S1", "销售部", "", 1));
            // Number S9 differs from S1, yet the save is refused with the duplicate-code message,
            // so the check does not rest on the number argument.
            Assert.Equal("同个组别下已存在该引用编码！", org.Save("新增", 0, company, 7, 1, 2, "S9", "重复", "", 0));
            Assert.Equal(dept, Convert.ToInt32(org.Save("修改", dept, company, 7, 1, 2, "S1", "销售一部", "说明", 1)));
            Assert.Equal("销售一部", org.GetData(dept).Rows[0]["FName"]);
            var tree = org.GetTreeData();
            // The tree has four tables; the first starts with a "全部" root row followed by the
            // company and the department.
            Assert.Equal(4, tree.Tables.Count);
            Assert.Equal("全部,东部公司,销售一部", string.Join(",", tree.Tables[0].Rows.Cast<DataRow>().Select(r => r["FName"])));
            Assert.Equal("销售一部(S1)", tree.Tables[0].Rows[2]["FNameNumber"]);

            Sql("insert into t_Emp(FNumber,FName) values('E1',N'张三'),('E2',N'李四')");
            int zhang = AddUser("zhang", "张三", "1"), li = AddUser("li", "李四", "1");
            // Linking each user to the employee with the same id gives both users an employee.
            Sql("update t_User set FEmpID=FID");
            var pick = new DataTable(); pick.Columns.Add("FID", typeof(int));
            // Saving a dictionary of picked user rows adds zhang to the department.
            org.Save(new Dictionary<int, DataRow> { { 0, pick.Rows.Add(zhang) } }, dept, 1, 7);
            // GetUserEmp offers only users not yet in the department, leaving li.
            Assert.Equal($"{li}", Ids(org.GetUserEmp(dept), "FID"));
            // The entry shows its department name from t_Department through the node's FDepID.
            Sql("insert into t_Department(FID,FName) values(5,N'销售部') update crm_OrgStructure set FDepID=5 where FID=@p0", dept);
            var entry = org.GetOrgStructureEntry(dept, 1, 10);
            Assert.Equal("销售部", entry.Tables[0].Rows[0]["FDepName"]);
            Assert.Equal(1, Convert.ToInt32(entry.Tables[1].Rows[0]["FCount"]));
            string entryId = entry.Tables[0].Rows[0]["FEntryID"].ToString();
            // Update turns on the department-admin flag and UpdateField sets the named flag; the
            // entry reads them back as 是 or 否.
            Assert.Equal("OK", org.Update(entryId, 1));
            Assert.Equal("OK", org.UpdateField(entryId, "FExeDirector", 1));
            var row = org.GetOrgStructureEntry(dept, 1, 10).Tables[0].Rows[0];
            Assert.Equal("是|是|否", $"{row["FDepAdmin"]}|{row["FExeDirector"]}|{row["FTecDirector"]}");

            // A company with a child node and a department with a member are both refused with a
            // count in the message.
            Assert.Equal("【东部公司】下已有1条组别数据，不允许删除。", org.Delete(company, "东部公司"));
            Assert.Equal("【销售一部】下已有1条明细数据，不允许删除。", org.Delete(dept, "销售一部"));
            // Entries are deleted by a comma-separated id list; the non-numeric "x" does not stop
            // the delete.
            Assert.Equal("OK", org.Delete(entryId + ",x"));
            // With its member removed, the department can be deleted.
            Assert.Equal("OK", org.Delete(dept, "销售一部"));
            Assert.Empty(org.GetData(dept).Rows);
        }
    }
}
