/*
 * Checks following. Each follow or unfollow keeps the FansNum and FollowNum counters in crm_Fans,
 * which Counts lists as user/fans/follows. AddFollow answers 3 for a new follow and -1 for a
 * repeat.
 */
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J08_FollowTests : ServiceTest
    {
        string Counts() => string.Join(",", Sql("select FUserID,FansNum,FollowNum from crm_Fans order by FUserID").Rows.Cast<System.Data.DataRow>().Select(r => string.Join("/", r.ItemArray)));

        static string Ids(Newtonsoft.Json.Linq.JToken table, string field = "FID") => string.Join(",", table.Select(r => r[field]));

        [Fact]
        public void UserFollowsAndUnfollowsColleaguesAndSeesFans()
        {
            int a = AddUser("a", "A", "pw"), b = AddUser("b", "B", "pw"), c = AddUser("c", "C", "pw");
            // c is banned but can still follow; of the lists below, GetUserList leaves c out.
            Sql("update t_User set FBan=1 where FID=@p0", c);
            Assert.Equal(3, Soap.AddFollow(a, b));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.AddFollow(b, a));
            Assert.Equal(3, Soap.AddFollow(c, a));
            Assert.Equal($"{a}/2/1,{b}/1/1,{c}/0/1", Counts());

            var fans = Soap.QueryFansOrFollow(a, a, "Fans", 1).Tables[0];
            // Fans come newest first, c before b, and IsFollow is 1 where a follows the fan back.
            Assert.Equal($"{c}:0,{b}:1", string.Join(",", fans.Rows.Cast<System.Data.DataRow>().Select(r => r["FUserID"] + ":" + r["IsFollow"])));
            Assert.Equal(b, Soap.QueryFansOrFollow(a, a, "Follow", 1).Tables[0].Rows[0]["FollowUserID"]);
            Assert.Equal(0, Soap.QueryFansOrFollow(a, a, "Follow", 2).Tables[0].Rows.Count);
            // The Api fans list orders b before c, unlike the Soap one.
            Assert.Equal($"{b},{c}", Ids(Json(Api.GetFansList(a.ToString()))["Result"]["Table"]));
            Assert.Equal($"{b}", Ids(Json(Api.GetFollowList(a.ToString()))["Result"]["Table"], "FollowID"));
            Assert.Equal($"{a},{b}", Ids(Json(Api.GetUserList())["Result"]["Table"]));
            Assert.Equal(3, Soap.GetAtData().Tables[0].Rows.Count);

            Assert.Equal(1, Soap.DeleteFollow(c, a));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.CancelFollow(b, a));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"操作成功\"}", Api.DeleteFollow(a, b));
            // After unfollowing, each user's row stays in crm_Fans with both counts at 0.
            Assert.Equal($"{a}/0/0,{b}/0/0,{c}/0/0", Counts());
        }

        [Fact]
        public void FollowingTwiceOrUnfollowingAStrangerChangesNoCount()
        {
            int a = AddUser("a", "A", "pw"), b = AddUser("b", "B", "pw");
            Soap.AddFollow(a, b);
            Assert.Equal(-1, Soap.AddFollow(a, b));
            // The Api hides the repeat: it answers OK though nothing is added.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.AddFollow(a, b));
            // b never followed a, yet DeleteFollow answers 1; the counts show that nothing
            // changed.
            Assert.Equal(1, Soap.DeleteFollow(b, a));
            Assert.Equal($"{a}/0/1,{b}/1/0", Counts());
            // An unknown list type such as fan returns a DataSet with no tables.
            Assert.Equal(0, Soap.QueryFansOrFollow(a, a, "fan", 1).Tables.Count);
        }
    }
}
