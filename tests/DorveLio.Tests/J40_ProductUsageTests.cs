/*
 * Tests recording which products and HMI brands a customer uses. SaveCustProductUsage replaces the
 * customer's usage rows, and QueryCustProductUsage pages them with a count table and a rows table.
 * SaveHMIAnalysis stores brand rows that QueryOneCustomer returns in its second table. Saving the
 * customer form through ButtonMethod stores both lists, with only the form's own log entry.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J40_ProductUsageTests : ServiceTest
    {
        /// <summary>
        /// Creates a salesman who owns customer 5 and adds three goods, two of them named HMI-7.
        /// Returns the customer id.
        /// </summary>
        int Customer(out int user)
        {
            user = AddUser("zs", "张三", "1");
            Sql("insert into crm_Customer(FID,FName,FToUser) values(5,N'客户5',@p0) insert into t_Goods(FName) values('PLC-X') insert into t_Goods(FName) values('HMI-7') insert into t_Goods(FName) values('HMI-7')", user);
            return 5;
        }

        [Fact]
        public void SalesmanRecordsTheProductsAndBrandsACustomerUses()
        {
            int cust = Customer(out int user);
            // The model list has one entry per goods name, with the name as both id and text, so
            // the duplicate HMI-7 appears once.
            Assert.Equal("HMI-7,HMI-7;PLC-X,PLC-X", Rows(Soap.GetCustProductModel(), "id", "name"));
            Assert.Equal("OK", Soap.SaveCustProductUsage(cust, "[{\"FModel\":\"HMI-7\",\"FQty\":\"12\",\"FRemark\":\"产线1\"},{\"FModel\":\"PLC-X\",\"FQty\":\"3\",\"FRemark\":\"\"}]", user));
            // The arguments are customer, page, page size, sort field and sort direction. Table 0
            // carries the total count and table 1 the page.
            var usage = Soap.QueryCustProductUsage(cust, 1, 20, "FModel", "asc");
            Assert.Equal("2", Convert.ToString(usage.Tables[0].Rows[0]["count"]));
            Assert.Equal("HMI-7,12,产线1;PLC-X,3,", Rows(usage.Tables[1], "FModel", "FQty", "FRemark"));

            Assert.Equal("OK", Soap.SaveHMIAnalysis(user, cust.ToString(), "[{\"FGUID\":\"\",\"FBrand\":\"品牌A\",\"FModel\":\"M1\",\"FPrice\":\"100\",\"FConsumption\":\"20\",\"FProportion\":\"50\",\"FSupplier\":\"\"}]"));
            Assert.Equal("品牌A,M1,100,50", Rows(Soap.QueryOneCustomer(cust).Tables[1], "FBrand", "FModel", "FPrice", "FProportion"));
            // Each of the two saves writes one log row naming the action and the customer.
            Assert.Equal("编辑产品使用情况(客户5);编辑HMI使用情况分析(客户5)", Rows(Sql("select FOperType from crm_OperationLog order by FID"), "FOperType"));
        }

        [Fact]
        public void SavingReplacesTheCustomersRowsAndSkipsRowsWithoutModel()
        {
            int cust = Customer(out int user);
            Soap.SaveCustProductUsage(cust, "[{\"FModel\":\"A\",\"FQty\":\"1\"},{\"FModel\":\"B\",\"FQty\":\"2\"},{\"FModel\":\"C\",\"FQty\":\"3\"}]", user);
            // This row belongs to customer 6. It must survive the replace of customer 5's rows.
            Sql("insert into crm_CustProductUsage(FCustID,FModel) values(6,'other')");
            // A–C are replaced. D is kept with an empty quantity, and the rows with an empty or
            // missing FModel are dropped.
            Assert.Equal("OK", Soap.SaveCustProductUsage(cust, "[{\"FModel\":\"D\",\"FQty\":\"\"},{\"FModel\":\"\",\"FQty\":\"9\"},{\"FQty\":\"8\"}]", user));
            Assert.Equal("D,", Rows(Soap.QueryCustProductUsage(cust, 1, 20, "FID", "desc").Tables[1], "FModel", "FQty"));
            Assert.Equal(1, Soap.QueryCustProductUsage(6, 1, 20, "FID", "desc").Tables[1].Rows.Count);

            // paging from page 1; an unusable sort field or direction falls back to FID
            Soap.SaveCustProductUsage(cust, "[{\"FModel\":\"A\"},{\"FModel\":\"B\"},{\"FModel\":\"C\"}]", user);
            // Sorted by model, page 2 of size 2 holds only the third row, C.
            Assert.Equal("C", Rows(Soap.QueryCustProductUsage(cust, 2, 2, "FModel", "asc").Tables[1], "FModel"));
            // With the fallback, the first page of two is A and B in id order.
            Assert.Equal("A;B", Rows(Soap.QueryCustProductUsage(cust, 1, 2, "FID;drop table t_User", "sideways").Tables[1], "FModel"));
            // An empty payload is accepted and leaves the customer with no rows, as the count
            // below shows.
            Assert.Equal("OK", Soap.SaveCustProductUsage(cust, "", user));
            Assert.Equal("0", Convert.ToString(Soap.QueryCustProductUsage(cust, 1, 20, "FID", "").Tables[0].Rows[0]["count"]));

            // HMI rows without brand or model are not kept
            Soap.SaveHMIAnalysis(user, cust.ToString(), "[{\"FBrand\":\"B\",\"FModel\":\"\"},{\"FBrand\":\"\",\"FModel\":\"M\"},{\"FBrand\":\"B2\",\"FModel\":\"M2\"}]");
            // crm_HMIAnalysis keys its rows by customer id in FID. Only the row with both brand
            // and model remains.
            Assert.Equal("B2", Rows(Sql("select FBrand from crm_HMIAnalysis where FID=@p0", cust), "FBrand"));
        }

        [Fact]
        public void CustomerFormSavesItsProductUsageWithoutASecondLogEntry()
        {
            Customer(out int user);
            // Puts the user in org 1, which the form's department fields point to.
            Sql("insert into crm_OrgStructure(FID,FParentID,FName) values(1,0,N'公司') insert into crm_OrgStructureEntry(FID,FUserID) values(1,@p0)", user);
            // FHmiData and ProductUsage ride inside the customer form JSON and are saved with the
            // new customer.
            string form = "{\"custtype\":\"1\",\"FDeptVal\":\"1\",\"FToDeptVal\":\"1\",\"companyid\":\"1\",\"number\":\"K100\",\"name\":\"新客户丙\",\"IsExact\":\"1\","
                + "\"cat_PCC\":\"32,3205,320505\",\"Sea\":\"0\",\"IsDeal\":\"0\",\"lat\":\"\",\"lng\":\"\",\"MapPalce\":\"\",\"DealerReferences\":\"\",\"address\":\"苏州路1号\","
                + "\"FHmiData\":[{\"FBrand\":\"B1\",\"FModel\":\"M9\"}],\"ProductUsage\":[{\"FModel\":\"HMI-7\",\"FQty\":\"5\",\"FRemark\":\"r\"}]}";
            // The 新增 action returns the new customer's id as a string.
            int id = Convert.ToInt32(Soap.ButtonMethod(53, "新增", user, "0", form, 1, 1));
            Assert.Equal("HMI-7,5,r", Rows(Soap.QueryCustProductUsage(id, 1, 20, "FID", "asc").Tables[1], "FModel", "FQty", "FRemark"));
            Assert.Equal("B1,M9", Rows(Sql("select FBrand,FModel from crm_HMIAnalysis where FID=@p0", id), "FBrand", "FModel"));
            // The only log row for the new customer is the 新增 entry, not an extra product-usage
            // edit.
            Assert.Equal("新增(新客户丙)", Rows(Sql("select FOperType from crm_OperationLog where FObjID=@p0", id), "FOperType"));
        }
    }
}
