/*
 * Checks turning sales leads into contacts of a customer. CheckedChangeSale first vets a
 * comma-separated id list: it answers IsContact when the leads' company matches an existing
 * customer, OK when none does, or a refusal. SaleToContact then makes one contact per lead and
 * marks each lead with the customer id. TransformationSaleLead instead builds a new customer and
 * contact from one merged form.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J17_LeadConversionTests : CustomerRecordsTest
    {
        [Fact]
        public void LeadsOfAnExistingCustomerCompanyBecomeItsContacts()
        {
            int c = NewCustomer("某公司", Other);
            Sql("update crm_Customer set FToDeptID=5 where FID=@p0", c);   // set by the generic customer form
            int l1 = NewLead("王五", "某公司", Owner, "13700000000"), l2 = NewLead("赵六", "某公司", Owner);
            string ids = l1 + "," + l2;
            Assert.Equal("IsContact", Soap.CheckedChangeSale(ids));
            Assert.Equal(new[] { "1", "1" }, Col(Soap.GetChangeSaleData(ids).Tables[0], "IsChange"));
            // The contact takes the customer's id and owner, records the converting user as
            // biller, and keeps the lead id and mobile.
            Assert.Equal("OK", Soap.SaleToContact(ids, Owner.ToString()));

            var contacts = Sql("select FName,FID,FToUser,FBillerID,FSaleLeadID,FMobilePhone from crm_CustContact order by FEntryID");
            Assert.Equal(new object[] { "王五", c, Other, Owner, l1, "13700000000" }, contacts.Rows[0].ItemArray);
            Assert.Equal("赵六", contacts.Rows[1]["FName"]);
            Assert.Equal(new[] { c.ToString(), c.ToString() }, Col(Sql("select FCustomerID from crm_SaleLead"), "FCustomerID"));
            // One transformation log row is written per converted lead.
            Assert.Equal(2, Convert.ToInt32(Cell("select count(1) from crm_TransformationLog where FBillID=54")));
            Assert.Equal("转换(王五)", Cell("select FOperType from crm_OperationLog where FBillID=56 and FObjID=@p0", l1));
            // Once converted, the same leads are refused, whether given as a list or singly.
            Assert.Equal("含有被已转换线索，请重新选择", (string)Json(Api.CheckedChangeSale(ids))["Result"]);
            Assert.Equal("线索已转换，不允许再次转换！", Soap.CheckedChangeSale(l1.ToString()));
        }

        [Fact]
        public void LeadOfACustomerMadeWithTheCustomerFormBecomesItsContact()
        {
            int c = NewCustomer("某公司", Other), l = NewLead("王五", "某公司", Owner);
            Assert.Equal("IsContact", Soap.CheckedChangeSale(l.ToString()));
            Assert.Equal("OK", Soap.SaleToContact(l.ToString(), Owner.ToString()));
            // The contact copies the customer's FID, FToDeptID, FDeptID and FCompanyID as stored.
            Assert.Equal(Sql("select FID,FToDeptID,FDeptID,FCompanyID from crm_Customer").Rows[0].ItemArray, Sql("select FID,FToDeptID,FDeptID,FCompanyID from crm_CustContact").Rows[0].ItemArray);
        }

        [Fact]
        public void OnlyUnconvertedLeadsOfOneCompanyMayBeConverted()
        {
            int a = NewLead("王五", "甲公司", Owner), b = NewLead("赵六", "乙公司", Owner);
            // Leads of different companies are refused together, while a single lead with no
            // matching customer answers OK.
            Assert.Equal("请选择相同公司的销售线索进行统一转换", Soap.CheckedChangeSale(a + "," + b));
            Assert.Equal("OK", Soap.CheckedChangeSale(a.ToString()));
            Sql("update crm_SaleLead set FBan=1 where FID=@p0", b);
            Assert.Equal("数据已作废，不允许业务操作！", Soap.CheckedChangeSale(b.ToString()));
            Assert.Equal("数据异常，请重新选择", (string)Json(Api.CheckedChangeSale(""))["Result"]);
        }

        [Fact]
        public void LegacyConversionMakesCustomerAndContactFromTheForm()
        {
            int l = NewLead("王五", "某公司", Owner);
            var data = JObject.Parse(CustData("某公司"));
            // The contact fields carry the contact_ prefix and are merged into the customer form.
            data.Merge(JObject.Parse(Obj("OrgGroup,contact_name,contact_sex,contact_post,contact_cat_PCC,contact_dept,contact_node,contact_mobile,contact_phone,contact_email,contact_address,contact_Postal", "1", "王五", "1", "经理")));
            Assert.Equal("无此数据的操作权限！", Soap.TransformationSaleLead(data.ToString(), Other, l));
            // On success the call returns the new customer id as an object; when refused it
            // returns a message string.
            int id = (int)Soap.TransformationSaleLead(data.ToString(), Owner, l);
            Assert.Equal("某公司", Cell("select FName from t_Item where FID=@p0 and FBillID=16", id));
            Assert.Equal(new object[] { "某公司", Owner, l }, Sql("select FName,FToUser,FSaleLead from crm_Customer where FID=@p0", id).Rows[0].ItemArray);
            // The contact holds the new customer id in FID, with the converting user as owner.
            Assert.Equal("经理", Cell("select FPost from crm_CustContact where FID=@p0 and FToUser=@p1", id, Owner));
        }
    }
}
