/*
 * Exercises the company registration lookup for customers and leads through both the SOAP client
 * and the JSON API. A successful lookup caches the registration row in crm_BusinessInformation and
 * links its id into the record's FBusinessID. It also logs the query in crm_BusinessInterfaceCall,
 * and a later lookup of the same company is answered from the cache without a new log row. A
 * registration can also be stored from supplied JSON, and free keyword searches are logged on
 * every call. An unknown company returns no rows, caches nothing and still leaves its search text
 * in the log.
 */
using System;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J24_BusinessInformationTests : CustomerRecordsTest
    {
        const string Company = "杭州示例软件有限公司";

        [Fact]
        public void RegistrationDataIsLookedUpOnceCachedAndLinkedToCustomerAndLead()
        {
            // Customer and lead carry the same company name, so the lead's lookup further down can
            // be served from the row cached by the customer's lookup.
            int c = NewCustomer(Company, Owner), l = NewLead("王五", Company, Owner);
            var found = Soap.GetSystemBusinessData(Owner.ToString(), Company, c.ToString(), "", 53);
            // Every cell is compared as text through Convert.ToString, so the numeric id and the
            // date column match the expected strings whatever their column types.
            Assert.Equal(new object[] { "1", Company, "1c7d2a8f3b0e5d4c9f6a7b8c9d0e1f22", "2015-07-01", "李四", "330100000000002", "91330100MA00000022" }, found.Rows[0].ItemArray.Select(Convert.ToString));
            Assert.Equal("1", Convert.ToString(Cell("select FBusinessID from crm_Customer")));
            // Exactly one interface call exists at this point, recording the user, the searched
            // name and a success flag.
            Assert.Equal(new object[] { Owner, Company, true }, Sql("select FUserID,FSearch,FSuccess from crm_BusinessInterfaceCall").Rows[0].ItemArray);

            // The API answer's Result is an array whose first item carries the registration
            // fields, here the company name.
            Assert.Equal(Company, (string)Json(Api.GetSystemBusinessData(Owner.ToString(), Company, l.ToString(), "", 56))["Result"][0]["name"]);
            Assert.Equal("1", Convert.ToString(Cell("select FBusinessID from crm_SaleLead")));
            // Still one logged call: the lead's lookup reused the cached row instead of querying
            // again.
            Assert.Equal(1, Convert.ToInt32(Cell("select count(1) from crm_BusinessInterfaceCall")));

            // Storing a JSON registration for the lead creates row 2 and relinks the lead to it,
            // replacing the cached row 1.
            var saved = Soap.InsterBusiness(l.ToString(), "{\"name\":\"某某科技有限公司\",\"id\":\"abc\",\"start_date\":\"2010-01-01\",\"oper_name\":\"张三\",\"reg_no\":\"3200\",\"credit_no\":\"9132\"}", 56);
            Assert.Equal("某某科技有限公司", saved.Rows[0]["name"]);
            Assert.Equal("2", Convert.ToString(Cell("select FBusinessID from crm_SaleLead")));
            // With an empty company name and "2" in the id argument, the lookup returns that
            // stored row by id.
            Assert.Equal("2", (string)Json(Api.GetSystemBusinessData(Owner.ToString(), "", l.ToString(), "2", 56))["Result"][0]["FID"]);

            Assert.Contains("杭州示例网络科技有限公司", (string)Soap.GetBusinessData(Owner.ToString(), "杭州示例").Result);
            Assert.Equal("ok", (string)Json(Api.GetBusinessData(Owner.ToString(), "杭州"))["Code"]);
            // Each of the two keyword searches above adds a log row, taking the count from 1 to 3.
            Assert.Equal(3, Convert.ToInt32(Cell("select count(1) from crm_BusinessInterfaceCall")));
        }

        [Fact]
        public void UnknownCompanyGivesNoDataAndNothingIsCached()
        {
            int c = NewCustomer("无此公司", Owner);
            // Here null is passed for the id argument where the first test passes an empty string.
            Assert.Equal(0, Soap.GetSystemBusinessData(Owner.ToString(), "无此公司", c.ToString(), null, 53).Rows.Count);
            // With no match, the customer's FBusinessID stays NULL and nothing is written to the
            // cache table.
            Assert.Equal(DBNull.Value, Cell("select FBusinessID from crm_Customer"));
            Assert.Equal(0, Convert.ToInt32(Cell("select count(1) from crm_BusinessInformation")));
            // The failed lookup is still logged with the name that was searched.
            Assert.Equal("无此公司", Cell("select FSearch from crm_BusinessInterfaceCall"));
        }
    }
}
