/*
 * Wraps two outside services used for mini-program login and SMS verification. The WeChat
 * sns/jscode2session call trades a login code for the user's identity. The Alibaba Cloud SMS
 * calls, each on a client from SmsClient, send a verification code or look up delivery records.
 * Every endpoint, app and key setting is read from appSettings on each call.
 */
using System;
using System.Configuration;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using DorveLio.Help;
using DorveLio.Module;
using Newtonsoft.Json;

namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        public bool TestIsInt(string IntStr) => new BLL_CRMService().TestIsInt(IntStr);

        /// <summary>
        /// 小程序登录凭证 code 换取 openid（sns/jscode2session）
        /// </summary>
        private WxValidateUserResponse CodeGetWxMessage(string Code)
        {
            // A null code is sent as an empty string. The code is URL-escaped so that reserved
            // characters stay inside the js_code value of the query string.
            return JsonConvert.DeserializeObject<WxValidateUserResponse>(BLL_CRMPublic.HttpGet(ConfigurationManager.AppSettings["WxApiUrl"] + "sns/jscode2session?appid="
                + ConfigurationManager.AppSettings["WxAppID"] + "&secret=" + ConfigurationManager.AppSettings["WxAppSecret"]
                + "&js_code=" + Uri.EscapeDataString(Code ?? "") + "&grant_type=authorization_code"));
        }

        /// <summary>
        /// 发送短信验证码（阿里云短信），返回加密后的回执ID（BizId）
        /// </summary>
        private ApiResult SendMobilVerify(string MobilePhone)
        {
            // Random.Next excludes its upper bound, so the template code is always six digits,
            // from 100000 to 999999.
            SendSmsResponse response = SmsClient().GetAcsResponse(new SendSmsRequest
            {
                PhoneNumbers = MobilePhone,
                SignName = ConfigurationManager.AppSettings["SmsSignName"],
                TemplateCode = ConfigurationManager.AppSettings["SmsTemplateCode"],
                TemplateParam = JsonConvert.SerializeObject(new { code = new Random().Next(100000, 1000000).ToString() })
            });
            // Any provider status other than "OK" returns the provider's message with Code
            // "showMessage".
            if (response.Code != "OK")
            {
                return new ApiResult { Code = "showMessage", Result = response.Message };
            }
            return new ApiResult { Code = "ok", Result = Security.DESEncrypt(response.BizId) };
        }

        /// <summary>
        /// 查询短信发送记录（阿里云短信）
        /// </summary>
        private QuerySendDetailsResponse querySendDetails(string BizId, string PhoneNumber)
        {
            // Looks only at today's sends, using the local date formatted yyyyMMdd, and reads the
            // first page of up to ten records.
            return SmsClient().GetAcsResponse(new QuerySendDetailsRequest { PhoneNumber = PhoneNumber, BizId = BizId, SendDate = DateTime.Now.ToString("yyyyMMdd"), PageSize = 10, CurrentPage = 1 });
        }

        private static IAcsClient SmsClient()
        {
            // A new client is built on every call, for region cn-hangzhou, from the access key
            // settings.
            return new DefaultAcsClient(DefaultProfile.GetProfile("cn-hangzhou", ConfigurationManager.AppSettings["SmsAccessKeyId"], ConfigurationManager.AppSettings["SmsAccessKeySecret"]));
        }
    }
}
