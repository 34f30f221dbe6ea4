// 替身：微信小程序服务端接口（api.weixin.qq.com 的 cgi-bin/token、sns/jscode2session、wxa/msg_sec_check）
// 和企查查的按企业名称查询工商信息，在 127.0.0.1 上应答 CRM 后端的调用（经 WxApiUrl、BusinessApiUrl 设置到达）。
// 认可的 appid、secret、key 取自配置（WxAppID、WxAppSecret、BusinessApiKey，未配置则不校验），
// 敏感词与企业取自 data.json。用 TcpListener 而非 HttpListener：TextSecCheck/ImgSecCheck 发送 "Host: https"，
// Mono 的 HttpListener 只有监听全部网卡时才接受这样的请求。
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeChatStub
{
    public class Server
    {
        readonly string token = Guid.NewGuid().ToString("N");
        readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
        TcpListener listener;
        string basePath;

        static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"] ?? "8091") + "/";
            var server = new Server();
            server.Start(prefix);
            Console.WriteLine("WeChat / business lookup stand-in: " + prefix);
            if (Console.IsInputRedirected)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            Console.ReadLine();
            server.Stop();
        }

        /// <summary>
        /// 在 prefix（如 http://127.0.0.1:8091/）的端口上开始应答，路径相对于 prefix 的路径
        /// </summary>
        public void Start(string prefix)
        {
            Uri uri = new Uri(prefix);
            basePath = uri.AbsolutePath;
            listener = new TcpListener(IPAddress.Loopback, uri.Port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ => Serve(client));
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    int b = stream.ReadByte();
                    if (b < 0) return;
                    head.Append((char)b);
                }
                string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Func<string, string> header = name => lines.Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                    .Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault();
                if (string.Equals(header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                // The body length comes only from Content-Length, so a chunked request body is not
                // read and counts as empty, unlike a full HTTP server.
                byte[] body = new byte[int.Parse(header("Content-Length") ?? "0")];
                for (int read = 0, n; read < body.Length; read += n)
                {
                    if ((n = stream.Read(body, read, body.Length - read)) == 0) return;
                }
                string[] request = lines[0].Split(' ');
                Console.WriteLine(request[0] + " " + request[1]);
                Uri url = new Uri(new Uri("http://127.0.0.1/"), request[1]);
                string path = url.AbsolutePath.StartsWith(basePath) ? url.AbsolutePath.Substring(basePath.Length) : url.AbsolutePath;
                // not HttpUtility.ParseQueryString: under Mono it swaps in System.Web's configuration, emptying the appSettings of
                // the process that hosts this stand-in (the tests)
                var query = new NameValueCollection();
                foreach (string pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                    query.Add(Uri.UnescapeDataString(pair.Split('=')[0]), Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1).Replace('+', ' ')));
                byte[] answer = Encoding.UTF8.GetBytes(Answer(path.Trim('/'), query, Encoding.UTF8.GetString(body)));
                Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
            }
        }

        string Answer(string path, NameValueCollection query, string body)
        {
            string appId = ConfigurationManager.AppSettings["WxAppID"], secret = ConfigurationManager.AppSettings["WxAppSecret"];
            switch (path)
            {
                case "cgi-bin/token":
                case "sns/jscode2session":
                    // When WxAppID or WxAppSecret is not configured, any appid or secret is
                    // accepted, unlike the real service, which checks both on every call.
                    if (appId != null && query["appid"] != appId) return Error(40013, "invalid appid");
                    if (secret != null && query["secret"] != secret) return Error(40125, "invalid appsecret");
                    if (path == "cgi-bin/token") return JsonConvert.SerializeObject(new { access_token = token, expires_in = 7200 });
                    if (string.IsNullOrEmpty(query["js_code"])) return Error(41008, "missing code");
                    return JsonConvert.SerializeObject(new { openid = "o" + Hash("openid:" + query["js_code"]).Substring(0, 27), session_key = Hash("session:" + query["js_code"]) });
                case "wxa/msg_sec_check":
                    // One token serves the whole process and never lapses, despite the expires_in
                    // of 7200 it reports, whereas a real access token stops working after that
                    // many seconds.
                    if (query["access_token"] != token) return Error(40001, "invalid credential, access_token is invalid or not latest");
                    string content;
                    try
                    {
                        content = (string)JObject.Parse(body)["content"] ?? "";
                    }
                    catch (JsonException)
                    {
                        return Error(47001, "data format error");
                    }
                    return data["flagged"].Any(w => content.Contains((string)w)) ? Error(87014, "risky content") : Error(0, "ok");
                case "business":
                    string key = ConfigurationManager.AppSettings["BusinessApiKey"];
                    if (key != null && query["key"] != key) return JsonConvert.SerializeObject(new { status = "101", message = "key 无效" });
                    var items = data["companies"].Where(c => ((string)c["name"]).Contains(query["keyword"] ?? "")).ToList();
                    return JsonConvert.SerializeObject(new { status = "200", message = "查询成功", data = new { num = items.Count, items } });
            }
            return Error(-1, "unknown api: " + path);
        }

        static string Error(int code, string message)
        {
            return JsonConvert.SerializeObject(new { errcode = code, errmsg = message });
        }

        static string Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
