/*
 * Tests check-in points kept per customer and bill. Point builds the JSON for customer 2 under
 * bill 53 with a "lat,long" pair. SubmitLocationPoint, ban and removal need the clerk's 打卡点维护
 * button from the fixture. Ban, removal and listing take comma lists of point ids, and a point
 * referenced by a work circle entry cannot be removed.
 */
using System;
using Xunit;

namespace DorveLio.Tests
{
    public class J37_LocationPointTests : WorkOrderTest
    {
        /// <summary>
        /// The poi_cur pair is split at the comma into FLatitude and FLongitude.
        /// </summary>
        static string Point(string name, string poi = "31.30,120.58") =>
            "{\"FObject\":\"2\",\"FBillID\":\"53\",\"poi_cur\":\"" + poi + "\",\"address\":\"苏州工业园区\",\"FCustomName\":\"" + name + "\"}";

        [Fact]
        public void ClerkMaintainsTheCheckInPointsOfACustomer()
        {
            Assert.Equal("OK", Json(Api.SubmitLocationPoint(Point("工厂大门"), Ts))["Result"]);
            Assert.Equal("OK", Soap.SubmitLocationPoint(Point("仓库", "31.31,120.59"), Ts));
            // Adds a third point, 默认点位; its result is not checked.
            Api.InsertDefaultPoint(2, 53, "无锡新区", "江苏,无锡,新吴");

            // Page 1 of size 2: table 0 counts all three points, and table 1 lists the default
            // point first, then 仓库.
            var page = Soap.GetLocationPointTable(2, 53, 1, 2);
            Assert.Equal(3, page.Tables[0].Rows[0][0]);
            Assert.Equal(new object[] { "默认点位", "仓库" }, new[] { page.Tables[1].Rows[0]["FCustomName"], page.Tables[1].Rows[1]["FCustomName"] });
            var gate = Json(Api.GetAllLocationPoint(2, 53))["Result"]["Table"][0];
            Assert.Equal(new[] { "31.30", "120.58" }, new[] { (string)gate["FLatitude"], (string)gate["FLongitude"] });

            // The first argument is the ban flag as text; "1" bans both points.
            Assert.Equal("OK", Json(Api.BanLocationPoint("1", "1,2", Ts, 2, 53))["Result"]);
            Assert.Equal(2, Sql("select count(1) from crm_LocationPoint where FBan=1").Rows[0][0]);
            Assert.Equal("OK", Soap.BanLocationPoint("0", "2", Ts, 2, 53));
            // Removes points 2 and 3, leaving 工厂大门, which is still banned and still listed.
            Assert.Equal("OK", Soap.RemoveLocationPoint("2,3", Ts, 2, 53));
            Assert.Equal("工厂大门", Json(Api.GetLocationPointTable(2, 53, 1, 10))["Result"]["Table1"][0]["FCustomName"]);
            // Operations on this customer's points are logged under bill 53 and object 2, and this
            // sequence leaves five rows.
            Assert.Equal(5, Sql("select count(1) from crm_OperationLog where FBillID=53 and FObjID=2").Rows[0][0]);
        }

        [Fact]
        public void PointsNeedTheButtonAndUsedPointsStay()
        {
            // Tech holds no 打卡点维护 button.
            Assert.Equal("无此按钮的点击权限！", Soap.SubmitLocationPoint(Point("大门"), Tech));
            Assert.Equal("showMessage", Json(Api.SubmitLocationPoint(Point("违禁词"), Ts))["Code"]);
            Soap.SubmitLocationPoint(Point("大门"), Ts);
            Soap.SubmitLocationPoint(Point("后门"), Ts);
            // A work circle entry refers to point 1 through FLocationPoint.
            Sql("insert into crm_WorkCircle(FUserID,FContent,FLocationPoint) values(@p0,N'拜访','1')", Ts);
            Assert.Equal("该定位点已被使用，无法删除", Soap.RemoveLocationPoint("1", Ts, 2, 53));
            // A list is refused as a whole when any point in it is used.
            Assert.Equal("包含已被使用的定位点，无法进行操作", Json(Api.RemoveLocationPoint("1,2", Ts, 2, 53))["Result"]);
            Assert.Equal("无此按钮的点击权限！", Soap.BanLocationPoint("1", "2", Tech, 2, 53));
            // An unknown id gives 操作失败, and both points remain.
            Assert.Equal("操作失败", Soap.RemoveLocationPoint("9", Ts, 2, 53));
            Assert.Equal(2, Sql("select count(1) from crm_LocationPoint").Rows[0][0]);
        }

        [Fact]
        public void TextThatIsNoBitIsRefusedAsSqlServerDoes()
        {
            Soap.SubmitLocationPoint(Point("大门"), Ts);
            // The ban flag text reaches the database unconverted, so text that is no bit raises
            // SQL Server's conversion error, while "true" converts.
            Assert.Contains("converting the nvarchar value 'FStopUsing' to data type bit", Assert.ThrowsAny<Exception>(() => Api.BanLocationPoint("FStopUsing", "1", Ts, 2, 53)).Message);
            Assert.Equal("OK", Soap.BanLocationPoint("true", "1", Ts, 2, 53));
            // The stored column reads back as a bool.
            Assert.Equal(true, Sql("select FBan from crm_LocationPoint").Rows[0][0]);
        }
    }
}
