using Xunit;

namespace DorveLio.Tests
{
    public class J01_LoginTests : ServiceTest
    {
        [Fact]
        public void UserLogsInWithAccountAndPasswordAndMayUseTheCrm()
        {
            int admin = AddUser("administrator", "管理员", "123456", "13800000000", "Admin@Example.com");
            int clerk = AddUser("clerk", "职员", "abc");
            Sql("insert into t_RoleUser(FID,FUserID) values(1,@p0)", admin);

            var byMail = Soap.UserLogin("admin@example.com", "123456").Tables[0];
            Assert.Equal(admin, System.Convert.ToInt32(byMail.Rows[0]["FID"]));
            Assert.Equal(1, Soap.UserLogin("13800000000", "123456").Tables[0].Rows.Count);
            Assert.Equal(0, Soap.UserLogin("administrator", "wrong").Tables[0].Rows.Count);
            Assert.True(Soap.IsPowerCrm(admin));
            Assert.False(Soap.IsPowerCrm(clerk));
        }

        [Fact]
        public void RoleWithTheCrmMenuGivesCrmUse()
        {
            int sales = AddUser("sales", "销售", "pw");
            Sql("insert into t_RoleOrg(FID) values(5) insert into t_RoleUser(FID,FUserID) values(5,@p0) insert into t_RoleMenu(FID,FBillID) values(5,53)", sales);
            Assert.False(Soap.IsPowerCrm(sales));
            Sql("insert into t_RoleMenu(FID,FBillID) values(5,103)");
            Assert.True(Soap.IsPowerCrm(sales));
        }

        [Fact]
        public void BannedUserCannotLogIn()
        {
            AddUser("gone", "离职", "pw");
            Sql("update t_User set FBan=1 where FNumber='gone'");
            Assert.Equal(0, Soap.UserLogin("gone", "pw").Tables[0].Rows.Count);
        }
    }
}
