/*
 * Tests administration of customer and lead pools: the duplicate name check, adding and modifying
 * from a JSON form, reading a pool back, and deleting. The Pool helper builds that form with a
 * fixed number and rules, taking name, quota, manager ids and member ids as arguments. Deleting a
 * customer pool leaves its customers with no pool, while deleting a lead pool sets its leads' pool
 * to 0 and drops its members. Unknown actions, malformed ids and unknown ids are answered with
 * error strings.
 */
using System;
using System.Data;
using Xunit;

namespace DorveLio.Tests
{
    public class J29_PoolAdminTests : PoolTest
    {
        /// <summary>
        /// Values are inserted into the JSON text as given, so empty max and comma-separated id
        /// lists reach the service unchanged.
        /// </summary>
        static string Pool(string name, string max, string managers, string members) =>
            "{\"number\":\"P9\",\"name\":\"" + name + "\",\"FGoAndGetRule\":\"0\",\"FGetRule\":\"1\",\"FGetRuleDay\":\"7\",\"FMax\":\"" + max
            + "\",\"FClearRule1\":\"on\",\"FClearRule2\":\"\",\"FReturnRule1\":\"30\",\"FReturnRule2\":\"\",\"FTransferRule\":\"on\",\"ManageUser\":\""
            + managers + "\",\"LeaguerUser\":\"" + members + "\"}";

        [Fact]
        public void AdministratorDefinesEditsAndDeletesCustomerAndLeadPools()
        {
            Assert.Equal("OK", Soap.SeaDuplicateNameJudge("华北公海", 59));
            // Adding returns the new pool's id as text.
            int sea = Convert.ToInt32(Soap.OperationOneSea("新增", 0, 1, Pool("华北公海", "50", "2", "3,4")));
            Assert.Equal("已存在同名公海池！", Soap.SeaDuplicateNameJudge("华北公海", 59));
            DataRow row = Soap.QueryOneSea(sea).Tables[0].Rows[0];
            // Managers come back as logins and members as display names, each with their ids;
            // FGetRule reads back as 7, the value sent as FGetRuleDay, and the "on" transfer rule
            // as 1.
            Assert.Equal("mgr|2|张三,李四|3,4|7|50|1", string.Join("|", row["FManageUser"], row["FManageUserNumber"], row["FLeaguerUser"], row["FLeaguerUserNumber"], row["FGetRule"], row["FMax"], row["FTransferRule"]));
            Assert.Equal(sea, Convert.ToInt32(Soap.OperationOneSea("修改", sea, 1, Pool("华北公海2", "", "1", "5"))));
            row = Soap.QueryOneSea(sea).Tables[0].Rows[0];
            // Modifying replaces name, managers and members, and the empty quota is stored as 0.
            Assert.Equal("华北公海2|admin|王五|0", string.Join("|", row["FName"], row["FManageUser"], row["FLeaguerUser"], row["FMax"]));
            Assert.Equal("OK", Soap.DeleteCustomerSea("1007", 1));
            // Customer 1003 of the deleted pool 1007 now has a NULL pool, which Cell shows as an
            // empty string.
            Assert.Equal("", Cell("select FToSeaID from crm_Customer where FID=1003"));

            Assert.Equal("OK", Soap.OperationOneSaleLeadSea("新增", 0, 1, Pool("新线索池", "5", "2", "3")));
            var list = Soap.QuerySaleLeadSeaList(-3, "线索池", 1, 10, "", 2);
            // The search for "线索池" as manager 2 counts two lead pools.
            Assert.Equal(2, Convert.ToInt32(list.Tables[0].Rows[0]["count"]));
            string lead = Cell("select FID from crm_SaleLeadSea where FName=N'新线索池'");
            Assert.Equal("OK", Soap.OperationOneSaleLeadSea("修改", int.Parse(lead), 1, Pool("新线索池", "6", "2", "4,5")));
            row = Soap.QueryOneSaleLeadSea(int.Parse(lead)).Tables[0].Rows[0];
            Assert.Equal("李四,王五|6", row["FLeaguerUser"] + "|" + row["FMax"]);
            Assert.Equal("已存在同名线索池！", (string)Json(Api.SeaDuplicateNameJudge("新线索池", 58))["Result"]);
            Assert.Equal("OK", Soap.DeleteSaleLeadSea("2002", 1));
            // Leads of the deleted pool get pool 0 instead of NULL, and the pool's members are
            // removed.
            Assert.Equal("0", Cell("select FToSeaID from crm_SaleLead where FID=3003"));
            Assert.Equal("0", Cell("select count(1) from crm_SaleLeadSeaLeaguerUser where FID=2002"));
        }

        [Fact]
        public void PoolAdministrationRejectsUnknownActionsAndIds()
        {
            Assert.Equal("参数异常", Soap.OperationOneSea("x", 1006, 1, Pool("a", "", "1", "1")));
            Assert.Equal("参数异常", Soap.OperationOneSaleLeadSea("x", 2001, 1, Pool("a", "", "1", "1")));
            // A form missing most fields returns the null-reference message text instead of an
            // error code.
            Assert.Equal("Object reference not set to an instance of an object", Soap.OperationOneSea("新增", 0, 1, "{\"name\":\"x\"}"));
            // An id list with non-numeric text is refused before any delete.
            Assert.Equal("参数异常", Soap.DeleteCustomerSea("1006;drop", 1));
            Assert.Equal("操作失败", Soap.DeleteCustomerSea("9999", 1));
            Assert.Equal("参数异常", Soap.DeleteSaleLeadSea("", 1));
            // User 3 manages no lead pool, so its list is empty.
            Assert.Equal(0, Soap.QuerySaleLeadSeaList(-3, "", 1, 10, "", 3).Tables[1].Rows.Count);
        }
    }
}
