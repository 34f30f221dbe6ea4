/*
 * Tests reading key-account cards. KeyAccounts sets up a boss over the manager in the CRM org, a
 * card managed by the manager, a deleted card and the card's sub-records. QuerytableSelect pages a
 * list or sub-table by name, Querychannelrecord answers single lookups and rights checks, and
 * other calls return ranks, directors and the structure tree. Visibility follows the card's
 * manager, his org superiors, team members and the key-account department.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J41_KeyAccountReadTests : ServiceTest
    {
        /// <summary>
        /// These are set by KeyAccounts. Stranger has no link to any card until a test adds one.
        /// </summary>
        int boss, manager, member, stranger;

        /// <summary>Key account 1 (manager: manager, member with edit rights on 基本信息), a deleted key account 2, and its sub-records.</summary>
        void KeyAccounts()
        {
            boss = AddUser("boss", "部长", "1"); manager = AddUser("mgr", "经理", "1"); member = AddUser("m", "成员", "1"); stranger = AddUser("s", "路人", "1");
            // Card 2 has status 2, meaning deleted. Follow F2 is also status 2 and must stay
            // hidden. The member holds 修改 on group g1, whose panel is the 全部 root.
            Sql(@"insert into crm_OrgStructure(FID,FParentID,FName) values(1,0,N'公司'),(2,1,N'销售部')
                insert into crm_OrgStructureEntry(FID,FUserID) values(1,@p0),(2,@p1)
                insert into crm_bigcustomer_info(FCustomerID,uuid,uuid_show,name,levels,manager,manager_name,createuser,createtime) values(1,'U1','苏州-A-大客户-1',N'样例客户集团','A',@p1,N'经理',@p0,'2024-01-01')
                insert into crm_bigcustomer_info(FCustomerID,uuid,name,levels,manager,status,createtime) values(2,'U2',N'已删除集团','B',@p1,2,'2024-02-01')
                insert into crm_bigcustomer_StruGrid(uuid,groups,title,levels,panel) values('62213FF6-9743-4DEF-B10A-CA8D7057B7F8','all',N'全部',0,''),('g1','info',N'基本信息',1,'62213FF6-9743-4DEF-B10A-CA8D7057B7F8')
                insert into crm_bigcustomer_Strupeople(FCustomerID,usercode,username,haverole,powers,createtime) values(1,@p2,N'成员','g1',N'修改','2024-01-02')
                insert into crm_BigCustomerBasic_Rank(FBigCustomerID,FBrand,FProportion) values(1,N'三菱',30),(1,N'西门子',60)
                insert into crm_bigcustomer_channel_record(FCustomerID,name,found_time) values(1,N'渠道甲','2020-06-01')
                insert into crm_bigcustomer_follow(uuid,FCustomerID,follow,status) values('F1',1,N'跟进一',0),('F2',1,N'已删',2)
                insert into crm_BigCustomer_WOT_Director(FCustomerID,name,StartTime) values(1,N'赵六','2024-01-01'),(1,N'钱七','2024-05-01')
                insert into crm_bigcustomer_complaintdetail(FCustomerID,title) values(1,N'质量'),(1,N'质量'),(1,N'交期')", boss, manager, member);
        }

        [Fact]
        public void SalesmanOpensAKeyAccountCardAndItsRecords()
        {
            KeyAccounts();
            // The keyword 样例 matches card 1, and the member sees it as a team member. Table 1
            // holds the total count.
            var list = Soap.QuerytableSelect(0, "bigCusTable", "{\"status\":\"\",\"keyword\":\"样例\",\"likekey\":\"\"}", 1, 20, member);
            Assert.Equal("1,样例客户集团", Rows(list.Tables[0], "FCustomerID", "name"));
            Assert.Equal("1", Convert.ToString(list.Tables[1].Rows[0][0]));
            Assert.Equal("样例客户集团,经理", Rows(Soap.QueryOneBigCustomer(1).Tables[0], "name", "manager_name"));
            // Brands rank by share: 西门子 60 becomes TOP1 and 三菱 30 TOP2.
            Assert.Equal("TOP1,西门子;TOP2,三菱", Rows(Soap.QueryOneBigCustomer_rank(1).Tables[0], "id_show", "FBrand"));
            Assert.Equal("渠道甲,2020-06-01", Rows(Soap.Querychannelrecord(1, "form1", "", member).Tables[0], "name", "found_time"));
            Assert.Equal("跟进一", Rows(Soap.QuerytableSelect(1, "followtable", "", 1, 20, member).Tables[0], "follow"));
            // Looks up one follow record by its uuid.
            Assert.Equal("跟进一", Rows(Soap.Querychannelrecord(1, "gjjlbyid", "F1", member).Tables[0], "follow"));
            // Directors are numbered from the latest start date: 钱七 (May) is 1 and 赵六 (January) is
            // 2.
            Assert.Equal("1,钱七;2,赵六", Rows(Soap.QueryWOTDirector(1).Tables[0], "number", "name"));
            // Complaints are counted per title: 质量 twice and 交期 once.
            Assert.Equal("交期,1;质量,2", Rows(Soap.QuerytableSelect(1, "ksxxhz", "", 1, 20, member).Tables[0], "title", "num"));
            // The structure starts with the card's name, followed by four fixed branches.
            Assert.Equal("样例客户集团,内部人员架构,外部客户,外部供应商,子集团架构", string.Join(",", Soap.QueryStructure2(1).Tables[0].Rows.Cast<DataRow>().Select(r => r["name"])));
        }

        [Fact]
        public void ServiceOrdersSalesOrdersAndRolePeopleAreThoseOfTheOpenedCard()
        {
            KeyAccounts();
            // Card 3 has no customer id tying it to crm_Customer 500. Only the shared name 甲集团
            // links them, and likewise for entry E2's terminal customer.
            Sql(@"insert into crm_bigcustomer_info(FCustomerID,uuid,name,manager,createtime) values(3,'U3',N'甲集团',@p0,'2024-03-01')
                insert into crm_Customer(FID,FNumber,FName) values(97257,'C0',N'样例客户集团'),(500,'C5',N'甲集团')
                insert into crm_WorkServiceReq(FServiceNo,FReqCustID,FSubmitDate,FServiceStatus) values('W1',97257,'2024-01-01',1),('W3',500,'2024-02-01',9)
                insert into t_SEOrder(FID,FDate,FStatus) values(1,getdate(),2)
                insert into t_SEOrderEntry(FID,FUUID,FGoodsID,FQty) values(1,'E1',1,5),(1,'E2',2,7)
                insert into t_SEOrderEntryOrderType(FID,FEntryUUID,FEntryTerminalCust) values(1,'E1',N'样例客户集团'),(1,'E2',N'甲集团')", manager);
            // Only 甲集团's W3 is listed. 样例客户集团's W1 is not, and service status 9 does not hide W3.
            Assert.Equal("W3", Rows(Soap.QuerytableSelect(3, "xcfwgdjlfaetable", "", 1, 20, manager).Tables[0], "FServiceNo"));
            // Order 1 is dated now, so the month is the current one. Only entry E2 (qty 7) belongs
            // to 甲集团. The replace removes the money scale from the sum text.
            Assert.Equal(DateTime.Now.Month + ",7", Rows(Soap.QuerytableSelect(3, "ddjltable", "", 1, 20, manager).Tables[0], "months", "sums").Replace(".0000", ""));
            var people = Soap.QuerytableSelect(1, "strurolepeople", "", 1, 20, manager);
            // The count table must agree with the number of rows returned.
            Assert.Equal(people.Tables[0].Rows.Count, Convert.ToInt32(people.Tables[1].Rows[0][0]));
        }

        [Fact]
        public void KeyAccountListAndRightsFollowManagerTeamAndOrg()
        {
            KeyAccounts();
            // Empty status means deleted cards are left out.
            string all = "{\"status\":\"\",\"keyword\":\"\",\"likekey\":\"\"}";
            // manager, his superior in the org and the card's team members see the card; others don't; deleted cards only on request
            Assert.Equal(1, Soap.QuerytableSelect(0, "bigCusTable", all, 1, 20, manager).Tables[0].Rows.Count);
            Assert.Equal(1, Soap.QuerytableSelect(0, "bigCusTable", all, 1, 20, boss).Tables[0].Rows.Count);
            Assert.Equal(0, Soap.QuerytableSelect(0, "bigCusTable", all, 1, 20, stranger).Tables[0].Rows.Count);
            Assert.Equal("已删除集团", Rows(Soap.QuerytableSelect(0, "bigCusTable", "{\"status\":\"2\",\"keyword\":\"\",\"likekey\":\"\"}", 1, 20, manager).Tables[0], "name"));
            // Stranger gets flag 0 from the select-rights check. After joining the department
            // below he gets 1.
            Assert.Equal("0", Rows(Soap.Querychannelrecord(0, "checkBigselectroles", "", stranger).Tables[0], "flags"));
            // the key-account department sees every card
            Sql("insert into crm_OrgStructure(FID,FParentID,FNumber,FName) values(9,0,'W-8800-8802',N'大客户部') insert into crm_OrgStructureEntry(FID,FUserID) values(9,@p0)", stranger);
            Assert.Equal(1, Soap.QuerytableSelect(0, "bigCusTable", "", 1, 20, stranger).Tables[0].Rows.Count);
            Assert.Equal("1", Rows(Soap.Querychannelrecord(0, "checkBigselectroles", "", stranger).Tables[0], "flags"));
            // edit rights per panel: the manager everything, the member 基本信息
            Assert.Equal("all", Rows(Soap.Querychannelrecord(1, "checkroles", "info", manager).Tables[0], "groups"));
            // The member's rights reach only his own group, info.
            Assert.Equal("info", Rows(Soap.Querychannelrecord(1, "checkroles", "info", member).Tables[0], "groups"));
            // Stranger has no rights on card 1, so the group comes back empty.
            Assert.Equal("", Rows(Soap.Querychannelrecord(1, "checkroles", "info", stranger).Tables[0], "groups"));
            // deleted sub-records are hidden; an unknown sub-table gives nothing
            Assert.Equal("1", Convert.ToString(Soap.QuerytableSelect(1, "followtable", "", 1, 20, member).Tables[0].Rows.Count));
            // Unknown sub-table names return null rather than an empty DataSet.
            Assert.Null(Soap.QuerytableSelect(1, "nosuchtable", "", 1, 20, member));
            Assert.Null(Soap.Querychannelbrand(1, "nosuchtable"));
        }
    }
}
