/*
 * Covers follow-up records: feed posts that carry a record type, a visit type and the id of a
 * visited customer, lead or contact. Posts are made with Post, listed back through
 * Api.FollowUpRecord for each object kind ten a page, and opened in detail with
 * QueryOneActivityRecord. The last test shows that the visit type decides the kind, not the object
 * id alone: visit type 53 lists under 客户, 56 under 销售线索 and 54 under 联系人.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J13_FollowUpRecordTests : FeedTest
    {
        /// <summary>FollowUpRecord's posts: its Result is the JSON array serialised twice.</summary>
        JArray Records(int page, string id, string type)
        {
            var answer = Json(Api.FollowUpRecord(page, Zhang.ToString(), id, type));
            Assert.Equal("ok", (string)answer["Code"]);
            // Parses the envelope's Result as a JSON string literal, casts that to string, then
            // parses the inner text as the array.
            return JArray.Parse((string)JToken.Parse((string)answer["Result"]));
        }

        [Fact]
        public void SalesOpenTheFollowUpRecordsOfACustomerLeadOrContact()
        {
            // The record types come back as id and name pairs, flattened row by row into one list.
            Assert.Equal("1,客户拜访,2,电话沟通,3,外勤", string.Join(",", Soap.GetRecordType().Tables[0].Rows.Cast<DataRow>().SelectMany(r => r.ItemArray)));
            // The JSON form serialises the DataSet, so its rows sit under Table.
            Assert.Equal("外勤", (string)JObject.Parse((string)Json(Api.GetRecordType())["Result"])["Table"][2]["name"]);

            int visit = Post(Zhang, "拜访客户", type: 1, visitType: 53, visitObject: Customer, images: "https://x/file/a.jpg");
            int call = Post(Li, "电话沟通线索", type: 2, visitType: 56, visitObject: Lead);
            int meet = Post(Li, "约见联系人", type: 1, visitType: 54, visitObject: Contact);
            Soap.Comment(visit, Li, "跟进得好", 0, 0, "评论");

            var customer = Records(1, "1001", "客户").Single();
            Assert.Equal(new object[] { visit, "杭州示例网络科技有限公司", "https://x/file/a.jpg" },
                new object[] { (int)customer["FID"], (string)customer["FCustomerName"], (string)customer["ImagePaths"][0]["FUrl"] });
            Assert.Equal(call, (int)Records(1, "3001", "销售线索").Single()["FID"]);
            Assert.Equal(meet, (int)Records(1, "2001", "联系人").Single()["FID"]);

            // The detail DataSet has the record in table 0, its comments in table 1 and its images
            // in table 4.
            var one = Soap.QueryOneActivityRecord(visit, Li);
            var row = one.Tables[0].Rows[0];
            Assert.Equal(new object[] { "C001", "杭州示例网络科技有限公司", "销售部", "客户拜访", 0 },
                new[] { row["FVisitNumber"], row["FVisitName"], row["FDeptName"], row["FTypeName"], row["IsDelete"] });
            Assert.Equal("跟进得好", one.Tables[1].Rows[0]["FContent"]);
            Assert.Equal("https://x/file/a.jpg", one.Tables[4].Rows[0]["FUrl"]);
            Assert.Equal("钱线索", (string)JArray.Parse((string)Json(Api.QueryOneActivityRecord(call, Li))["Result"])[0]["FVisitName"]);

            // the customer card's feed: the owner's posts, ten a page
            Assert.Equal(new[] { visit }, Ids(Soap.QueryCustomerWorkCircle(Customer, 1).Tables[0]));
        }

        [Fact]
        public void FollowUpRecordsComeTenAPageAndNoneForAnUnknownRecord()
        {
            // Twelve posts fill a first page of ten, and the second page holds the two earliest,
            // newest first.
            for (int i = 0; i < 12; i++) Post(Zhang, "第" + i + "次拜访", type: 1, visitType: 53, visitObject: Customer);
            Assert.Equal(10, Records(1, "1001", "客户").Count);
            Assert.Equal(new[] { "第1次拜访", "第0次拜访" }, Records(2, "1001", "客户").Select(p => (string)p["FContent"]));
            Assert.Empty(Records(1, "999", "客户"));
            Assert.Empty(Soap.QueryOneActivityRecord(999, Zhang).Tables[0].Rows);
        }

        [Fact]
        public void EachKindListsOnlyItsOwnRecordsWhenTheirIdsMeet()
        {
            // All three tables get id 1, so only the visit type can tell the three posts apart.
            Sql("insert into crm_Customer(FID,FName) values(1,'甲') insert into crm_SaleLead(FID,FName) values(1,'乙') insert into crm_CustContact(FEntryID,FID,FName) values(1,1,'丙') select 1");
            int[] posts = { Post(Zhang, "客户", type: 1, visitType: 53, visitObject: 1), Post(Zhang, "线索", type: 1, visitType: 56, visitObject: 1), Post(Zhang, "联系人", type: 1, visitType: 54, visitObject: 1) };
            Assert.Equal(posts, new[] { "客户", "销售线索", "联系人" }.Select(t => (int)Records(1, "1", t).Single()["FID"]));
        }
    }
}
