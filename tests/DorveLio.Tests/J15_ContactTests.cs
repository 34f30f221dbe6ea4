/*
 * Checks contact create, edit, listing, detail and delete through both forms, and who may edit or
 * delete a contact. Contacts are keyed by FEntryID, while FID holds the customer id, so NewContact
 * and the Last calls read FEntryID.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J15_ContactTests : CustomerRecordsTest
    {
        /// <summary>
        /// These are the API form keys; the tests below give FProvince, FCity and FCounty the text
        /// null.
        /// </summary>
        const string ApiKeys = "FCompanyID,FDeptID,customer,FName,FSex,FPost,FProvince,FCity,FCounty";

        [Fact]
        public void SalesUserCreatesEditsListsViewsAndDeletesContacts()
        {
            int c = NewCustomer("客户甲", Owner);
            int k1 = NewContact(c, "李四", Owner);
            Assert.Equal("操作成功", (string)Json(Api.OperationOneContact("新增", "0", Owner, Obj(ApiKeys, "1", "3", "", "王二", "女", "工程师", "null", "null", "null")))["Result"]);
            int k2 = Last("crm_CustContact", "FEntryID");
            Assert.Equal("OK", Soap.OperationOneContact("修改", k1, Owner, ContactData(c, "李四", "总监")));
            Assert.Equal("操作成功", (string)Json(Api.OperationOneContact("修改", k2.ToString(), Owner, Obj(ApiKeys, "1", "3", "", "王二", "女", "主管", "null", "null", "null")))["Result"]);

            Assert.Equal(2, Count(Soap.QueryContactList(-1, "", 1, 20, "", 0, Owner)));
            var one = Soap.QueryOneContact(k1).Tables[0].Rows[0];
            // An empty cat_PCC in the SOAP form leaves FProvince as a database null.
            Assert.Equal(new object[] { "客户甲", "男", "总监", DBNull.Value }, new[] { one["CustomerName"], one["FSexText"], one["FPost"], one["FProvince"] });
            Assert.Equal("主管", (string)Json(Api.QueryOneContact(k2))["Result"]["Table"][0]["FPost"]);
            // Only the contact made with an empty customer is listed here.
            Assert.Equal(new[] { "王二" }, Col(Soap.QueryNoOwnerContact("", 1, 20, "").Tables[1], "FName"));
            Assert.Equal(new[] { "李四" }, Col(Soap.GetOneCustContactList(c, 1, 10).Tables[0], "FName"));
            Assert.Equal("李四", (string)JObject.Parse((string)Json(Api.GetOneCustContactList(c))["Result"])["Table"][0]["FName"]);

            // A team row is added so the deletes can be seen to remove team rows too; the final
            // sum over both tables is 0.
            Sql("insert into crm_CustContactTeam(FID,FUserID,FPower) values(@p0,@p1,0)", k1, Other);
            Assert.Equal("OK", Soap.DeleteContact(k1.ToString(), Owner));
            Assert.Equal("OK", (string)Json(Api.DeleteContact(k2.ToString(), Owner))["Result"]);
            Assert.Equal(0, Convert.ToInt32(Cell("select count(1) from crm_CustContact") ) + Convert.ToInt32(Cell("select count(1) from crm_CustContactTeam")));
        }

        [Fact]
        public void OthersMayNotEditOrDeleteAndBadInputIsRefused()
        {
            int k1 = NewContact(0, "李四", Owner), k2 = NewContact(0, "张三", Owner);
            Assert.Equal("无此数据的操作权限！", Soap.OperationOneContact("修改", k1, Other, ContactData(0, "改")));
            Assert.Equal("您无相关权限", (string)Json(Api.OperationOneContact("修改", k1.ToString(), Other, Obj(ApiKeys)))["Result"]);
            Sql("insert into crm_CustContactTeam(FID,FUserID,FPower) values(@p0,@p1,1)", k1, Other);
            // A team member with FPower 1 may delete that contact, but one unpermitted id in the
            // list refuses the whole call.
            Assert.Equal("包含无权限项，操作失败！", Soap.DeleteContact(k1 + "," + k2, Other));
            Assert.Equal("您没有操作权限", (string)Json(Api.DeleteContact(k2.ToString(), Other))["Result"]);
            Assert.Equal("OK", Soap.DeleteContact(k1.ToString(), Other));
            // Ids must be comma-separated, so a semicolon list is refused; delete is not an action
            // of the single-record operation either, so only k2 remains.
            Assert.Equal("参数异常", Soap.DeleteContact(k1 + ";" + k2, Owner));
            Assert.Equal("参数异常", Soap.OperationOneContact("删除", k2, Owner, ContactData(0, "x")));
            Assert.Equal("参数错误", (string)Json(Api.OperationOneContact("删除", k2.ToString(), Owner, "{}"))["Result"]);
            Assert.Equal(1, Convert.ToInt32(Cell("select count(1) from crm_CustContact")));
        }
    }
}
