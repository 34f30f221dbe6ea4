/*
 * Exercises the image-upload and content-check operations. Uploads go over HTTP to a separately
 * launched service program, with a WeChat stub process running beside it, while the text and image
 * checks call CRMApi in process. Upload answers are decoded twice: Post unwraps the JSON string
 * the service returns, and Json parses the object inside it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace DorveLio.Tests
{
    public class J43_ContentCheckAndUploadTests : ServiceTest
    {
        /// <summary>
        /// Five levels up from the test assembly's folder; the stub's and the service's build
        /// outputs are located relative to it.
        /// </summary>
        static readonly string Built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../");

        /// <summary>POSTs a body to a CRMApi operation of the start program; returns its JSON answer {"Code":..,"Result":..}.</summary>
        static string Post(string operation, byte[] body, string contentType)
        {
            using (var client = new WebClient())
            {
                client.Headers["Content-Type"] = contentType;
                return JsonConvert.DeserializeObject<string>(Encoding.UTF8.GetString(client.UploadData(StartProgram.Api + operation, body)));
            }
        }

        /// <summary>A multipart/form-data body with one file field, as wx.uploadFile sends it.</summary>
        static byte[] Multipart(string fileName, byte[] content)
        {
            // The boundary XyZb must match the one callers put in the Content-Type header, and the
            // file name is spliced in as given.
            byte[] head = Encoding.UTF8.GetBytes("--XyZb\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: image/png\r\n\r\n");
            return head.Concat(content).Concat(Encoding.UTF8.GetBytes("\r\n--XyZb--\r\n")).ToArray();
        }

        [Fact]
        public void MiniProgramUploadsImagesIntoTheWebRootsMonthFolder()
        {
            var weChat = Process.Start(new ProcessStartInfo("mono", "\"" + Path.GetFullPath(Built + "stubs/WeChat/bin/Debug/net48/WeChatStub.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            try
            {
                // Blocks until the stub prints its first line, so the service program is not
                // started before the stub has reached that point.
                weChat.StandardOutput.ReadLine();
                using (new StartProgram())
                {
                    byte[] image = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 255, 13, 10 };
                    // The month is not zero-padded, so month 3 yields "/3/" in the expected path.
                    string month = DateTime.Now.Year + "/" + DateTime.Now.Month + "/";
                    foreach (string folder in new[] { "file/", "file/workserver/" })
                    {
                        var answer = Json(Post(folder == "file/" ? "ImageUpload" : "WorkServerImageUpload", Multipart("照片.png", image), "multipart/form-data; boundary=XyZb"));
                        string url = (string)answer["Result"];
                        Assert.Matches("^https://api.crm-host.example/" + folder + month + "[0-9a-f-]{36}\\.png$", url);
                        string saved = Path.GetFullPath(Built + "002_DorveLioWCFService/bin/Debug/net48/www/" + url.Substring(29));
                        Assert.Equal(image, File.ReadAllBytes(saved));
                        // Deleting the file keeps repeated runs from leaving uploads behind.
                        File.Delete(saved);
                    }
                    foreach (string upload in new[] { "ImageUpload", "WorkServerImageUpload" })
                        Assert.Equal("只能上传图片文件", (string)Json(Post(upload, Multipart("a.aspx", image), "multipart/form-data; boundary=XyZb"))["Result"]);
                    Assert.Equal("ok", (string)Json(Post("ImgSecCheck", Multipart("a.png", image), "multipart/form-data; boundary=XyZb"))["Code"]);
                    // An empty body that is not multipart is answered with showMessage instead of
                    // being stored.
                    Assert.Equal("showMessage", (string)Json(Post("ImageUpload", new byte[0], "application/octet-stream"))["Code"]);
                }
            }
            finally
            {
                // This runs even when an assertion fails, so the stub process does not outlive the
                // test.
                weChat.Kill();
                weChat.WaitForExit();
            }
        }

        [Fact]
        public void TextIsCheckedAgainstWeChatsFlaggedWords()
        {
            Assert.Equal("ok", (string)Json(Api.TextSecCheck("明天去客户现场调试"))["Code"]);
            Assert.Equal("{\"Code\":\"showMessage\",\"Result\":\"含有违法违规内容\"}", Api.TextSecCheck("这里有违禁词"));
            Assert.Equal("ok", (string)Json(Api.ImgSecCheck(new MemoryStream(new byte[] { 1, 2, 3 })))["Code"]);
        }
    }
}
