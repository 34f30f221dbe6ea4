/*
 * Checks sales lead create, edit, listing, detail, delete and the duplicate check, along with the
 * permission rules.
 */
using System;
using Xunit;

namespace DorveLio.Tests
{
    public class J16_SaleLeadTests : CustomerRecordsTest
    {
        const string ApiKeys = "FDeptID,FCompanyID,FNumber,FName,FSex,FCompanyName,FMobilePhone,FPost";

        [Fact]
        public void SalesUserCreatesEditsListsViewsChecksAndDeletesLeads()
        {
            int l1 = NewLead("王五", "某公司", Owner, "13700000000");
            Assert.Equal("操作成功", (string)Json(Api.OperationOneSaleLead("新增", "0", Owner, Obj(ApiKeys, "3", "1", "L2", "赵六", "0", "另一公司", "13700000001"), "salelead"))["Result"]);
            int l2 = Last("crm_SaleLead");
            // Target sea stores the lead with a null FToUser, so it does not appear in the owner's
            // list below.
            Assert.Equal("OK", Soap.OperationOneSaleLead("新增", 0, Other, LeadData("孙七", "公海公司"), "sea"));
            Assert.Equal(DBNull.Value, Cell("select FToUser from crm_SaleLead where FName=N'孙七'"));
            Assert.Equal("OK", Soap.OperationOneSaleLead("修改", l1, Owner, LeadData("王五", "某公司", "13700000009"), "salelead"));
            Assert.Equal("操作成功", (string)Json(Api.OperationOneSaleLead("修改", l2.ToString(), Owner, Obj(ApiKeys, "3", "1", "L2", "赵六", "0", "另一公司", "13700000001", "主任"), "salelead"))["Result"]);

            // The newer lead comes first.
            Assert.Equal(new[] { "赵六", "王五" }, Col(Soap.QuerySaleLeadList(-1, "", Owner, 1, 20, "").Tables[1], "FName"));
            // The JSON list is chosen by a menu name and sorted by the given field and direction,
            // and its count column gives 2.
            Assert.Equal(2, (int)Json(Api.QuerySaleLeadList(1, Owner, "我负责的", "", "创建日期", "desc", 0))["Result"]["Table"][0]["count"]);
            Assert.Equal("13700000009", Soap.QueryOneSaleLead(l1).Tables[0].Rows[0]["FMobilePhone"]);
            Assert.Equal("主任", (string)Json(Api.QueryOneSaleLead(l2))["Result"]["Table"][0]["FPost"]);
            // A lead whose company name or mobile matches an existing lead is reported with that
            // lead's company and its owner's name.
            Assert.Equal("已存在相同线索名称或手机号码的线索：某公司（负责人：销售一）", Soap.QuerySaleRepeatData(Owner, "某公司", ""));

            Assert.Equal("OK", Soap.DeleteSaleLead(l1.ToString(), Owner));
            Assert.Equal("OK", Api.DeleteSaleLead(l2.ToString(), Owner));
            Assert.Equal(1, Convert.ToInt32(Cell("select count(1) from crm_SaleLead")));
        }

        [Fact]
        public void DuplicateCheckMatchesCompanyOrMobileOfLeadsNotVoided()
        {
            NewLead("王五", "某公司", Owner, "13700000000");
            int voided = NewLead("赵六", "作废公司", Other, "13700000001");
            // FBan 1 voids the lead, and voided leads are left out of the duplicate check.
            Sql("update crm_SaleLead set FBan=1 where FID=@p0", voided);
            // The company name is new but the mobile matches, so the first lead is reported.
            Assert.Equal("已存在相同线索名称或手机号码的线索：某公司（负责人：销售一）", (string)Json(Api.QuerySaleRepeatData(Third, "新公司", "13700000000"))["Result"]);
            Assert.Equal("OK", Soap.QuerySaleRepeatData(Third, "作废公司", "13700000001"));
            // An empty name and mobile match nothing and answer OK.
            Assert.Equal("OK", Soap.QuerySaleRepeatData(Third, "", ""));
        }

        [Fact]
        public void OthersMayNotEditOrDeleteAndBadInputIsRefused()
        {
            int l = NewLead("王五", "某公司", Owner);
            Assert.Equal("无此数据的操作权限！", Soap.OperationOneSaleLead("修改", l, Other, LeadData("改", "某公司"), "salelead"));
            Assert.Equal("您无相关权限", (string)Json(Api.OperationOneSaleLead("修改", l.ToString(), Other, Obj(ApiKeys), "salelead"))["Result"]);
            // Non-owners are refused by both delete forms; a non-numeric id and the delete action
            // of the single-record operation are refused too, so the lead stays.
            Assert.Equal("无此数据的操作权限！", Soap.DeleteSaleLead(l.ToString(), Other));
            Assert.Equal("您无相关权限", Api.DeleteSaleLead(l.ToString(), Other));
            Assert.Equal("参数异常", Api.DeleteSaleLead("x", Owner));
            Assert.Equal("参数异常", Soap.OperationOneSaleLead("删除", l, Owner, LeadData("x", "y"), "salelead"));
            Assert.Equal(1, Convert.ToInt32(Cell("select count(1) from crm_SaleLead")));
        }
    }
}
