/*
 * Tests the sales reports, which are scoped by the report mail org tree. SalesData builds users, a
 * report org with an admin node, customers tied to areas, goods in series, and approved and
 * unapproved orders. Each report is then called as a manager, the role-1 administrator or a plain
 * salesperson. Expected sums are traced from those orders. The last test adds leads, conversions,
 * CRM org departments, customers and work-circle visits for the lead-source and customer-dynamics
 * reports.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J39_SalesReportTests : ServiceTest
    {
        /// <summary>
        /// These fields are set by SalesData and hold the user ids passed as report users.
        /// </summary>
        int admin, manager, saler, saler2;

        /// <summary>Report org 全国 > 华东 > 苏州, 全国 > 华南; the manager runs 华东, 张三 (emp 1) sells in 苏州, 李四 (emp 2) in 华南.</summary>
        void SalesData()
        {
            admin = AddUser("admin", "管理员", "1");
            manager = AddUser("mgr", "经理", "1");
            saler = AddUser("zs", "张三", "1");
            saler2 = AddUser("ls", "李四", "1");
            // The FEmpID update maps saler to employee 1 and saler2 to employee 2 only while
            // AddUser gives saler2 the id right after saler. For example, ids 7 and 8 give 7-7+1=1
            // and 8-7+1=2.
            Sql(@"insert into t_RoleUser(FID,FUserID) values(1,@p0)
                insert into t_Emp(FID,FName) values(1,N'张三'),(2,N'李四')
                update t_User set FEmpID=FID-@p2+1 where FID in(@p2,@p3)
                insert into t_EmailOrgStructure(FID,FParentID,FName,FReportBillID) values(1,0,N'全国',3003),(2,1,N'华东',3003),(3,1,N'华南',3003),(4,2,N'苏州',3003)
                insert into t_EmailOrgStructureEntry(FID,FUserID,FIsAdmin) values(2,@p1,1),(4,@p2,0),(3,@p3,0)
                insert into t_Customer(FID,FNumber,FName) values(1,'C001',N'甲经销商'),(2,'C002',N'乙经销商')
                insert into t_SubMessage(FID,FItemClassID,FName) values(900,99,N'华东区'),(901,99,N'华南区')
                insert into t_CustNumberAndArea(FCustNumber,FAreaID) values('C001',900),('C002',901)
                insert into t_ItemClass(FID,FName) values(50,N'触摸屏'),(51,N'PLC')
                insert into t_Goods(FID,FName,FItemClassID) values(1,'HMI-7',50),(2,'PLC-X',51)
                insert into t_SEOrder(FID,FDate,FStatus,FCustID,FSalerID) values(1,'2024-05-10',2,1,1),(2,'2024-02-03',2,1,1),(3,'2024-05-20',2,2,2),(4,'2024-05-21',0,2,2)
                insert into t_SEOrderEntry(FID,FGoodsID,FQty,FAmount) values(1,1,10,1000),(2,2,5,500),(3,1,20,2000),(4,1,99,99)", admin, manager, saler, saler2);
        }

        /// <summary>
        /// Passes a report's first table to the shared Rows formatter.
        /// </summary>
        static string Rows(DataSet ds, params string[] cols) => Rows(ds.Tables[0], cols);

        [Fact]
        public void ManagerReadsTheSalesReportsOfHisRegion()
        {
            SalesData();
            // The manager's region 华东 holds only C001. May 2024 gives 1000 (order 1), and the year
            // gives 1000+500=1500 with February's order 2.
            Assert.Equal("1,C001,1000,1500", Rows(Soap.CompanySalesRanking("", "", "2024-05", manager), "FRank", "FCustNumber", "FMonthAmount", "FYearAmount"));
            // Monthly columns split C001's year into February 500 and May 1000, with a total of
            // 1500.
            Assert.Equal("华东区,甲经销商,张三,500,1000,1500", Rows(Soap.DistributorSalesSummary("", "", "", "", "2024", manager), "FAreaName", "FCustName", "FSalesperson", "FMonth2", "FMonth5", "FTotal"));
            // Rows are grouped by area and goods series. PLC-X in order 2 gives PLC 500, and HMI-7
            // in order 1 gives 触摸屏 1000.
            Assert.Equal("华东区,PLC,500;华东区,触摸屏,1000", Rows(Soap.NationalSalesStatistics("", "2024", "", manager), "FAreaName", "FSeriesName", "FTotal"));
            // The area filter lists both areas whatever the user.
            Assert.Equal("900,华东区;901,华南区", Rows(Soap.DistributorSalesSummaryFilter(), "id", "name"));
            // The manager's own node 2 comes back as the root with parentid 0, followed by its
            // child 苏州.
            Assert.Equal("2,0,华东;4,2,苏州", Rows(Soap.GetUserEmailOrgDate(manager, 3003), "id", "parentid", "title"));
        }

        [Fact]
        public void ReportsKeepToTheUsersOrgsApprovedOrdersAndFilters()
        {
            SalesData();
            // the administrator sees every region; unapproved order 4 never counts
            Assert.Equal("1,C002,2000;2,C001,1000", Rows(Soap.CompanySalesRanking("", "", "2024-05", admin), "FRank", "FCustNumber", "FMonthAmount"));
            // February holds only order 2, C001's 500.
            Assert.Equal("1,C001,500", Rows(Soap.CompanySalesRanking("", "", "2024-02", admin), "FRank", "FCustNumber", "FMonthAmount"));
            // The second argument selects report org node 3, 华南, leaving only C002.
            Assert.Equal("C002", Rows(Soap.CompanySalesRanking("", "3", "2024-05", admin), "FCustNumber"));
            // The administrator gets all four nodes of report 3003.
            Assert.Equal(4, Soap.GetUserEmailOrgDate(admin, 3003).Tables[0].Rows.Count);
            Assert.Equal(0, Soap.GetUserEmailOrgDate(admin, 3004).Tables[0].Rows.Count);   // another report's tree
            // customer / salesperson / series filters
            Assert.Equal("C002", Rows(Soap.DistributorSalesSummary("", "", "乙", "", "2024", admin), "FCustNumber"));
            Assert.Equal("C001", Rows(Soap.DistributorSalesSummary("", "", "", "张", "2024", admin), "FCustNumber"));
            // Node 华南, year 2024 and series 50 leave order 3's 2000 for 触摸屏.
            Assert.Equal("华南区,触摸屏,2000", Rows(Soap.NationalSalesStatistics("3", "2024", "50", admin), "FAreaName", "FSeriesName", "FTotal"));
            // No order falls in 2023.
            Assert.Equal(0, Soap.DistributorSalesSummary("", "", "", "", "2023", admin).Tables[0].Rows.Count);
            // a user who manages no report org gets empty reports
            Assert.Equal(0, Soap.CompanySalesRanking("", "", "2024-05", saler).Tables[0].Rows.Count);
            Assert.Equal(0, Soap.GetUserEmailOrgDate(saler, 3003).Tables[0].Rows.Count);
        }

        [Fact]
        public void LeadSourceAndCustomerDynamicsCountThePeriod()
        {
            SalesData();
            // Lead 1 is converted into customer 5 (bill 53) and contact 7 (bill 54). The manager
            // administers department 2 with saler as a member, and saler2 is in department 3.
            Sql(@"insert into crm_SaleLead(FID,FForm,FBillerDate,FBan,FCustomerID) values(1,13,'2024-03-01 10:00',0,5),(2,13,'2024-03-02',0,null),(3,14,'2024-03-31 18:00',0,null),(4,14,'2024-03-05',1,null),(5,14,'2024-04-01',0,null)
                insert into crm_TransformationLog(FSaleLeadID,FBillID,FObjID) values(1,53,5),(1,54,7)
                insert into crm_OrgStructure(FID,FParentID,FName) values(1,0,N'公司'),(2,1,N'销售部'),(3,1,N'技术部')
                insert into crm_OrgStructureEntry(FID,FUserID,FDepAdmin) values(2,@p0,1),(2,@p1,0),(3,@p2,0)
                insert into crm_Customer(FID,FName,FBillerID,FBillerDate) values(5,N'客户5',@p1,'2024-03-03'),(6,N'客户6',@p1,'2024-04-10'),(7,N'客户7',@p2,'2024-03-10')
                insert into crm_WorkCircle(FUserID,FDateTime,FVisitType,FvisitObject) values(@p1,'2024-03-04',53,5),(@p1,'2024-03-05',53,5),(@p1,'2024-03-06',56,1)", manager, saler, saler2);

            // banned lead 4 and April's lead 5 are left out; the end date counts to 23:59:59
            Assert.Equal("展会,2,1,1,1,50;网络推广,1,0,0,0,0", Rows(Soap.ClueSourceConversionAnalysisReport("2024-03-01", "2024-03-31", ""),
                "FFormName", "FLeadQty", "FConvertQty", "FCustomerQty", "FContactQty", "FConvertRate"));
            // Form 14 over March to April counts leads 3 and 5. Banned lead 4 is still left out.
            Assert.Equal("网络推广,2", Rows(Soap.ClueSourceConversionAnalysisReport("2024-03-01", "2024-04-30", "14"), "FFormName", "FLeadQty"));
            // the department admin sees his department and himself; a filter picks departments
            Assert.Equal("张三,1,2,1;经理,0,0,0", Rows(Soap.AddCustDynamicReport("2024-03-01", "2024-03-31", "", manager.ToString()), "FUserName", "FAddCustQty", "FDynamicQty", "FFollowCustQty"));
            // Department 3 holds only 李四, whose customer 7 falls in March.
            Assert.Equal("李四,1", Rows(Soap.AddCustDynamicReport("2024-03-01", "2024-03-31", "3", admin.ToString()), "FUserName", "FAddCustQty"));
            // Without a department filter the administrator gets four user rows.
            Assert.Equal(4, Soap.AddCustDynamicReport("2024-03-01", "2024-03-31", "", admin.ToString()).Tables[0].Rows.Count);
        }
    }
}
