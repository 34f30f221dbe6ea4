/*
 * Checks profile, avatar and password edits through both layers. The Soap methods compare and
 * store passwords as given, while the Api ones DES-encrypt the old and new password first.
 * Api.UpdateUserInfo takes a JSON object with FID as a string.
 */
using System;
using DorveLio.Help;
using Xunit;

namespace DorveLio.Tests
{
    public class J06_EditProfileTests : ServiceTest
    {
        string Row(int fid, string columns) => string.Join("|", Sql("select " + columns + " from t_User t left join crm_User c on c.FID=t.FID where t.FID=@p0", fid).Rows[0].ItemArray);

        [Fact]
        public void UserEditsProfileAvatarAndPassword()
        {
            int zs = AddUser("zs", "张三", "old");
            // This call ignores the name argument 改名: FName stays 张三, as the next assert shows.
            Assert.Equal(1, Soap.UpdateUserInfo(zs, "女", "苏州", "销售", new DateTime(1990, 1, 1), new DateTime(2020, 3, 1), "", "PLC", "0512-1234", "", "改名"));
            Assert.Equal("张三|0|苏州|销售|1990-01-01|PLC|0512-1234|", Row(zs, "t.FName,c.FSex,c.FHometown,c.FPosition,convert(varchar(10),c.FBirthday,120),c.FExpertise,c.FPhone,c.FHobby"));
            Assert.Equal(1, Soap.UpdateUserPicture(zs, "http://h/a.jpg"));
            Assert.Equal(1, Soap.UpdateUserPwd(zs, "new", "old"));
            Assert.Equal("new|http://h/a.jpg", Row(zs, "t.FPwd,c.FHeadPortraitUrl"));

            // This JSON update sets FName too, and FPosition, absent from the JSON, comes back
            // empty below.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"操作成功\"}", Api.UpdateUserInfo("{\"FID\":\"" + zs + "\",\"FSex\":\"男\",\"FName\":\"张三丰\",\"FHometown\":\"杭州\"}"));
            Assert.Equal("张三丰|1|杭州|", Row(zs, "t.FName,c.FSex,c.FHometown,c.FPosition"));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"保存成功\"}", Api.UpdateUserPicture(zs, "http://h/b.jpg"));
            // Stores the old password encrypted, since the Api encrypts the one it is given before
            // comparing.
            Sql("update t_User set FPwd=@p0 where FID=@p1", Security.DESEncrypt("old"), zs);
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"操作成功\"}", Api.UpdateUserPwd(zs.ToString(), "new", "old"));
            Assert.Equal(Security.DESEncrypt("new") + "|http://h/b.jpg", Row(zs, "t.FPwd,c.FHeadPortraitUrl"));
            Assert.Equal("{\"sex\":[{\"id\":0,\"name\":\"女\"},{\"id\":1,\"name\":\"男\"}]}", (string)Json(Api.GetSexSelectData())["Result"]);
        }

        [Fact]
        public void FirstEditOfAUserWithoutProfileRowCreatesIt()
        {
            int zs = AddUser("zs", "张三", "pw");
            int ls = AddUser("ls", "李四", "pw");
            // Removing every crm_User row makes both update paths create the profile row rather
            // than update it.
            Sql("delete from crm_User");
            Assert.Equal(1, Soap.UpdateUserInfo(zs, "男", "", "", new DateTime(1990, 1, 1), new DateTime(2020, 3, 1), "", "", "", "", ""));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"操作成功\"}", Api.UpdateUserInfo("{\"FID\":\"" + ls + "\",\"FSex\":\"女\",\"FPhone\":\"123\"}"));
            Assert.Equal("1|", Row(zs, "c.FSex,c.FPhone"));
            Assert.Equal("0|123", Row(ls, "c.FSex,c.FPhone"));
        }

        [Fact]
        public void WrongOldPasswordIsRefused()
        {
            int zs = AddUser("zs", "张三", Security.DESEncrypt("old"));
            // Soap compares the stored encrypted form with the plain text given, so this fails.
            Assert.Equal(0, Soap.UpdateUserPwd(zs, "new", "old"));
            // A wrong old password still answers with Code ok; only Result tells of the refusal.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"旧密码输入错误\"}", Api.UpdateUserPwd(zs.ToString(), "new", "wrong"));
            Assert.Equal(Security.DESEncrypt("old"), Row(zs, "t.FPwd"));
        }
    }
}
