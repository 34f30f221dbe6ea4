/*
 * Tests how a customer rates a closed work order through a QR code. The server stores a code for
 * the order, the code is checked, the customer reads the order and submits a rating with photos,
 * and after one rating the code stops working. The second fact shows that codes and ratings need
 * an order past status 3 and closed no more than 7 days ago, a matching code younger than 7 days,
 * and opinion text without blocked words.
 */
using Xunit;

namespace DorveLio.Tests
{
    public class J36_ServiceRatingTests : WorkOrderTest
    {
        /// <summary>
        /// FCodeID must match the code stored by InsertWorkServerCode; tests swap it, or the
        /// opinion text, with Replace.
        /// </summary>
        const string Rating = "{\"FCodeID\":\"3f2a\",\"ProblemSolving\":\"5\",\"ServiceAttitude\":\"5\",\"TesponseTime\":\"4\",\"Timely\":\"5\",\"Reasonable\":\"5\",\"TechnicalLevel\":\"5\",\"RemainingProblems\":\"\",\"Opinions\":\"很好\"}";

        [Fact]
        public void CustomerRatesAClosedOrderThroughItsQrCodeOnce()
        {
            int id = NewOrder(4);
            Assert.Equal("OK", Soap.StatementWorkServer(Admin, id.ToString()));
            // FIsShowCodeBtn reads 1 once the order is closed.
            Assert.Equal(1, Soap.GetOneWorkServerData(id, Tech).Tables[0].Rows[0]["FIsShowCodeBtn"]);
            Assert.Equal("OK", Json(Api.InsertWorkServerCode(id, "3f2a", Tech))["Result"]);
            Assert.Equal("OK", Soap.WorkServerCodeEffective(id, "3f2a"));
            Assert.Equal("屏幕黑屏", Soap.Comment_GetWorkServerData(id).Tables[0].Rows[0]["FProblemDes"]);

            Assert.Equal("OK", Soap.SubmitWorkServerComment(id, Rating, "/file/r1.png"));
            // Table 3 of the order view holds the rating, with scores read back as text.
            var comment = Soap.GetOneWorkServerData(id, Tech).Tables[3].Rows[0];
            Assert.Equal(new object[] { "4", "很好" }, new[] { comment["FTesponseTime"], comment["FOpinions"] });
            // Rating photos are stored with FType 5.
            Assert.Equal(1, Sql("select count(1) from crm_WorkServiceImages where FType=5").Rows[0][0]);
            Assert.Equal("二维码已失效", Soap.WorkServerCodeEffective(id, "3f2a"));
            Assert.Equal("二维码已失效，无法提交评价", Soap.SubmitWorkServerComment(id, Rating, ""));
        }

        [Fact]
        public void CodesAndRatingsNeedAServedOrderAFreshCodeAndCleanText()
        {
            int open = NewOrder(), old = NewOrder(9), served = NewOrder(5);
            // Moves the close date back 8 days, past the 7-day limit.
            Sql("update crm_WorkServiceReq set FStatementDate=dateadd(dd,-8,getdate()) where FID=@p0", old);
            // An order still at status 3 gets the same over-7-days text.
            Assert.Equal("该服务工单已结单超过7天，不允许生成二维码", Json(Api.InsertWorkServerCode(open, "a", Tech))["Result"]);
            Assert.Equal("该服务工单已结单超过7天，不允许生成二维码", Soap.InsertWorkServerCode(old, "a", Tech));
            Assert.Equal("该服务工单已结单超过7天，不允许评价", Soap.SubmitWorkServerComment(old, Rating, ""));

            Assert.Equal("OK", Soap.InsertWorkServerCode(served, "3f2a", Tech));
            Assert.Equal("二维码已失效", Soap.WorkServerCodeEffective(served, "other"));
            Assert.Equal("二维码已失效，无法提交评价", Soap.SubmitWorkServerComment(served, Rating.Replace("3f2a", "other"), ""));
            // Only the refusal of a blocked word is asserted, not its message.
            Assert.NotEqual("OK", Soap.SubmitWorkServerComment(served, Rating.Replace("很好", "违禁词"), ""));
            // An aged code date also makes the code invalid.
            Sql("update crm_WorkServiceReq set FCodeDate=dateadd(dd,-8,getdate()) where FID=@p0", served);
            Assert.Equal("二维码已失效", Soap.WorkServerCodeEffective(served, "3f2a"));
            // None of the refused ratings wrote a row.
            Assert.Equal(0, Sql("select count(1) from crm_WorkServerComment").Rows[0][0]);
        }
    }
}
