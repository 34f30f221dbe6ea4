/*
 * Checks SMS verification. GetVerify sends a six-digit code and returns a bizId, and
 * BindingInfoVerify checks the code, phone and bizId before writing the mobile to the user. Codes
 * are read back from the messages recorded in DefaultAcsClient.Sent, or over HTTP from the
 * program's console output.
 */
using System;
using System.Linq;
using Aliyun.Acs.Core;
using Newtonsoft.Json;
using Xunit;

namespace DorveLio.Tests
{
    public class J03_SmsVerifyTests : ServiceTest
    {
        /// <summary>
        /// Takes the last message sent to that number; its final six characters are the code.
        /// </summary>
        static string LastCode(string phone)
        {
            string text = DefaultAcsClient.Sent.Last(s => s.PhoneNum == phone).Content;
            return text.Substring(text.Length - 6);
        }

        string Phone(int fid) => Convert.ToString(Sql("select FMobilePhone from t_User where FID=@p0", fid).Rows[0][0]);

        [Fact]
        public void UserGetsAnSmsCodeAndBindsTheMobileWithIt()
        {
            int ls = AddUser("ls", "李四", "x");
            var sent = Json(Api.GetVerify("true", "13900000000"));
            Assert.Equal("ok", (string)sent["Code"]);

            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"操作成功\"}", Api.BindingInfoVerify(ls.ToString(), LastCode("13900000000"), "13900000000", (string)sent["Result"]));
            Assert.Equal("13900000000", Phone(ls));
        }

        [Fact]
        public void CodeIsSentOnlyWhenTheMobileIsFreeOrTakenAsAsked()
        {
            AddUser("ls", "李四", "x", "13900000000");
            int count = DefaultAcsClient.Sent.Count;
            // With IsExist "true" a number already in use is refused, and with "Exist" an
            // unregistered one is. Neither refusal sends a message, as the unchanged count shows.
            Assert.Equal("该手机号已被使用", (string)Json(Api.GetVerify("true", "13900000000"))["Result"]);
            Assert.Equal("该手机号未注册", (string)Json(Api.GetVerify("Exist", "13600000000"))["Result"]);
            Assert.Equal(count, DefaultAcsClient.Sent.Count);
            Assert.Equal("ok", (string)Json(Api.GetVerify("Exist", "13900000000"))["Code"]);
            // An empty IsExist sends the code whatever the number's state.
            Assert.Equal("ok", (string)Json(Api.GetVerify("", "13600000000"))["Code"]);
        }

        [Fact]
        public void WrongExpiredOrMissingCodeIsRefused()
        {
            int ls = AddUser("ls", "李四", "x", "13900000000");
            string bizId = (string)Json(Api.GetVerify("", "13500000000"))["Result"];
            string code = LastCode("13500000000");

            Assert.Equal("验证码填写错误", (string)Json(Api.BindingInfoVerify(ls.ToString(), code == "000000" ? "111111" : "000000", "13500000000", bizId))["Result"]);
            // An empty code gets its own message, distinct from the one for a wrong code.
            Assert.Equal("数据传输异常", (string)Json(Api.BindingInfoVerify(ls.ToString(), "", "13500000000", bizId))["Result"]);
            Assert.Equal("验证码填写错误", (string)Json(Api.BindingInfoVerify(ls.ToString(), code.Substring(5), "13500000000", bizId))["Result"]);
            var sms = DefaultAcsClient.Sent.Last();
            // Backdates the recorded send time by six minutes, so the correct code below is
            // refused as expired.
            sms.SendDate = DateTime.Parse(sms.SendDate).AddMinutes(-6).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Equal("验证码填写错误", (string)Json(Api.BindingInfoVerify(ls.ToString(), code, "13500000000", bizId))["Result"]);
            Assert.Equal("13900000000", Phone(ls));
        }

        [Fact]
        public void CodeCheckWorksOverHttpWithTheBase64BizId()
        {
            using (var program = new StartProgram())
            {
                // Over HTTP the answer is a JSON string that wraps the JSON, so it is unwrapped
                // before parsing.
                string bizId = (string)Json(JsonConvert.DeserializeObject<string>(StartProgram.Get("GetVerify?IsExist=&MobilePhone=13500000000")))["Result"];
                string line = program.Output.ReadLine();
                string code = line.Substring(line.IndexOf('】') + 1, 6);
                Assert.EndsWith("=", bizId);
                // The bizId is Base64 and ends in '=', so it is escaped in the query string. The
                // answer is the operation failure rather than the wrong-code text, which shows the
                // code passed and only the binding to FID 0 failed.
                Assert.Contains("操作失败", StartProgram.Get("BindingInfoVerify?FID=0&verify=" + code + "&phone=13500000000&aliyunBizID=" + Uri.EscapeDataString(bizId)));
            }
        }
    }
}
