/*
 * Tests the data side of the scheduled report mail by calling BLL_CRMPublic directly.
 * GetAutoEmailData returns the recipients of each started mail task in one table and the sent-mail
 * records in a second. AutoEmail_Record adds a sent record, and AutoEmail_Fail writes one failure
 * row per recipient. The org-setting queries read the report's mail org tree, either fixed levels
 * of the whole tree or the net below the user's admin node.
 */
using System;
using System.Data;
using System.Linq;
using DorveLio.BLL;
using Xunit;

namespace DorveLio.Tests
{
    /// <summary>The report-mail data of BLL_CRMPublic, called as the scheduled mail sender calls the library (no service reaches it).</summary>
    public class J39_ReportMailTests : ServiceTest
    {
        /// <summary>
        /// The test class holds one library instance, with no service layer in between.
        /// </summary>
        readonly BLL_CRMPublic mailer = new BLL_CRMPublic();

        [Fact]
        public void MailSenderReadsItsTasksAndRecordsWhatItSent()
        {
            // AddUser returns the new user's id. Those ids feed the @p0 and @p1 parameters below.
            int a = AddUser("a", "甲", "1", email: "a@x.com"), b = AddUser("b", "乙", "1", email: "b@x.com");
            // Task 2 has FIsStart 0, so its recipient row for user a must not appear among the
            // tasks.
            Sql(@"insert into t_SetSendEmail(FID,FName,FIsStart,FReportBillID) values(1,N'销售日报',1,3003)
                insert into t_SetSendEmail(FID,FName,FIsStart,FReportBillID) values(2,N'停用',0,3003)
                insert into t_SetSendEmailUser(FID,FUserID,FUserEmail) values(1,@p0,'a@x.com')
                insert into t_SetSendEmailUser(FID,FUserID,FUserEmail) values(1,@p1,'b@x.com')
                insert into t_SetSendEmailUser(FID,FUserID,FUserEmail) values(2,@p0,'a@x.com')", a, b);

            var tasks = mailer.GetAutoEmailData();
            Assert.Equal($"1,销售日报,{a},a@x.com;1,销售日报,{b},b@x.com", Rows(tasks.Tables[0], "FID", "FName", "FUserID", "FUserEmail"));
            // No mail has been recorded yet, so the record table starts empty.
            Assert.Equal(0, tasks.Tables[1].Rows.Count);

            // Two sends of task 1 on consecutive days. The second must come first in the records
            // table.
            mailer.AutoEmail_Record(1, new DateTime(2024, 5, 1, 8, 0, 0), "销售日报 2024-05-01");
            mailer.AutoEmail_Record(1, new DateTime(2024, 5, 2, 8, 0, 0), "销售日报 2024-05-02");
            // A failed send is kept apart from the send records and names the recipient, address
            // and error text.
            mailer.AutoEmail_Fail(1, b, "mailbox unavailable", "b@x.com", "销售日报 2024-05-02");
            // newest record of each task first
            Assert.Equal("1,2024-05-02 08:00,销售日报 2024-05-02;1,2024-05-01 08:00,销售日报 2024-05-01",
                string.Join(";", mailer.GetAutoEmailData().Tables[1].Rows.Cast<DataRow>().Select(r => r["FEmailID"] + "," + ((DateTime)r["FDate"]).ToString("yyyy-MM-dd HH:mm") + "," + r["FEmailTitle"])));
            Assert.Equal($"1,{b},b@x.com,mailbox unavailable", Rows(Sql("select * from t_SendEmailLog"), "FSendEmailID", "FUserID", "FUserEmail", "FMsg"));
        }

        [Fact]
        public void MailOrgSettingsListTheLevelsAReportGoesTo()
        {
            // The first user administers node 2, 华东. The second only belongs to node 3 without
            // FIsAdmin, which gives him no net.
            int admin = AddUser("hd", "华东经理", "1"), other = AddUser("o", "无", "1");
            // The report-3003 tree is five levels deep (全国 > 华东 > 苏州 > 吴中 > 一组), and node 6 is a
            // separate root for report 3004.
            Sql(@"insert into t_EmailOrgStructure(FID,FParentID,FName,FReportBillID) values(1,0,N'全国',3003)
                insert into t_EmailOrgStructure(FID,FParentID,FName,FReportBillID) values(2,1,N'华东',3003)
                insert into t_EmailOrgStructure(FID,FParentID,FName,FReportBillID) values(3,2,N'苏州',3003)
                insert into t_EmailOrgStructure(FID,FParentID,FName,FReportBillID) values(4,3,N'吴中',3003)
                insert into t_EmailOrgStructure(FID,FParentID,FName,FReportBillID) values(5,4,N'一组',3003)
                insert into t_EmailOrgStructure(FID,FParentID,FName,FReportBillID) values(6,0,N'别的报表',3004)
                insert into t_EmailOrgStructureEntry(FID,FUserID,FIsAdmin) values(2,@p0,1)
                insert into t_EmailOrgStructureEntry(FID,FUserID,FIsAdmin) values(3,@p1,0)", admin, other);

            // top level and third level of the report's org net
            Assert.Equal("1,全国;3,苏州", Rows(mailer.GetSendEmailOrgSetting(admin, 3003), "FID", "FName"));
            // The report id limits the result to that report's own tree.
            Assert.Equal("6,别的报表", Rows(mailer.GetSendEmailOrgSetting(admin, 3004), "FID", "FName"));
            // the admin's own net, three levels deep, numbered with the path of names
            Assert.Equal("2,1.华东;3,2.华东|苏州;4,3.华东|苏州|吴中", Rows(mailer.GetSendEmailOrgSettingHD(admin, 3003), "FID", "FName"));
            // Membership without admin rights returns an empty table.
            Assert.Equal(0, mailer.GetSendEmailOrgSettingHD(other, 3003).Rows.Count);
        }
    }
}
