/*
 * Covers the security centre: reading the mail and SMS settings, checking whether a mail or mobile
 * is taken, and binding or releasing them for a user. BindingInfo and ReleaseInfo take the
 * lower-case types email and phone, while NumberOccupation takes Email and Mobile; the other
 * spellings change nothing.
 */
using System;
using Xunit;

namespace DorveLio.Tests
{
    public class J04_SecurityCentreTests : ServiceTest
    {
        object Field(int fid, string column) => Sql("select " + column + " from t_User where FID=@p0", fid).Rows[0][0];

        [Fact]
        public void UserChecksBindsAndReleasesMailAndMobile()
        {
            AddUser("zs", "张三", "pw", "13800000000");
            int ls = AddUser("ls", "李四", "pw");
            Assert.Equal("crm@localhost", Soap.EmailVerify().Rows[2]["fvalue"]);
            Assert.Equal("DorveLio", Soap.MobileVerify().Rows[0]["fvalue"]);

            // NumberOccupation answers "0" for a free value and otherwise the owner's FID as text,
            // as checked below after binding.
            Assert.NotEqual("0", Soap.NumberOccupation("", "13800000000", "Mobile"));
            Assert.Equal("0", Soap.NumberOccupation("ls@example.com", "", "Email"));
            Assert.Equal(1, Soap.BindingInfo(ls, "ls@example.com", "", "email"));
            Assert.Equal(1, Soap.BindingInfo(ls, "", "13900000000", "phone"));
            Assert.Equal(ls.ToString(), Soap.NumberOccupation("ls@example.com", "", "Email"));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":{\"Table\":[{\"FMobilePhone\":\"13900000000\",\"FEmail\":\"ls@example.com\"}]}}", Api.GetUserSecurityInfo(ls.ToString()));

            // Releasing the mail leaves the mobile in place.
            Assert.Equal(1, Soap.ReleaseInfo(ls, "email"));
            Assert.Equal(DBNull.Value, Field(ls, "FEmail"));
            Assert.Equal("13900000000", Field(ls, "FMobilePhone"));
        }

        [Fact]
        public void TypeNamesOfTheOtherOperationChangeNothing()
        {
            int ls = AddUser("ls", "李四", "pw", "13900000000", "ls@example.com");
            Assert.Equal(0, Soap.BindingInfo(ls, "", "13700000000", "Mobile"));
            Assert.Equal(0, Soap.ReleaseInfo(ls, "Email"));
            // An unknown type here yields "-999" rather than "0" or an owner.
            Assert.Equal("-999", Soap.NumberOccupation("", "13900000000", "phone"));
            Assert.Equal("13900000000", Field(ls, "FMobilePhone"));
            Assert.Equal("ls@example.com", Field(ls, "FEmail"));
        }
    }
}
