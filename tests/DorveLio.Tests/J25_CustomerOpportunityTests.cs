/*
 * Exercises linking a customer to a sales opportunity and an optional opportunity contact through
 * both clients. Each successful change writes the two ids onto crm_Customer and adds one
 * operation-log entry under bill 53 that names the customer. An empty contact argument is stored
 * as NULL. An unknown customer id is answered with "Fail" and leaves the log unchanged.
 */
using System;
using Xunit;

namespace DorveLio.Tests
{
    public class J25_CustomerOpportunityTests : CustomerRecordsTest
    {
        [Fact]
        public void CustomerIsLinkedToAnOpportunityAndTheChangeIsLogged()
        {
            int c = NewCustomer("客户甲", Owner);
            // An empty contact id ends up as NULL in FBusinessOpportunityContactID, as the next
            // assertion shows.
            Assert.Equal("OK", Soap.UpdateCustomerOpportunity(c.ToString(), Owner.ToString(), "5001", ""));
            Assert.Equal(new object[] { 5001, DBNull.Value }, Sql("select FBusinessOpportunityID,FBusinessOpportunityContactID from crm_Customer").Rows[0].ItemArray);
            // A second user can relink the same customer; the API wraps the same "OK" inside
            // Result.
            Assert.Equal("OK", (string)Json(Api.UpdateCustomerOpportunity(c.ToString(), Other.ToString(), "5002", "7"))["Result"]);
            Assert.Equal(new object[] { 5002, 7 }, Sql("select FBusinessOpportunityID,FBusinessOpportunityContactID from crm_Customer").Rows[0].ItemArray);
            // One log entry per successful change, both naming the customer in brackets.
            Assert.Equal(new[] { "变更商机(客户甲)", "变更商机(客户甲)" }, Col(Sql("select FOperType from crm_OperationLog where FBillID=53 and FObjID=@p0", c), "FOperType"));

            Assert.Equal("Fail", Soap.UpdateCustomerOpportunity("999", Owner.ToString(), "5003", ""));
            // The count stays at 2, so the failed update for customer 999 logged nothing.
            Assert.Equal(2, Convert.ToInt32(Cell("select count(1) from crm_OperationLog")));
        }
    }
}
