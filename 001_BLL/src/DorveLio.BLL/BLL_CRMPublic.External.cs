/*
 * Calls two outside HTTP services for BLL_CRMPublic and wraps each answer in an ApiResult. The
 * WeChat token call builds its URL from app settings and returns either the token or the service's
 * errmsg. The business-registry call queries by company name, logs every attempt through
 * RecordQueryBusinessCount, and returns the raw JSON on success. Both go through HttpGet, a
 * blocking UTF-8 WebClient download.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using DorveLio.Module;
using Newtonsoft.Json.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 获取微信接口调用凭证 access_token（cgi-bin/token）
        /// </summary>
        private ApiResult GetWxAccess_Token()
        {
            JObject jo;
            try
            {
                jo = JObject.Parse(HttpGet(ConfigurationManager.AppSettings["WxApiUrl"] + "cgi-bin/token?grant_type=client_credential&appid="
                    + ConfigurationManager.AppSettings["WxAppID"] + "&secret=" + ConfigurationManager.AppSettings["WxAppSecret"]));
            }
            catch (Exception ex)
            {
                // A network failure and a body that is not JSON both end here, and the exception
                // text goes back as a showMessage result instead of propagating.
                return new ApiResult { Code = "showMessage", Result = ex.Message };
            }
            // A reply without access_token counts as failure, and its errmsg becomes the message,
            // or null if that is absent too.
            if (jo["access_token"] == null)
            {
                return new ApiResult { Code = "showMessage", Result = jo["errmsg"]?.ToString() };
            }
            return new ApiResult { Code = "ok", Result = jo["access_token"].ToString() };
        }

        /// <summary>
        /// 企查查工商信息查询（按企业名称），记录调用日志
        /// </summary>
        /// <param name="FUserID">查询人</param>
        /// <param name="Search">企业名称</param>
        public ApiResult GetBusinessData(string FUserID, string Search)
        {
            try
            {
                // The search text is escaped so spaces, ampersands and Chinese characters stay
                // inside the keyword parameter; a null search sends an empty keyword.
                string json = HttpGet(ConfigurationManager.AppSettings["BusinessApiUrl"] + "?key=" + ConfigurationManager.AppSettings["BusinessApiKey"]
                    + "&keyword=" + Uri.EscapeDataString(Search ?? ""));
                JObject jo = JObject.Parse(json);
                // Success depends only on the body's status field being the string 200. HTTP
                // errors throw instead and are handled in the catch. Each outcome is logged once
                // before returning.
                if (jo["status"]?.ToString() != "200")
                {
                    RecordQueryBusinessCount(FUserID, Search, false, jo["message"]?.ToString());
                    return new ApiResult { Code = "showMessage", Result = jo["message"]?.ToString() };
                }
                RecordQueryBusinessCount(FUserID, Search, true, null);
                // The whole JSON text is returned unparsed, so the caller extracts the fields it
                // needs.
                return new ApiResult { Code = "ok", Result = json };
            }
            catch (Exception ex)
            {
                RecordQueryBusinessCount(FUserID, Search, false, ex.Message);
                // Exceptions give Code error, while a non-200 status gives showMessage.
                return new ApiResult { Code = "error", Result = ex.Message };
            }
        }

        internal static string HttpGet(string url)
        {
            // WebClient throws WebException on network errors and on non-success HTTP status, so
            // callers wrap this call.
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }
    }
}
