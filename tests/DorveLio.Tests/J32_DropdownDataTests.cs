/*
 * Checks that forms receive their option lists. Get_e_customer_SelectData returns tables for the
 * requested codes plus sea lists, and area data comes back as one table per level. The Api
 * Get*SelectData calls return a JSON string inside Result, which is parsed a second time with
 * JObject.Parse. The users zs and ls differ in scope: zs is a member of one customer sea and
 * manages one lead pool, while ls, who holds role 1, sees both of each.
 */
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J32_DropdownDataTests : ServiceTest
    {
        /// <summary>
        /// Reads one column as text per row; a DBNull cell turns into an empty string through
        /// ToString.
        /// </summary>
        static string[] Names(DataTable t, string col = "name") => t.Rows.Cast<DataRow>().Select(r => r[col]?.ToString()).ToArray();
        /// <summary>
        /// The JSON variant, for option arrays whose items carry a name property.
        /// </summary>
        static string[] Names(JToken t) => t.Select(r => (string)r["name"]).ToArray();

        [Fact]
        public void FormsLoadTheirOptionLists()
        {
            int zs = AddUser("zs", "张三", "1"), ls = AddUser("ls", "李四", "1");
            Sql(@"insert into crm_CustomerSea(FName) values(N'华东公海'),(N'华南公海')
                insert into crm_CustomerSeaLeaguerUser values(2,@p0)
                insert into crm_SaleLeadSea(FName) values(N'线索池A'),(N'线索池B')
                insert into crm_SaleLeadSeaManageUser values(1,@p0)
                insert into t_Area(FCodeID,FName,FParentID) values('32',N'江苏','0'),('3201',N'南京','32'),('320102',N'玄武','3201')
                insert into t_OrgGroup(FName) values(N'集团A')
                insert into crm_OrgStructureEntry(FID,FUserID,FCreateOrgID) values(1,@p0,1)
                insert into t_RoleUser(FID,FUserID) values(1,@p1)", zs, ls);

            // Two codes give five tables: tables 0 and 1 hold the code lists, and tables 2 and 4
            // hold the sea and lead-pool lists. Table 3 is not checked.
            var ds = Soap.Get_e_customer_SelectData(new[] { "1014", "1016" });
            Assert.Equal(5, ds.Tables.Count);
            Assert.Equal("采购部", Names(ds.Tables[0])[0]);
            Assert.Equal(new[] { "展会", "网络推广", "电话营销", "客户介绍", "其他" }, Names(ds.Tables[1]));
            Assert.Equal(new[] { "华东公海", "华南公海" }, Names(ds.Tables[2]));
            Assert.Equal(new[] { "线索池A", "线索池B" }, Names(ds.Tables[4]));
            // The userusersales key returns the user picker: a blank first entry, then each user's
            // name and org group joined by a hyphen.
            var pickers = Soap.Get_e_customer_SelectData(new[] { "userusersales" }).Tables[0];
            Assert.Equal(new[] { "", "张三-集团A" }, Names(pickers));

            var areas = Soap.GetAreaData();
            // Each table is one area level, following the FParentID chain 0, 32, 3201 inserted
            // above.
            Assert.Equal(new[] { "江苏", "南京", "玄武" }, areas.Tables.Cast<DataTable>().Select(t => (string)t.Rows[0]["name"]));
            // Through Api the tables are named Table, Table1 and Table2, so Table2 is the district
            // level, whose parentid is 3201.
            Assert.Equal("3201", Json(Api.GetAddressSelectData())["Result"]["Table2"][0]["parentid"]);
            // QueryAssistName takes one SQL-style condition per table: "=1014" yields 5 rows, and
            // " in(1016,1017)" yields 10 rows from both codes together.
            Assert.Equal(new[] { 5, 10 }, Soap.QueryAssistName(new[] { "=1014", " in(1016,1017)" }).Tables.Cast<DataTable>().Select(t => t.Rows.Count));

            // zs sees only the sea he is a member of, 华南公海.
            var sel = JObject.Parse((string)Json(Api.GetSelectData("1016", zs))["Result"]);
            Assert.Equal(("展会", "华南公海", "男"), (Names(sel["1016"])[0], Names(sel["SeaList"]).Single(), Names(sel["sex"])[1]));
            // ls, holding role 1, sees both seas.
            Assert.Equal(new[] { "华东公海", "华南公海" }, Names(JObject.Parse((string)Json(Api.GetSelectData("1016", ls))["Result"])["SeaList"]));
            var contact = JObject.Parse((string)Json(Api.GetContactSelectData())["Result"]);
            Assert.Equal(("女", "管理层", "其他"), (Names(contact["sex"])[0], Names(contact["1014"])[4], Names(contact["1016"])[4]));
            var lead = JObject.Parse((string)Json(Api.GetSaleleadSelectData(zs))["Result"]);
            // zs manages only 线索池A.
            Assert.Equal(new[] { "线索池A" }, Names(lead["salelead"]));
            Assert.Equal("包装机械", Names(lead["1017"])[0]);
            Assert.Equal(2, JObject.Parse((string)Json(Api.GetSaleleadSelectData(ls))["Result"])["salelead"].Count());
        }

        [Fact]
        public void DropdownBoxDataByTypeAndAnUnknownType()
        {
            Assert.Equal(new[] { "客户拜访", "电话沟通", "外勤" }, Names(Json(Api.GetDropdownBoxData("types"))["Result"]));
            Assert.Equal("包装机械", Names(Json(Api.GetDropdownBoxData("tags"))["Result"])[0]);
            Assert.Equal("展会", Names(Json(Api.GetDropdownBoxData("source"))["Result"])[0]);
            // An unknown type is answered with showMessage and 参数异常 rather than an empty list.
            var bad = Json(Api.GetDropdownBoxData("colors"));
            Assert.Equal(("showMessage", "参数异常"), ((string)bad["Code"], (string)bad["Result"]));
        }
    }
}
