using System;
using System.Data;
using System.Linq;
using DorveLio.Module;
using Xunit;

namespace DorveLio.Tests
{
    public class J10_PostTests : FeedTest
    {
        [Fact]
        public void StaffPostVisitRecordsWithImagesAttachmentsMentionsAndLocation()
        {
            // 李四 may post to the whole company (0) or to his own unit 销售部 (2).
            Assert.Equal("全公司,0,销售部,2", string.Join(",", Soap.QueryOpenType(Li).Tables[0].Rows.Cast<DataRow>().SelectMany(r => r.ItemArray)));
            Assert.Equal("[{\"FName\":\"全公司\",\"FID\":0},{\"FName\":\"销售部\",\"FID\":2}]", Json(Api.QueryOpenType(Li))["Result"].ToString(Newtonsoft.Json.Formatting.None));

            // Positional: openType 2, type 1, bill 53, the customer, two images, and mentions of
            // 李四 and 王五.
            int visit = Post(Zhang, "拜访客户，沟通新项目", 2, 1, 53, Customer, "https://x/file/a.jpg,https://x/file/b.jpg", Li + "," + Wang);
            var row = Sql("select * from crm_WorkCircle where FID=@p0", visit).Rows[0];
            Assert.Equal(new object[] { Zhang, "微信小程序", 2, 1, 53, Customer, "120.58", "31.30", "苏州工业园区" },
                new[] { "FUserID", "FFromPort", "FOpenType", "FType", "FVisitType", "FvisitObject", "FLongitude", "FLatitude", "FAddress" }.Select(c => row[c]));
            Assert.Equal(2, Convert.ToInt32(Sql("select count(1) from crm_ImagePath where FWorkCircleID=@p0", visit).Rows[0][0]));
            // Each mentioned user gets one "@" message.
            Assert.Equal(new[] { Li, Wang }, Sql("select FUserID from crm_Message where FWorkCircleID=@p0 and FMessageType='@' order by FUserID", visit).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
            // An activity against a customer stamps FLastFollowUpDate and logs the customer's
            // name.
            Assert.NotEqual(DBNull.Value, Sql("select FLastFollowUpDate from crm_Customer").Rows[0][0]);
            Assert.Equal("新增活动记录(杭州示例网络科技有限公司)", Sql("select FOperType from crm_OperationLog where FBillID=53 and FObjID=1001").Rows[0][0]);

            var file = new crm_EnclosurePath { FFileName = "报价.pdf", FFileIcon = "pdf", FUrl = "/file/q.pdf", FFileSize = "12KB" };
            Assert.Equal("OK", Soap.ReleaseWorkCircle(Li, "电话沟通线索", "", new[] { file }, "", "浏览器", 0, 2, 56, Lead, null, null, "插入位置", null, null));
            Assert.Equal("报价.pdf", Sql("select FFileName from crm_EnclosurePath").Rows[0][0]);
            // This post's FAddress stays NULL.
            Assert.Equal(DBNull.Value, Sql("select FAddress from crm_WorkCircle where FUserID=@p0", Li).Rows[0][0]);
            Assert.NotEqual(DBNull.Value, Sql("select FLastFollowUpDate from crm_SaleLead").Rows[0][0]);

            // field staff: 客户 means bill 53, anything else a lead (56); always type 3 (外勤)
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"ok\"}", Api.FieldPersonnel("到访", "https://x/file/c.jpg", "120.58", "31.30", "苏州", Wang.ToString(), "1", "客户", "1001"));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"ok\"}", Api.FieldPersonnel("回访", "", "120.58", "31.30", "苏州", Wang.ToString(), "1", "线索", "3001"));
            // Both field posts are type 3: the first against bill 53, the second against bill 56.
            Assert.Equal(new object[] { 3, 53, 3, 56 }, Sql("select FType,FVisitType from crm_WorkCircle where FUserID=@p0 order by FID", Wang).Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }

        [Fact]
        public void FlaggedTextIsRefusedAndWorkOrderRecordsNeedAServicePlan()
        {
            Assert.Equal("{\"Code\":\"showMessage\",\"Result\":\"含有违法违规内容\"}", Api.WriteDynamic("周末一起赌博", "", null, null, null, "0", Zhang.ToString(), Li.ToString(), 0, 0, 0, 0, null, null));
            Assert.Equal("含有违法违规内容", Soap.ReleaseWorkCircle(Zhang, "出售枪支", "", new crm_EnclosurePath[0], "", "浏览器", 0, 1, 53, Customer, null, null, null, null, null));
            // Flagged text stores no post and no message, and leaves the customer's follow-up date
            // unset.
            Assert.Equal(0, Convert.ToInt32(Sql("select (select count(1) from crm_WorkCircle)+(select count(1) from crm_Message)").Rows[0][0]));
            Assert.Equal(DBNull.Value, Sql("select FLastFollowUpDate from crm_Customer").Rows[0][0]);

            Sql("insert into crm_WorkServiceReq(FID,FServiceNo,FServiceCustID) values(7,'FW001',1001) select 1");
            // Service request 7 has no service plan yet, so the record is refused.
            Assert.Equal("请先添加服务计划", Soap.ReleaseWorkCircle(Wang, "现场调试", "", new crm_EnclosurePath[0], "", "浏览器", 0, 3, 63, 7, null, null, null, null, null));
            Sql("insert into crm_WorkServicePlan(FEntryID,FWorkServiceID) values(1,7) insert into crm_WorkServicePlan_Entry(FPlanID,FTechUserID) values(1,@p0) select 1", Wang);
            // Once a plan entry names 王五 as the technician, the same record goes through and is
            // logged under the service number.
            Assert.Equal("OK", Soap.ReleaseWorkCircle(Wang, "现场调试", "", new crm_EnclosurePath[0], "", "浏览器", 0, 3, 63, 7, null, null, null, null, null));
            Assert.Equal("新增活动记录(FW001)", Sql("select FOperType from crm_OperationLog where FBillID=63").Rows[0][0]);
        }

        [Fact]
        public void WithWeChatUnreachableTextGoesUnchecked()
        {
            WeChat.Stop();
            // The finally block restarts the WeChat stub, so the tests that follow still have the
            // text check.
            try
            {
                // With WeChat unreachable, the check answers an empty ok. Both the post and the
                // comment are then stored unchecked.
                Assert.Equal("{\"Code\":\"ok\",\"Result\":\"\"}", Api.TextSecCheck("周末一起赌博"));
                int post = Post(Zhang, "周末一起赌博");
                Assert.Equal("OK", Soap.Comment(post, Li, "出售枪支", 0, 0, "评论"));
                Assert.Equal("出售枪支", Sql("select FContent from crm_WorkCircleComment").Rows[0][0]);
            }
            finally { WeChat.Start(System.Configuration.ConfigurationManager.AppSettings["WxApiUrl"]); }
        }
    }
}
