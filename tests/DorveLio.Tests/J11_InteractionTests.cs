/*
 * Exercises the social actions on a feed post through both service front ends, the Soap calls and
 * the JSON-returning Api calls. Each test checks the answer strings and then reads the database
 * with Sql to see what was stored. The first test takes one post through likes, a comment and
 * reply, favourites and forwards. The second checks which comments are refused and who may delete
 * a comment. Both tests rely on the comment table holding only the rows they create.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J11_InteractionTests : FeedTest
    {
        /// <summary>
        /// Joins the post's crm_Message types with commas in type order, not creation order, so
        /// expected strings group equal types together; a post with no messages gives an empty
        /// string.
        /// </summary>
        string Messages(int post) => string.Join(",", Sql("select FMessageType from crm_Message where FWorkCircleID=@p0 order by FMessageType", post).Rows.Cast<DataRow>().Select(r => r[0]));

        [Fact]
        public void ColleaguesLikeCommentReplyFavouriteAndForwardAPost()
        {
            int post = Post(Zhang, "新项目启动");

            // Liking toggles: the same call adds on first use and removes on the second, and the
            // JSON form reports the running total, 2 after two users have liked and 0 after both
            // have undone it.
            Assert.Equal("AddOK", Soap.Fabulous(post, Li));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":[{\"FType\":\"add\",\"FLikeNum\":2}]}", Api.Fabulous(Wang.ToString(), post.ToString()));
            Assert.Equal("DelOK", Soap.Fabulous(post, Li));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":[{\"FType\":\"del\",\"FLikeNum\":0}]}", Api.Fabulous(Wang.ToString(), post.ToString()));
            Assert.Equal(0, Convert.ToInt32(Sql("select FLikeNum from crm_WorkCircle where FID=@p0", post).Rows[0][0]));

            Assert.Equal("OK", Soap.Comment(post, Li, "恭喜", 0, 0, "评论"));
            // Takes the first row with no filter, which works because only one comment exists at
            // this point.
            int comment = Convert.ToInt32(Sql("select FID from crm_WorkCircleComment").Rows[0][0]);
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.Comment(post, Zhang, "谢谢", comment, Li, "回复"));
            // Table 4 of the single-post query holds the replies, and FReplyUserName is the
            // display name of the user passed as the reply target.
            Assert.Equal("李四", Soap.QueryOneWorkCircle(post, Zhang).Tables[4].Rows[0]["FReplyUserName"]);

            Assert.Equal(1, Soap.Collection(post, Li, "Add"));
            Assert.Equal(1, Soap.Collection(post, Li, "Del"));
            // The JSON favourite call takes no action argument and toggles, answering 1 when it
            // adds and 0 when it removes for the same user.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":1}", Api.Collection(post, Wang));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":0}", Api.Collection(post, Wang));

            Assert.Equal("OK", Soap.FForwardWorkCircle(Li, post, "转发一下", 0));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":null}", Api.Forward("看看", "0", Wang.ToString(), post.ToString(), Zhang.ToString()));
            // Each forward is stored as a new crm_WorkCircle row with FForwardID pointing at the
            // original and FIsForward set, read here in insertion order.
            var forwards = Sql("select FUserID,FContent,FIsForward from crm_WorkCircle where FForwardID=@p0 order by FID", post).Rows.Cast<DataRow>();
            Assert.Equal(new object[] { Li, "转发一下", 1, Wang, "看看", 1 }, forwards.SelectMany(r => r.ItemArray));
            Assert.Equal(1, Convert.ToInt32(Sql("select FForwardNum from crm_WorkCircle where FID=@p0", post).Rows[0][0]));
            Assert.Equal("回复,回复,转发", Messages(post));
            // The forward is listed first for the forwarding user and carries the original's
            // content and author name beside its own text.
            var shared = Posts(Api.GetDynamicList(1, Wang, "全部")).First();
            Assert.Equal(new[] { "看看", "新项目启动", "张三" }, new[] { (string)shared["FContent"], (string)shared["ForwardContent"], (string)shared["ForwardUserName"] });
        }

        [Fact]
        public void CommentsAreCheckedAndDeletedByTheirAuthorOrThePostOwner()
        {
            int post = Post(Zhang, "新项目启动");
            // The comment type 点赞 is refused as a parameter error, a zero user id is refused by
            // the API, and text caught by the content filter is refused; the count of 0 shows none
            // of them was stored.
            Assert.Equal("参数异常", Soap.Comment(post, Li, "好", 0, 0, "点赞"));
            Assert.Equal("{\"Code\":\"showMessage\",\"Result\":\"数据异常，请尝试重新登录\"}", Api.Comment(post, 0, "好", 0, 0, "评论"));
            Assert.Equal("含有违法违规内容", Soap.Comment(post, Li, "毒品交易", 0, 0, "评论"));
            Assert.Equal(0, Convert.ToInt32(Sql("select count(1) from crm_WorkCircleComment").Rows[0][0]));

            Soap.Comment(post, Li, "恭喜", 0, 0, "评论");
            Soap.Comment(post, Wang, "同喜", 0, 0, "评论");
            var ids = Sql("select FID from crm_WorkCircleComment order by FID").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray();
            Soap.Comment(post, Zhang, "谢谢", ids[0], Li, "回复");
            // A user who neither wrote the comment nor owns the post still gets OK, but the row
            // survives.
            Assert.Equal("OK", Soap.DeleteComment(Wang, post, ids[0]));
            Assert.Equal(1, Convert.ToInt32(Sql("select count(1) from crm_WorkCircleComment where FID=@p0", ids[0]).Rows[0][0]));
            Assert.Equal("OK", Soap.DeleteComment(Li, Post(Li, "我的动态"), ids[1]));   // his own post does not give him another post's comments
            Assert.Equal(3, Convert.ToInt32(Sql("select count(1) from crm_WorkCircleComment").Rows[0][0]));   // nor Wang the replies to Li's
            // Count trace: two comments and one reply make 3; removing ids[0] with the id that
            // wrote it also takes the reply to it, leaving 1, and the post owner removing ids[1]
            // leaves 0.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.DeleteComment(Li, post, ids[0]));
            Assert.Equal("OK", Soap.DeleteComment(Zhang, post, ids[1]));
            Assert.Equal(0, Convert.ToInt32(Sql("select count(1) from crm_WorkCircleComment").Rows[0][0]));
        }
    }
}
