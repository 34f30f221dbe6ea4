/*
 * Checks the work-circle feed, where users post through the mini program and browse through
 * QueryWorkCircle filters. FeedTest builds the company for each test, and Post writes a post and
 * returns its id. The tests then read the feed by filter, paging and search, and through the Api
 * as nested JSON. As used here, QueryWorkCircle takes the viewer, page, filter, another user's id,
 * search JSON, post type, visit kind, visited object and page size. Its first table holds posts,
 * the fourth images, the fifth replies and the eighth the total count.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveLio.Tests
{
    /// <summary>
    /// The feed tests' company (J09-J13): 张三 and 李四 in 销售部 (org unit 2), 王五 in 技术部 (3); customer 1001, its contact
    /// 2001 and lead 3001 belong to 张三.
    /// </summary>
    public abstract class FeedTest : ServiceTest
    {
        protected readonly int Zhang, Li, Wang;
        protected const int Customer = 1001, Contact = 2001, Lead = 3001;

        protected FeedTest()
        {
            Zhang = AddUser("zhang", "张三", "1");
            Li = AddUser("li", "李四", "1");
            Wang = AddUser("wang", "王五", "1");
            // Ids are given explicitly here so that the constants above match the rows.
            Sql(@"insert into crm_OrgStructure(FID,FParentID,FName) values(1,0,'总公司'),(2,1,'销售部'),(3,1,'技术部')
                insert into crm_OrgStructureEntry(FID,FUserID) values(2,@p0),(2,@p1),(3,@p2)
                insert into crm_Customer(FID,FNumber,FName,FToUser,FToDeptID,FGetStatus) values(1001,'C001','杭州示例网络科技有限公司',@p0,2,1)
                insert into crm_CustContact(FEntryID,FID,FNumber,FName,FToUser) values(2001,1001,'L001','赵联系',@p0)
                insert into crm_SaleLead(FID,FNumber,FName,FToUser,FGetStatus) values(3001,'X001','钱线索',@p0,1)
                select 1", Zhang, Li, Wang);
        }

        /// <summary>Posts through the mini program (WriteDynamic); returns the new post's id.</summary>
        protected int Post(int user, string text, int openType = 0, int type = 0, int visitType = 0, int visitObject = 0, string images = "", string at = "")
        {
            // Every post is written at the same fixed location, and the Api must answer ok before
            // the id is read.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"ok\"}", Api.WriteDynamic(text, images, "120.58", "31.30", "苏州工业园区", "0", user.ToString(), at,
                openType, type, visitType, visitObject, null, null));
            // Takes the highest post id as the new one, which holds while posts are added one at a
            // time.
            return Convert.ToInt32(Sql("select max(FID) from crm_WorkCircle").Rows[0][0]);
        }

        protected static int[] Ids(DataTable t) => t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["FID"])).ToArray();

        /// <summary>The JSON array a CRMApi answer carries as a string in Result.</summary>
        protected static JArray Posts(string answer) => JArray.Parse((string)Json(answer)["Result"]);
    }

    public class J09_FeedTests : FeedTest
    {
        [Fact]
        public void ColleaguesBrowseTheFeedPageBySearchAndOpenOnePost()
        {
            int visit = Post(Zhang, "拜访客户，沟通新项目", type: 1, visitType: 53, visitObject: Customer, images: "https://x/file/a.jpg");
            int deptOnly = Post(Li, "销售部内部通知", openType: 2);
            int report = Post(Wang, "技术部周报");
            // A top-level comment, with no parent and no replied user.
            Assert.Equal("OK", Soap.Comment(visit, Li, "赞", 0, 0, "评论"));
            int comment = Convert.ToInt32(Sql("select max(FID) from crm_WorkCircleComment").Rows[0][0]);
            // A reply points at the comment's id and at 李四 as the user replied to.
            Assert.Equal("OK", Soap.Comment(visit, Zhang, "谢谢", comment, Li, "回复"));
            Assert.Equal("AddOK", Soap.Fabulous(visit, Wang));

            // 王五 of 技术部 doesn't see the 销售部-only post; newest first, one a page, the count in the last table
            var page1 = Soap.QueryWorkCircle(Wang, 1, "全部", 0, null, 0, 0, 0, 1);
            Assert.Equal(new[] { report }, Ids(page1.Tables[0]));
            // The eighth table counts all the posts 王五 may see, two, not just one page.
            Assert.Equal(2, Convert.ToInt32(page1.Tables[7].Rows[0][0]));
            Assert.Equal(new[] { visit }, Ids(Soap.QueryWorkCircle(Wang, 2, "全部", 0, null, 0, 0, 0, 1).Tables[0]));
            // 李四 is in 销售部 and sees all three posts, newest first.
            Assert.Equal(new[] { report, deptOnly, visit }, Ids(Soap.QueryWorkCircle(Li, 1, "全部", 0).Tables[0]));

            // An in condition with an empty keyword leaves the results as they are.
            var found = Soap.QueryWorkCircle(Zhang, 1, "全部", 0, "[{\"Field\":\"FContent\",\"Compare\":\"包含\",\"KeyWord\":\"客户\"},{\"Field\":\"FID\",\"Compare\":\"in\",\"KeyWord\":\"\"}]");
            var row = found.Tables[0].Rows.Cast<DataRow>().Single();
            // Type 1 reads as 客户拜访. FVisitName is the visited customer and FDeptName the poster's
            // unit, and IsDelete is 1 because 张三 views his own post.
            Assert.Equal(new object[] { visit, "客户拜访", "杭州示例网络科技有限公司", "销售部", 1 },
                new[] { row["FID"], row["FTypeName"], row["FVisitName"], row["FDeptName"], row["IsDelete"] });
            Assert.Equal("李四", found.Tables[4].Rows[0]["FReplyUserName"]);
            Assert.Equal("https://x/file/a.jpg", found.Tables[3].Rows[0]["FUrl"]);

            // mini program: my posts with their images; one post with comments, replies and likes
            var mine = Posts(Api.GetDynamicList(1, Zhang, "我的发布"));
            Assert.Equal("https://x/file/a.jpg", (string)mine.Single()["ImagePaths"][0]["FUrl"]);
            // 单条 with FID returns that post, its comments with their replies nested, and its
            // likes.
            var one = Posts(Api.GetDynamicList(1, Zhang, "单条", FID: visit)).Single();
            Assert.Equal("谢谢", (string)one["Comment"][0]["Reply"][0]["FContent"]);
            Assert.Equal(Wang, (int)one["Likes"][0]["FUserID"]);
            // The Api's single-post call gives the same nesting to another viewer.
            var same = JArray.Parse((string)Json(Api.QueryOneWorkCircle(visit, Li))["Result"]).Single();
            Assert.Equal(new[] { "赞", "谢谢" }, new[] { (string)same["Comment"][0]["FContent"], (string)same["Comment"][0]["Reply"][0]["FContent"] });
            Assert.Equal(visit, Ids(Soap.QueryOneWorkCircle(visit, Li).Tables[0]).Single());
        }

        [Fact]
        public void FeedFiltersFollowFavouritesOthersAndActivityRecords()
        {
            // A field visit of type 3 that mentions 李四.
            int visit = Post(Zhang, "外勤拜访", type: 3, visitType: 53, visitObject: Customer, at: Li.ToString());
            int leadCall = Post(Zhang, "线索电话", type: 2, visitType: 56, visitObject: Lead);
            int chat = Post(Zhang, "闲聊");
            int other = Post(Wang, "王五的动态");
            // A direct follow row is enough for 我的关注.
            Sql("insert into crm_Follow(FUserID,FollowUserID) values(@p0,@p1)", Li, Wang);
            Assert.Equal(1, Soap.Collection(chat, Li, "Add"));

            Assert.Equal(new[] { other }, Ids(Soap.QueryWorkCircle(Li, 1, "我的关注", 0).Tables[0]));
            Assert.Equal(new[] { chat }, Ids(Soap.QueryWorkCircle(Li, 1, "我的收藏", 0).Tables[0]));
            Assert.Equal(new[] { visit }, Ids(Soap.QueryWorkCircle(Li, 1, "@", 0).Tables[0]));
            // Ta@ with 张三 returns his post that mentions 李四.
            Assert.Equal(new[] { visit }, Ids(Soap.QueryWorkCircle(Li, 1, "Ta@", Zhang).Tables[0]));
            // Ta的 lists all of 张三's posts, newest first.
            Assert.Equal(new[] { chat, leadCall, visit }, Ids(Soap.QueryWorkCircle(Li, 1, "Ta的", Zhang).Tables[0]));
            // field visits and activity records only of objects the user may see: the owner 张三, not 李四
            Assert.Equal(new[] { visit }, Ids(Soap.QueryWorkCircle(Zhang, 1, "外勤", 0).Tables[0]));
            Assert.Empty(Soap.QueryWorkCircle(Li, 1, "外勤", 0).Tables[0].Rows);
            // Activity records are the type 2 and 3 posts; the plain chat post is left out.
            Assert.Equal(new[] { leadCall, visit }, Ids(Soap.QueryWorkCircle(Zhang, 1, "活动记录", 0).Tables[0]));
            // Visit kind 56 and the lead narrow the records to the lead call.
            Assert.Equal(new[] { leadCall }, Ids(Soap.QueryWorkCircle(Zhang, 1, "活动记录", 0, null, 0, 56, Lead).Tables[0]));
            Assert.Equal(new[] { visit }, Ids(Soap.QueryWorkCircle(Li, 1, "活动记录", 0, null, 3, 53, Customer).Tables[0]));

            // An unknown filter gives no tables at all, and the Api gives an empty array.
            Assert.Empty(Soap.QueryWorkCircle(Li, 1, "朋友圈", 0).Tables);
            Assert.Equal("[]", (string)Json(Api.GetDynamicList(1, Li, "朋友圈"))["Result"]);
        }

        [Fact]
        public void FieldVisitToACustomerItsOwnerMadeWithTheCustomerFormIsInHisFieldList()
        {
            // Creates the customer through the customer form, with 张三 as the operating user.
            Assert.Equal("OK", Soap.OperationOneCustomer("新增", CustomerRecordsTest.CustData("苏州客户"), 0, Zhang, "customer"));
            int visit = Post(Zhang, "外勤拜访", type: 3, visitType: 53, visitObject: Convert.ToInt32(Sql("select max(FID) from crm_Customer").Rows[0][0]));
            // The field list names the visit's customer, so a customer made this way counts as
            // visible to its owner.
            var row = Soap.QueryWorkCircle(Zhang, 1, "外勤", 0).Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { visit, "苏州客户" }, new[] { row["FID"], row["FVisitName"] });
        }
    }
}
