/*
 * Tests ButtonMethod, which runs an action named by a Chinese verb on a bill with a JSON payload,
 * against the Crm seed. Actions covered are add, edit, transfer, void, return to pool, delete,
 * team changes and lead conversion. The asserts cover stored rows, the operation log, the
 * IsBanAndButtonPower pre-check, the void guard, pool limits and pool membership.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J22_ButtonEngineTests : ServiceTest
    {
        public J22_ButtonEngineTests() => Crm.Seed(Sql);

        /// <summary>
        /// Passes 2 and 2 as the two trailing arguments; the button tests here never vary them.
        /// </summary>
        string Do(int bill, string action, int user, string ids, string json = "{}") => Soap.ButtonMethod(bill, action, user, ids, json, 2, 2);

        /// <summary>
        /// Transfer payload naming the receiver and target pool; it keeps the old team and includes
        /// contacts, but not leads.
        /// </summary>
        static string Transfer(int to, int sea) => "{\"FToUserID\":\"" + to + "\",\"FToSeaID\":\"" + sea + "\",\"IsSaveTeam\":\"true\",\"IsEmptyTeam\":\"false\",\"IsContainContact\":\"true\",\"IsSaveContactTeam\":\"false\",\"IsContainSaleLead\":\"false\",\"IsSaveSaleLeadTeam\":\"false\"}";

        [Fact]
        public void SalesmanAddsEditsAndTransfersACustomer()
        {
            // The new customer gets id 5, after the four seeded ones, and the id comes back as a
            // string.
            Assert.Equal("5", Do(53, "新增", 2, "0", Crm.Customer));
            // Confirms that the acting user 2 became owner, that the county code is stored, and
            // that a location row and a product-usage row were written from the nested JSON.
            Assert.Equal("2,320102,玄武路9号,MT8071", string.Join(",", Sql(@"select t1.FToUser,t1.FCounty,t2.FLocation,t3.FModel from crm_Customer t1
                inner join crm_LocationPoint t2 on t2.FObject=t1.FID and t2.FBillID=53 inner join crm_CustProductUsage t3 on t3.FCustID=t1.FID").Rows[0].ItemArray));
            Assert.Equal("已存在相同名称的客户", Do(53, "新增", 2, "0", Crm.Customer));

            // A Soap edit returns the id, while the Api edit below answers OK.
            Assert.Equal("5", Do(53, "修改", 2, "5", Crm.Customer.Replace("新客户", "新客户二")));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.ButtonMethod("53", "修改", "2", "5", Crm.Customer, 2, 2));

            // User 3 is not a member of pool 2, so the transfer is refused with his name and the
            // pool's name.
            Assert.Equal("李四无“江苏公海”公海权限！", Do(53, "转移", 2, "5", Transfer(3, 2)));
            Assert.Equal("OK", Do(53, "转移", 2, "1,5", Transfer(3, 1)));
            Assert.Equal(new[] { 1, 5 }, Crm.Ids(Sql("select FID from crm_Customer where FToUser=3 and FToSeaID=1 and FID<>2")));
            Assert.Equal(new[] { 1, 5 }, Crm.Ids(Sql("select FID from crm_CustomerTeam where FUserID=2 and FID<>3")));   // old owner kept in the team
            Assert.Equal(3, Sql("select FToUser from crm_CustContact where FEntryID=1").Rows[0][0]);   // contacts follow
            // The log keeps every action in order; the third entry comes from the Api edit, which
            // resent the original name.
            Assert.Equal("新增(新客户),修改(新客户二),修改(新客户),转移(新客户)", string.Join(",", Sql("select FOperType from crm_OperationLog where FBillID=53 and FObjID=5 order by FID").Rows.Cast<DataRow>().Select(r => r[0])));
        }

        [Fact]
        public void PermissionPreCheckAndVoidStatusGuardEveryAction()
        {
            // A list holding one customer user 2 may not edit fails as a whole, and a single such
            // id gets a different message.
            Assert.Equal("包含无权限项，操作失败！", Soap.IsBanAndButtonPower(53, 2, "1,2", "FEdit"));
            Assert.Equal("无此数据的操作权限！", Soap.IsBanAndButtonPower(53, 2, "2", "FDelete"));
            Assert.Equal("OK", Soap.IsBanAndButtonPower(53, 3, "1,2", "FEdit"));     // superior
            Assert.Equal("无此数据的操作权限！", Do(53, "修改", 2, "2", Crm.Customer));
            Assert.Equal("无此数据的操作权限！", Do(53, "删除", 2, "2"));

            // User 2 voids his own lead 1. A second void and the edit check are then refused, but
            // the delete check still passes, and the Api transfer check answers with showMessage.
            Assert.Equal("OK", Do(56, "作废", 2, "1"));
            Assert.Equal("数据已作废，不允许业务操作！", Do(56, "作废", 2, "1"));
            Assert.Equal("数据已作废，不允许业务操作！", Soap.IsBanAndButtonPower(56, 2, "1", "FEdit"));
            Assert.Equal("OK", Soap.IsBanAndButtonPower(56, 2, "1", "FDelete"));
            Assert.Equal("showMessage", (string)Json(Api.IsBanAndButtonPower(56, 2, "1", "FTransfer"))["Code"]);
            // An unknown action returns 参数错误.
            Assert.Equal("参数错误", Do(53, "打印", 2, "1"));
        }

        [Fact]
        public void ReturnDeleteAndTeamActionsKeepTheirRules()
        {
            // Customer 1 (FType 1) is refused with this message, while customer 2 (FType 2) is
            // returned by user 3.
            Assert.Equal("经销商不允许退回！", Do(53, "退回公海池", 2, "1", "{\"Reason\":\"x\"}"));
            Assert.Equal("OK", Do(53, "退回公海池", 3, "2", "{\"Reason\":\"不需要\"}"));
            // The return sets FGetStatus to 0 and clears the owner of the customer's contact.
            Assert.Equal(0, Sql("select FGetStatus from crm_Customer where FID=2").Rows[0][0]);
            Assert.Equal(System.DBNull.Value, Sql("select FToUser from crm_CustContact where FEntryID=2").Rows[0][0]);

            Sql("insert into crm_WorkServiceReq(FServiceNo,FReqCustID,FServiceCustID) values('W1',3,3)");
            // A service request naming customer 3 blocks its deletion even for user 1; deleting
            // customer 1 removes its contacts as well.
            Assert.Equal("该客户在服务工单中有服务记录，不能删除", Do(53, "删除", 1, "3"));
            Assert.Equal("OK", Do(53, "删除", 3, "1"));
            Assert.Equal(0, Sql("select count(1) from crm_CustContact where FID=1").Rows[0][0]);

            Assert.Equal("OK", Do(53, "新增团队成员", 3, "2", "{\"TeamUser\":\"4\",\"FPower\":\"1\",\"FTeamRole\":\"2\",\"FIsContact\":\"1\",\"FIsContactPower\":\"0\"}"));
            Assert.Equal("OK", Do(53, "移除团队成员", 3, "2", "{\"TeamUser\":\"4\"}"));
            // Removal leaves user 4's customer team row marked FBan, and the contact team row
            // added with it keeps role 2.
            Assert.Equal((true, 2), ((bool)Sql("select FBan from crm_CustomerTeam where FID=2 and FUserID=4").Rows[0][0], (int)Sql("select FTeamRole from crm_CustContactTeam where FID=2 and FUserID=4").Rows[0][0]));
            Assert.Equal("OK", Do(53, "反禁用团队成员", 3, "2", "{\"TeamUser\":\"4\"}"));
            Assert.Equal(false, Sql("select FBan from crm_CustomerTeam where FID=2 and FUserID=4").Rows[0][0]);
        }

        [Fact]
        public void SeveralTeamMembersAreEditedAtOnceAndTransfersAndContactsKeepTheirRules()
        {
            // Neither user 1 nor user 4 had a row on customer 2. After the edit both have customer
            // power 1 and, through FIsContactPower, contact power 0.
            Assert.Equal("OK", Do(53, "修改团队成员", 3, "2", "{\"TeamUser\":\"1,4\",\"FPower\":\"1\",\"FIsContact\":\"1\",\"FIsContactPower\":\"0\"}"));
            Assert.Equal("1,1;4,1", Rows(Sql("select FUserID,FPower from crm_CustomerTeam where FID=2 order by FUserID"), "FUserID", "FPower"));
            Assert.Equal("1,0;4,0", Rows(Sql("select FUserID,FPower from crm_CustContactTeam where FID=2 order by FUserID"), "FUserID", "FPower"));

            Sql("update crm_CustomerSea set FMax=1 where FID=1");   // 李四 holds nothing in 华东公海 yet
            // Customers 1 and 3 are both in pool 1, so moving them to 李四 would exceed the limit of
            // 1, and the message lists the pool.
            Assert.Equal("李四对应的以下公海池超出最大保有量：<br/>华东公海", Do(53, "转移", 2, "1,3", Transfer(3, 1)));

            string contact = "{\"FDeptVal\":\"2\",\"FToDeptVal\":\"2\",\"companyid\":\"1\",\"customer\":\"1\",\"name\":\"陈二\",\"cat_PCC\":\"32,3201\"}";
            Do(54, "新增", 2, "0", contact);
            // With only two cat_PCC codes, province, city and county all stay empty, and Rows
            // joins the three empty cells as ",,".
            Assert.Equal(",,", Rows(Sql("select FProvince,FCity,FCounty from crm_CustContact where FName=N'陈二'"), "FProvince", "FCity", "FCounty"));
        }

        [Fact]
        public void NewLeadsPoolsAndConversion()
        {
            string lead = "{\"FDeptVal\":\"2\",\"FToDeptVal\":\"2\",\"companyid\":\"1\",\"name\":\"周九\",\"CompanyName\":\"新线索公司\",\"mobile\":\"13600000001\",\"Sea\":\"1\"}";
            // The mobile number and company name both match seeded lead 1.
            Assert.Equal("已存在手机号码与公司名称皆相同的销售线索", Do(56, "新增", 2, "0", lead));
            // The company name matches customer 3, so the lead is stored as a contact of that
            // customer; the view then shows 远方公司.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"AddContactOK\"}", Api.ButtonMethod("56", "新增", "2", "0", lead.Replace("新线索公司", "远方公司").Replace("136", "135"), 2, 2));
            Assert.Equal("远方公司", Sql("select CustomerName from view_crm_CustContact where FName=N'周九'").Rows[0][0]);
            Assert.Equal("OK", Do(56, "新增", 2, "0", lead.Replace("新线索公司", "全新公司")));

            // The conversion payload is the customer form renamed, plus an owner and ContactsData
            // holding lead 3's person.
            string convert = Crm.Customer.Replace("新客户", "公海线索公司").TrimEnd('}') + ",\"FToUser\":\"2\",\"ContactsData\":\"[{\\\"IsChange\\\":\\\"1\\\",\\\"FDeptID\\\":\\\"2\\\",\\\"FToDeptID\\\":\\\"2\\\",\\\"FCompanyID\\\":\\\"1\\\",\\\"FName\\\":\\\"孙八\\\",\\\"FToUserID\\\":\\\"2\\\",\\\"FID\\\":\\\"3\\\"}]\"}";
            Assert.Equal("OK", Do(56, "转换", 1, "3", convert));
            // The converted lead points through FCustomerID at a customer that now has a contact
            // named 孙八.
            Assert.Equal("孙八", Sql("select t2.FName from crm_SaleLead t1 inner join crm_CustContact t2 on t2.FID=t1.FCustomerID where t1.FID=3").Rows[0][0]);

            string sea = "{\"number\":\"S3\",\"name\":\"华南公海\",\"FGoAndGetRule\":\"0\",\"FGetRule\":\"0\",\"FMax\":\"\",\"FClearRule1\":\"\",\"FClearRule2\":\"\",\"FReturnRule1\":\"\",\"FReturnRule2\":\"\",\"FTransferRule\":\"on\",\"FParentID\":\"1\",\"ManageUser\":\"3\",\"LeaguerUser\":\"2,4\"}";
            Assert.Equal("OK", Do(59, "新增", 1, "0", sea));
            Assert.Equal("已存在同名公海池！", Do(59, "新增", 1, "0", sea));
            // The new pool gets id 3, and its members are listed by name.
            Assert.Equal("张三,王五", Soap.GetOneData(59, 3).Tables[0].Rows[0]["FLeaguerUser"]);
            // Pool 1 has a child pool and customers, so its deletion is refused; the new pool 3
            // deletes.
            Assert.StartsWith("所选公海的本级及下级公海中", Do(59, "删除", 1, "1"));
            Assert.Equal("OK", Do(59, "删除", 1, "3"));
        }
    }
}
