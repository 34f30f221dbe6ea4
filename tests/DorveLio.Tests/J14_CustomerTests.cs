/*
 * Provides the shared base for the customer, contact and lead tests, along with the customer tests
 * themselves. CustomerRecordsTest creates three sales users and wraps the SOAP create calls. Each
 * wrapper asserts OK and returns the highest key of its table, so tests get ids without parsing
 * answers. Obj builds the form JSON: SOAP forms use lower-case keys, and API forms use F-prefixed
 * column names. J14 checks customer create, edit, menu lists, detail, related counts, dealer
 * references and edit permission.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveLio.Tests
{
    /// <summary>Base of the J14-J25 tests: three sales users and records made through the SOAP entity operations.</summary>
    public abstract class CustomerRecordsTest : ServiceTest
    {
        /// <summary>
        /// Assigned once per test instance, and xUnit builds a new instance for every test.
        /// </summary>
        protected readonly int Owner, Other, Third;

        protected CustomerRecordsTest()
        {
            Owner = AddUser("s1", "销售一", "1");
            Other = AddUser("s2", "销售二", "1");
            Third = AddUser("s3", "销售三", "1");
        }

        /// <summary>A JSON object from the comma-separated keys; missing values are "".</summary>
        protected static string Obj(string keys, params string[] values)
        {
            var o = new JObject();
            string[] k = keys.Split(',');
            // Keys with no value get an empty string and surplus values are ignored; for example,
            // Obj("a,b", "1") gives {"a":"1","b":""}.
            for (int i = 0; i < k.Length; i++) o[k[i]] = i < values.Length ? values[i] : "";
            return o.ToString();
        }

        /// <summary>
        /// Fills the first nine fields and leaves the rest empty; number is C plus the name's
        /// length, so 测试客户 gets C4.
        /// </summary>
        internal static string CustData(string name, string type = "1") => Obj("custtype,FDeptVal,companyid,IsExact,Sea,IsDeal,cat_PCC,number,name,UsageLevel,Relation,Trade,tag_ids1,tag_HMI,tag_PLC,tag_VFD,tag_Form,AgentBrand,AgentLevel,MainProducts,node,mobile,phone,fax,email,url,address,lat,lng,MapPalce",
            type, "3", "1", "0", "0", "0", "320000,320500,320506", "C" + name.Length, name);

        /// <summary>
        /// A zero customer id leaves customer empty, which makes a contact with no customer.
        /// </summary>
        protected static string ContactData(int cust, string name, string post = "") => Obj("FDeptVal,companyid,customer,name,sex,cat_PCC,post,dept,node,mobile,phone,email,address,Postal",
            "3", "1", cust == 0 ? "" : cust.ToString(), name, "男", "", post);

        /// <summary>
        /// Every lead gets the number L1 and sex 1; the mobile stays empty unless given.
        /// </summary>
        internal static string LeadData(string name, string company, string mobile = "") => Obj("FDeptVal,companyid,number,name,CompanyName,mobile,sex,DeptName,Post,Equipment,UseBrand,UseModel,Sea,Form,Note,phone,email,address,Postal,url",
            "3", "1", "L1", name, company, mobile, "1");

        protected int NewCustomer(string name, int user)
        {
            Assert.Equal("OK", Soap.OperationOneCustomer("新增", CustData(name), 0, user, "customer"));
            // The highest FID is taken as the new row, which assumes the new row has the highest
            // key.
            return Last("crm_Customer");
        }

        protected int NewContact(int cust, string name, int user)
        {
            Assert.Equal("OK", Soap.OperationOneContact("新增", 0, user, ContactData(cust, name)));
            return Last("crm_CustContact", "FEntryID");
        }

        protected int NewLead(string name, string company, int user, string mobile = "")
        {
            Assert.Equal("OK", Soap.OperationOneSaleLead("新增", 0, user, LeadData(name, company, mobile), "salelead"));
            return Last("crm_SaleLead");
        }

        /// <summary>
        /// Table and key go straight into the SQL text, because identifiers cannot be passed as
        /// parameters.
        /// </summary>
        protected static int Last(string table, string key = "FID") => Convert.ToInt32(Sql("select max(" + key + ") from " + table).Rows[0][0]);

        /// <summary>
        /// Returns the first column of the first row; a query with no rows throws at Rows[0].
        /// </summary>
        protected static object Cell(string sql, params object[] values) => Sql(sql, values).Rows[0][0];

        /// <summary>
        /// List queries put the total row count in table 0 and the page rows in table 1.
        /// </summary>
        protected static int Count(DataSet ds) => Convert.ToInt32(ds.Tables[0].Rows[0][0]);

        protected static string[] Col(DataTable t, string column) => t.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
    }

    public class J14_CustomerTests : CustomerRecordsTest
    {
        [Fact]
        public void SalesUserCreatesEditsListsAndViewsCustomers()
        {
            int c = NewCustomer("测试客户", Owner);
            // The JSON create uses column-style keys such as FType and FName in place of the SOAP
            // form keys.
            Assert.Equal("操作成功", (string)Json(Api.OperationOneCustomer("新增", Obj("FType,FDeptID,FCompanyID,FNumber,FName,FIsExact", "2", "3", "1", "C9", "终端客户", "1"), "0", Owner, "customer"))["Result"]);
            int t = Last("crm_Customer");
            Assert.Equal("OK", Soap.OperationOneCustomer("修改", CustData("测试客户改", "2"), c, Owner, "customer"));
            Assert.Equal("操作成功", (string)Json(Api.OperationOneCustomer("修改", Obj("FType,FDeptID,FCompanyID,FNumber,FName", "1", "3", "1", "C9", "代理客户"), t.ToString(), Owner, "customer"))["Result"]);

            // The first argument picks the list: -1 all of the user's customers, -2 filtered by
            // the keyword, -3 the unowned pool, -4 those not visited for a week; the last numbers
            // are page and page size.
            DataSet page = Soap.CustomerPageLoad(-1, "", Owner, 1, 20, "");
            Assert.Equal(2, Count(page));
            Assert.Equal(new[] { "测试客户改", "代理客户" }, Col(page.Tables[1], "FName"));
            Assert.Equal(1, Count(Soap.CustomerPageLoad(-2, "代理", Owner, 1, 20, "")));
            // With a page size of 1, the two pages come in the reverse of the order seen with size
            // 20.
            Assert.Equal(new[] { "代理客户", "测试客户改" }, new[] { 1, 2 }.Select(p => Col(Soap.CustomerPageLoad(-1, "", Owner, p, 1, "").Tables[1], "FName").Single()).ToArray());
            DataRow one = Soap.QueryOneCustomer(c).Tables[0].Rows[0];
            // Type 2 shows as 终端客户 and type 1 as 经销商.
            Assert.Equal("终端客户", one["FTypeText"]);
            Assert.Equal("销售一", one["FToUserName"]);
            Assert.Equal("经销商", (string)Json(Api.QueryOneCustomer(t))["Result"]["Table"][0]["FTypeText"]);

            NewContact(c, "李四", Owner);
            Sql("update crm_Customer set FSaleLead=@p0 where FID=@p1", NewLead("王五", "测试客户改", Owner), c);
            JToken related = Json(Api.GetCustomerRelatedInformation(c.ToString()))["Result"];
            Assert.Equal(1, (int)related["Table"][0]["ContactNum"]);
            Assert.Equal(1, (int)related["Table1"][0]["SaleleadNum"]);

            // Two dealers are added and the customer points at one of them through
            // FDealerReferences; the filter asks for names containing 乙, and the matching row
            // reports the referring customer's name.
            Sql("insert into t_Customer(FNumber,FName) values('D1',N'经销商甲'),('D2',N'经销商乙') update crm_Customer set FDealerReferences=2 where FID=@p0", c);
            DataSet dealers = Soap.GetDealerReferencesList(1, 10, "[{\"Field\":\"FName\",\"Compare\":\"包含\",\"KeyWord\":\"乙\"}]", "FID", "desc");
            Assert.Equal("测试客户改", dealers.Tables[1].Rows[0]["FToCustName"]);
            Assert.Equal(2, (int)Json(Api.GetDealerReferencesList(1, 1, "", "FNumber", "asc"))["Result"]["Table"][0]["count"]);
        }

        [Fact]
        public void OnlyOwnerEditorsAndAdministratorMayEditAndPoolCustomersHaveNoOwner()
        {
            int c = NewCustomer("客户甲", Owner);
            // A user who is not the owner, a team editor or the administrator is refused, with a
            // different message from each form.
            Assert.Equal("无此数据的操作权限！", Soap.OperationOneCustomer("修改", CustData("改"), c, Other, "customer"));
            Assert.Equal("您无相关权限", (string)Json(Api.OperationOneCustomer("修改", Obj("FType,FDeptID,FCompanyID,FNumber,FName", "1", "3", "1", "C", "改"), c.ToString(), Other, "customer"))["Result"]);
            // A team row with FPower 1 gives that user edit rights.
            Sql("insert into crm_CustomerTeam(FID,FUserID,FPower) values(@p0,@p1,1)", c, Other);
            Assert.Equal("OK", Soap.OperationOneCustomer("修改", CustData("团队改"), c, Other, "customer"));
            // The user created with login administrator may edit a customer it does not own.
            int admin = AddUser("administrator", "管理员", "1");
            Assert.Equal("操作成功", (string)Json(Api.OperationOneCustomer("修改", Obj("FType,FDeptID,FCompanyID,FNumber,FName", "1", "3", "1", "C", "管理员改"), c.ToString(), admin, "customer"))["Result"]);

            // Target sea creates a pool customer with no FToUser, which menu -3 then lists.
            Assert.Equal("OK", Soap.OperationOneCustomer("新增", CustData("公海客户"), 0, Other, "sea"));
            Assert.Equal(DBNull.Value, Cell("select FToUser from crm_Customer where FName=N'公海客户'"));
            Assert.Equal(1, Count(Soap.CustomerPageLoad(-3, "", Other, 1, 20, "")));

            // The delete action and customer type 3 are both refused with Error; the API answers
            // an unknown action with its own message.
            Assert.Equal("Error", Soap.OperationOneCustomer("删除", CustData("x"), c, Owner, "customer"));
            Assert.Equal("Error", Soap.OperationOneCustomer("新增", CustData("x", "3"), 0, Owner, "customer"));
            Assert.Equal("数据传输异常", (string)Json(Api.OperationOneCustomer("Delete", "{}", c.ToString(), Owner, "customer"))["Result"]);
        }

        [Fact]
        public void CustomersNotVisitedForAWeekAreListedUnderTheirMenu()
        {
            int stale = NewCustomer("久未拜访", Owner), visited = NewCustomer("刚拜访", Owner);
            // Pushes every customer's FGetTime ten days back so both count as old, then gives one
            // a visit post dated now; only the other is listed.
            Sql("update crm_Customer set FGetTime=dateadd(dd,-10,getdate())");
            Sql("insert into crm_WorkCircle(FUserID,FType,FVisitType,FvisitObject,FDateTime) values(@p0,1,1,@p1,getdate())", Owner, visited);
            DataSet page = Soap.CustomerPageLoad(-4, "", Owner, 1, 20, "");
            Assert.Equal(new[] { stale.ToString() }, Col(page.Tables[1], "FID"));
        }
    }
}
