/*
 * Exercises the mini program login. A login code known to no user is asked to bind, and binding
 * goes by account or mobile plus password, or by an SMS code; after that the code alone logs the
 * user in. Api.UserLogin takes the plain password, while the users here store its DESEncrypt form.
 */
using System.Linq;
using Aliyun.Acs.Core;
using DorveLio.Help;
using Xunit;

namespace DorveLio.Tests
{
    public class J02_WeChatLoginTests : ServiceTest
    {
        /// <summary>
        /// Serialises the parsed answer without indentation, so the asserts can look for exact
        /// compact JSON fragments.
        /// </summary>
        string Login(string code, string account = "", string pwd = "", string verify = "", string phone = "", string bizId = "", string isBind = "false")
            => Json(Api.UserLogin(code, account, pwd, verify, phone, bizId, isBind)).ToString(Newtonsoft.Json.Formatting.None);

        [Fact]
        public void MiniProgramBindsItsOpenidWithAccountAndPasswordThenLogsInByIt()
        {
            int zs = AddUser("zs", "张三", Security.DESEncrypt("secret"), "13800000000");

            Assert.Contains("\"请绑定威纶通账号\"", Login("wx-1"));
            Assert.Contains("\"密码输入错误\"", Login("wx-1", "zs", "wrong", isBind: "true"));
            Assert.Contains("\"Code\":\"ok\",\"Result\":[{\"FID\":" + zs + ",\"FNumber\":\"zs\"", Login("wx-1", "13800000000", "secret", isBind: "true"));
            Assert.Contains("\"FID\":" + zs, Login("wx-1"));
            Assert.Contains("\"请绑定威纶通账号\"", Login("wx-2"));
            Assert.Contains("\"用户信息获取失败\"", Login(""));
        }

        [Fact]
        public void SmsBindingChecksTheCodeAndTakesTheOpenidFromItsFormerUser()
        {
            int zs = AddUser("zs", "张三", Security.DESEncrypt("secret"));
            int ls = AddUser("ls", "李四", "x", "13900000000");
            Login("wx-1", "zs", "secret", isBind: "true");
            string bizId = (string)Json(Api.GetVerify("Exist", "13900000000"))["Result"];
            // The SMS code is the last six characters of the most recently recorded message.
            string code = DefaultAcsClient.Sent.Last().Content.Substring(DefaultAcsClient.Sent.Last().Content.Length - 6);

            // Picks a code certain to differ from the real one.
            Assert.Contains("\"验证码填写错误\"", Login("wx-1", verify: code == "000000" ? "111111" : "000000", phone: "13900000000", bizId: bizId));
            Assert.Contains("\"FID\":" + ls, Login("wx-1", verify: code, phone: "13900000000", bizId: bizId));
            Assert.Contains("\"FID\":" + ls, Login("wx-1"));
            // Binding wx-1 to 李四 cleared it from 张三's row.
            Assert.Equal(System.DBNull.Value, Sql("select FWeChatOpenKey from t_User where FID=@p0", zs).Rows[0][0]);
        }
    }
}
