/*
 * Checks that logins are logged per user and listed newest first in pages. LoginLogList(user,
 * page, size) returns the page count in its first table and the rows, numbered by num, in its
 * second.
 */
using System;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J07_LoginLogTests : ServiceTest
    {
        [Fact]
        public void LoginsAreRecordedAndListedNewestFirst()
        {
            int zs = AddUser("zs", "张三", "pw");
            Soap.InsertLoginLog(zs, "{\"FTerminal\":\"PC\",\"FIP\":\"127.0.0.1\",\"FAddress\":\"苏州\",\"FEquipmentType\":\"windows\"}");
            // Moves the first entry back a minute so the order by date is certain.
            Sql("update crm_LoginLog set FDate=dateadd(minute,-1,FDate)");
            Api.InsertLoginLog(zs, "{\"FTerminal\":\"小程序\",\"FIP\":\"10.0.0.2\",\"FAddress\":\"杭州\"}");
            Soap.InsertLoginLog(AddUser("ls", "李四", "pw"), "{\"FTerminal\":\"PC\",\"FIP\":\"1\",\"FAddress\":\"北京\"}");

            var page2 = Soap.LoginLogList(zs, 2, 1);
            // Two entries of zs at one a page make two pages; 李四's entry is not counted.
            Assert.Equal(2, page2.Tables[0].Rows[0]["PageCount"]);
            Assert.Equal("2|PC|苏州|windows", string.Join("|", page2.Tables[1].Rows[0]["num"], page2.Tables[1].Rows[0]["FTerminal"], page2.Tables[1].Rows[0]["FAddress"], page2.Tables[1].Rows[0]["FEquipmentType"]));
            var list = Json(Api.LoginLogList(zs, 1, 10))["Result"];
            // The Api entry sent no FEquipmentType, yet it is listed as android.
            Assert.Equal(new[] { "小程序/android", "PC/windows" }, new[] { list["Table1"][0], list["Table1"][1] }.Select(r => r["FTerminal"] + "/" + r["FEquipmentType"]));
            var recent = Soap.RecentLogin(zs.ToString()).Rows[0];
            Assert.Equal("10.0.0.2|杭州", recent["FIP"] + "|" + recent["FAddress"]);
        }

        [Fact]
        public void LoginWithoutIpIsNotRecorded()
        {
            int zs = AddUser("zs", "张三", "pw");
            // Without FIP the insert throws, and the list below confirms that no row was kept.
            Assert.ThrowsAny<Exception>(() => Soap.InsertLoginLog(zs, "{\"FTerminal\":\"PC\",\"FAddress\":\"苏州\"}"));
            Assert.Equal(0, Soap.LoginLogList(zs, 1, 10).Tables[1].Rows.Count);
        }
    }
}
