// Stand-in for the Aliyun SMS SDK (aliyun-net-sdk-core + aliyun-net-sdk-dysmsapi), which no registry here serves.
// Only the types and members the BLL calls. Nothing is sent: each SendSms is recorded (phone, text with the code,
// time, BizId) and written to the console so a tester can read the code; QuerySendDetails answers from the records.
using System;
using System.Collections.Generic;
using System.Linq;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using Newtonsoft.Json.Linq;

namespace Aliyun.Acs.Core.Exceptions { }
namespace Aliyun.Acs.Core.Http { }

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile { string RegionId { get; } }

    public class DefaultProfile : IClientProfile
    {
        public string RegionId { get; private set; }
        public static IClientProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            // The access key ID and secret are dropped here, while the SDK's profile keeps them to
            // sign each request.
            return new DefaultProfile { RegionId = regionId };
        }
    }
}

namespace Aliyun.Acs.Core
{
    public interface IAcsClient
    {
        SendSmsResponse GetAcsResponse(SendSmsRequest request);
        QuerySendDetailsResponse GetAcsResponse(QuerySendDetailsRequest request);
    }

    public class DefaultAcsClient : IAcsClient
    {
        /// <summary>已“发送”的短信（本机记录）</summary>
        public static readonly List<QuerySendDetailsResponse.QuerySendDetails_SmsSendDetailDTO> Sent = new List<QuerySendDetailsResponse.QuerySendDetails_SmsSendDetailDTO>();

        public DefaultAcsClient(IClientProfile profile) { }

        public SendSmsResponse GetAcsResponse(SendSmsRequest request)
        {
            var param = JObject.Parse(request.TemplateParam ?? "{}");
            var sms = new QuerySendDetailsResponse.QuerySendDetails_SmsSendDetailDTO
            {
                BizId = Guid.NewGuid().ToString("N"),
                PhoneNum = request.PhoneNumbers,
                TemplateCode = request.TemplateCode,
                Content = "【" + request.SignName + "】" + string.Join(" ", param.Properties().Select(p => p.Value.ToString())),
                SendDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            lock (Sent) Sent.Add(sms);
            Console.WriteLine("[Aliyun SMS stand-in] {0} to {1}: {2} (BizId {3})", sms.SendDate, sms.PhoneNum, sms.Content, sms.BizId);
            // This always answers OK with a new BizId. The real service can answer other codes,
            // such as for a bad number or template.
            return new SendSmsResponse { Code = "OK", Message = "OK", BizId = sms.BizId };
        }

        public QuerySendDetailsResponse GetAcsResponse(QuerySendDetailsRequest request)
        {
            // PageSize and CurrentPage are ignored and BizId must match exactly, whereas the real
            // API treats BizId as optional and pages its results.
            lock (Sent)
                return new QuerySendDetailsResponse
                {
                    Code = "OK",
                    SmsSendDetailDTOs = Sent.Where(s => s.BizId == request.BizId && s.PhoneNum == request.PhoneNumber
                        && DateTime.Parse(s.SendDate).ToString("yyyyMMdd") == request.SendDate).ToList()
                };
        }
    }
}

namespace Aliyun.Acs.Dysmsapi.Model.V20170525
{
    public class SendSmsRequest
    {
        public string PhoneNumbers { get; set; }
        public string SignName { get; set; }
        public string TemplateCode { get; set; }
        public string TemplateParam { get; set; }
    }

    public class SendSmsResponse
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string BizId { get; set; }
    }

    public class QuerySendDetailsRequest
    {
        public string PhoneNumber { get; set; }
        public string BizId { get; set; }
        public string SendDate { get; set; }
        public long? PageSize { get; set; }
        public long? CurrentPage { get; set; }
    }

    public class QuerySendDetailsResponse
    {
        public string Code { get; set; }
        public List<QuerySendDetails_SmsSendDetailDTO> SmsSendDetailDTOs { get; set; }

        public class QuerySendDetails_SmsSendDetailDTO
        {
            public string BizId { get; set; }
            public string PhoneNum { get; set; }
            public string TemplateCode { get; set; }
            public string Content { get; set; }
            public string SendDate { get; set; }
        }
    }
}
