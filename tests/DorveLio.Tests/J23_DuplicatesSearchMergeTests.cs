/*
 * Tests the duplicate lookup (QueryRepeatData), the side-by-side merge data and the 合并 action, and
 * OverallSearch over customers, contacts and leads, all on the Crm seed. Merging moves contacts,
 * team rows and service requests onto the main record and logs the merged names with their ids.
 * Odd or injected id text is refused or yields nothing.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J23_DuplicatesSearchMergeTests : ServiceTest
    {
        public J23_DuplicatesSearchMergeTests() => Crm.Seed(Sql);

        [Fact]
        public void UserFindsDuplicateCustomersAndMergesThem()
        {
            // Customers 1 and 2 share the name 测试科技, so the keyword finds both of them.
            var dup = Soap.QueryRepeatData(53, 1, 1, 20, "科技");
            Assert.Equal(2, dup.Tables[0].Rows[0]["count"]);
            Assert.Equal(new[] { 1, 2 }, Crm.Ids(dup.Tables[1]));

            Assert.Equal("FID,FNumber,FName,FToUserName,FPhone,FAddress", string.Join(",", Soap.GetMergeBillField(53).Rows.Cast<DataRow>().Select(r => r["FieldName"])));
            var side = Soap.GetMergeData(53, 1, "1,2");
            Assert.Equal(new[] { 1, 2 }, Crm.Ids(side.Tables[0]));
            Assert.Equal("Table1", side.Tables[1].TableName);

            Sql("insert into crm_WorkServiceReq(FServiceNo,FReqCustID,FServiceCustID) values('W1',2,2)");
            Sql("insert into crm_CustomerTeam(FID,FUserID,FPower,FBan) values(2,4,0,0)");
            // Customer 2 first gets a service request and a team row for user 4, so the merge into
            // main record 1 has something to move.
            Assert.Equal("OK", Soap.ButtonMethod(53, "合并", 1, "1,2", "{\"main_id\":\"1\",\"FNumber\":\"C1\",\"FName\":\"合并科技\",\"FToUser\":\"3\",\"FPhone\":\"025-2222\",\"FAddress\":\"南京路2号\"}", 0, 0));
            var main = Sql("select FID,FName,FToUser,FPhone from crm_Customer where FName like N'%科技%'").Rows;
            Assert.Equal((1, "合并科技", 3, "025-2222"), (System.Convert.ToInt32(Assert.Single(main.Cast<DataRow>())[0]), (string)main[0][1], (int)main[0][2], (string)main[0][3]));
            // Both contacts now carry FID 1, the main customer.
            Assert.Equal(new[] { 1, 1 }, Crm.Ids(Sql("select FID from crm_CustContact")));
            // User 4's row moved from customer 2 to customer 1.
            Assert.Equal(new[] { 4 }, Crm.Ids(Sql("select FUserID from crm_CustomerTeam where FID=1"), "FUserID"));
            // The service request now points at customer 1 and carries its new name.
            Assert.Equal("合并科技", Sql("select FServiceCustName from crm_WorkServiceReq where FReqCustID=1 and FServiceCustID=1").Rows[0][0]);
            Assert.Equal("合并（测试科技-1,测试科技-2）", Sql("select FOperType from crm_OperationLog where FBillID=53 and FObjID=1").Rows[0][0]);
            // With one 科技 customer left, no duplicates remain.
            Assert.Equal(0, Soap.QueryRepeatData(53, 1, 1, 20, "").Tables[0].Rows[0]["count"]);
        }

        [Fact]
        public void MergeOfTwoContactsOfOneCustomerLogsTheirOwnIds()
        {
            // Both contacts are placed under customer 1, and the log then names each contact by
            // its own id.
            Sql("update crm_CustContact set FID=1");
            Assert.Equal("OK", Soap.ButtonMethod(54, "合并", 1, "1,2", "{\"main_id\":\"1\",\"FName\":\"陈一\",\"FPost\":\"\",\"FMobilePhone\":\"13700000001\",\"FPhone\":\"\",\"FEmail\":\"\"}", 0, 0));
            Assert.Equal("合并（陈一-1,陈一-2）", Sql("select FOperType from crm_OperationLog where FBillID=54 and FObjID=1").Rows[0][0]);
        }

        [Fact]
        public void DuplicatesSkipVoidedRecordsAndSearchLooksAtNamePhoneAndNumber()
        {
            Assert.Equal(new[] { 1, 2 }, Crm.Ids(Soap.QueryRepeatData(54, 1, 1, 20, "陈").Tables[1], "FEntryID"));
            // Leads 1 and 2 share a company name; voiding lead 2 leaves no duplicate pair.
            Assert.Equal(new[] { 1, 2 }, Crm.Ids(Soap.QueryRepeatData(56, 1, 1, 20, "").Tables[1]));
            Sql("update crm_SaleLead set FBan=1 where FID=2");
            Assert.Empty(Soap.QueryRepeatData(56, 1, 1, 20, "").Tables[1].Rows);

            // A customer is found by part of its phone, or by its number.
            Assert.Equal(new[] { 2 }, Crm.Ids(Soap.OverallSearch(53, 2, 1, 20, "2222").Tables[1]));
            Assert.Equal(new[] { 3 }, Crm.Ids(Soap.OverallSearch(53, 2, 1, 20, "C3").Tables[1]));
            // Contacts 1 and 2 are found through their customers' shared name 测试科技.
            Assert.Equal(new[] { 1, 2 }, Crm.Ids(Soap.OverallSearch(54, 2, 1, 20, "测试").Tables[1], "FEntryID"));
            Assert.Equal(new[] { 3 }, Crm.Ids(Soap.OverallSearch(56, 2, 1, 20, "公海线索").Tables[1]));
            // Every seeded phone contains a 0, so all four customers match, and page 2 of size 1
            // returns customer 3.
            var page2 = Json(Api.OverallSearch(53, 2, 2, 1, "0"))["Result"];
            Assert.Equal(4, (int)page2["Table"][0]["count"]);
            Assert.Equal((2, 3), ((int)page2["Table1"][0]["num"], (int)page2["Table1"][0]["FID"]));   // newest first
        }

        [Fact]
        public void MergeOfUnknownIdsIsRefused()
        {
            // Id text with SQL appended gives an empty table, and the count below shows all four
            // customers still there.
            Assert.Empty(Soap.GetMergeData(53, 1, "1;delete from crm_Customer").Tables[0].Rows);
            // A non-numeric main id, or a non-numeric id in the list, is refused with 参数错误.
            Assert.Equal("参数错误", Soap.ButtonMethod(53, "合并", 1, "1,2", "{\"main_id\":\"x\"}", 0, 0));
            Assert.Equal("参数错误", Soap.ButtonMethod(53, "合并", 1, "1,a", "{\"main_id\":\"1\"}", 0, 0));
            Assert.Equal(4, Sql("select count(1) from crm_Customer").Rows[0][0]);
        }
    }
}
