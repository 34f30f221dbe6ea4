/*
 * Drives the Soap login and CRM-right checks against the freshly made database: who may log in, by
 * which identifier, and which users or roles get CRM use. Each test adds its own users through
 * AddUser and edits tables directly with Sql, whose @p0 placeholders take the trailing arguments.
 */
using Xunit;

namespace DorveLio.Tests
{
    /// <summary>On the database as the schema makes it: with its administrator.</summary>
    public class J01_LoginTests : ServiceTest
    {
        public J01_LoginTests() : base(true) { }

        [Fact]
        public void UserLogsInWithAccountAndPasswordAndMayUseTheCrm()
        {
            // the README's example: the administrator of a fresh install, password 123456 sent DES-encrypted as stored
            var admin = Soap.UserLogin("administrator", "rUQsxjD/D7g=").Tables[0];
            Assert.Equal("administrator", admin.Rows[0]["FNumber"]);
            Assert.True(Soap.IsPowerCrm(System.Convert.ToInt32(admin.Rows[0]["FID"])));

            int clerk = AddUser("clerk", "职员", "abc", "13800000000", "Clerk@Example.com");
            var byMail = Soap.UserLogin("clerk@example.com", "abc").Tables[0];
            Assert.Equal(clerk, System.Convert.ToInt32(byMail.Rows[0]["FID"]));
            Assert.Equal(1, Soap.UserLogin("13800000000", "abc").Tables[0].Rows.Count);
            Assert.Equal(0, Soap.UserLogin("administrator", "wrong").Tables[0].Rows.Count);
            Assert.False(Soap.IsPowerCrm(clerk));
        }

        [Fact]
        public void RoleWithTheCrmMenuGivesCrmUse()
        {
            int sales = AddUser("sales", "销售", "pw");
            // Role 5 is given to the user with only menu 53; that alone must not grant CRM use.
            Sql("insert into t_RoleOrg(FID) values(5) insert into t_RoleUser(FID,FUserID) values(5,@p0) insert into t_RoleMenu(FID,FBillID) values(5,53)", sales);
            Assert.False(Soap.IsPowerCrm(sales));
            Sql("insert into t_RoleMenu(FID,FBillID) values(5,103)");
            Assert.True(Soap.IsPowerCrm(sales));
        }

        [Fact]
        public void BannedUserCannotLogIn()
        {
            AddUser("gone", "离职", "pw");
            // The banned user keeps the right password, so the empty result below comes from FBan
            // alone.
            Sql("update t_User set FBan=1 where FNumber='gone'");
            Assert.Equal(0, Soap.UserLogin("gone", "pw").Tables[0].Rows.Count);
        }
    }
}
