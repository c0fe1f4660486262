/*
 * Tests the MMS sample's packer and sender end to end. Packing turns a folder into one archive
 * holding, per file, its name, a zero, a length char, three zeros and its bytes. The tests also
 * check the error messages for blank paths and empty folders, the form that SendMms posts, and a
 * full program run under mono. GatewayListener stands in for the gateway on a free loopback port:
 * it records the one request it gets and sends a fixed reply, so each test can check both what was
 * sent and what was returned.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace SendMmsExample.Tests
{
    public class SendMmsExampleTests
    {
        /// <summary>
        /// Each call makes a fresh, randomly named folder under the temp path, so tests share no
        /// files; the caller deletes it.
        /// </summary>
        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void GetAllBytePacksEachFileAsNameZeroLengthAndBytes()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "1.txt"), "hello mms");
            File.WriteAllBytes(Path.Combine(dir, "2.gif"), new byte[] { 71, 73, 0, 70, 56 });
            // Latin-1 maps each byte to exactly one char, so char counts equal byte counts and the
            // zero byte inside 2.gif survives the round trip.
            Encoding latin1 = Encoding.GetEncoding(28591);
            string archive = latin1.GetString(ReaderFile.getAllByte(dir));
            int total = 0;
            foreach (string path in Directory.GetFiles(dir))
            {
                byte[] bytes = File.ReadAllBytes(path);
                // For 1.txt the entry is "1.txt", a zero, char 9, three zeros and "hello mms",
                // which is 5+1+1+3+9 = 19 chars; 2.gif gives 5+1+1+3+5 = 15, so the archive must
                // be 34 chars.
                string entry = ReaderFile.getFileName(path) + "\0" + (char)bytes.Length + "\0\0\0" + latin1.GetString(bytes);
                // Splitting on the entry yields exactly two pieces only when the entry occurs
                // once.
                Assert.Equal(2, archive.Split(new[] { entry }, StringSplitOptions.None).Length);
                total += entry.Length;
            }
            // Because the entries' lengths add up to the whole archive, it can hold nothing but
            // these entries.
            Assert.Equal(total, archive.Length);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BlankPathsAndEmptyFolderThrowAndNameIsTakenAfterLastBackslash()
        {
            Assert.Equal("文件路径不对！", Assert.Throws<Exception>(() => ReaderFile.getAllByte(" ")).Message);
            string dir = NewFolder();
            Assert.Equal("未找到彩信元素！", Assert.Throws<Exception>(() => ReaderFile.getAllByte(dir)).Message);
            Directory.Delete(dir);
            Assert.Equal("读取彩信元素文件路径出错！", Assert.Throws<Exception>(() => ReaderFile.readFileOne("")).Message);
            // The name is cut after the last backslash even on systems whose separator is a slash.
            Assert.Equal("1.txt", ReaderFile.getFileName(@"C:\mms\sample\1.txt"));
        }

        [Fact]
        public void SendMmsPostsTheFieldsAsAFormAndReturnsTheReply()
        {
            using (GatewayListener gateway = new GatewayListener("ok 已收到 2"))
            {
                // Points MMS_URL at the local listener so the request lands there instead of a
                // real gateway.
                Environment.SetEnvironmentVariable("MMS_URL", gateway.Url);
                string result = ReaderFile.SendMms("7", "acc", "pw", "13800000000", "彩信", "QUJD", "", "9");
                Assert.Equal("POST", gateway.Method);
                Assert.StartsWith("application/x-www-form-urlencoded", gateway.ContentType);
                // The fields must arrive in this order, holding the values exactly as passed, with
                // the empty send time kept as an empty field.
                Assert.Equal("action=send&userid=7&account=acc&password=pw&mobile=13800000000&subject=彩信&content=QUJD&sendTime=&extno=9", gateway.Body);
                Assert.Equal("ok 已收到 2", result);
            }
        }

        [Fact]
        public void MainPacksSampleSendsItAndPrintsTheReply()
        {
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "sample"));
            File.WriteAllText(Path.Combine(dir, "sample", "1.txt"), "first element");
            File.WriteAllText(Path.Combine(dir, "sample", "2.txt"), "second element");
            using (GatewayListener gateway = new GatewayListener("ok 已收到"))
            {
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SendMmsExample.exe") + "\"")
                {
                    WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8
                };
                // Lets Mono resolve Windows-style paths such as backslash-separated sample paths
                // on this file system.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                start.EnvironmentVariables["MMS_URL"] = gateway.Url;
                start.EnvironmentVariables["LANG"] = "C.UTF-8";
                Process process = Process.Start(start);
                // Closing input makes any console read in the program return at once instead of
                // blocking until the timeout.
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(60000), "the program did not end");
                NameValueCollection form = HttpUtility.ParseQueryString(gateway.Body);
                Assert.Equal("demo_account", form["account"]);
                Assert.Equal("13800000000", form["mobile"]);
                Assert.Equal("彩信", form["subject"]);
                // The content field is the archive in Base64, so decoding it must give back both
                // sample files' text.
                string archive = Encoding.ASCII.GetString(Convert.FromBase64String(form["content"]));
                Assert.Contains("first element", archive);
                Assert.Contains("second element", archive);
                Assert.Contains("发送结果=ok 已收到", process.StandardOutput.ReadToEnd());
            }
            Directory.Delete(dir, true);
        }
    }

    // Takes one request on 127.0.0.1 in place of the gateway, keeps it and answers with reply.
    class GatewayListener : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public string Method, ContentType, Body;

        public GatewayListener(string reply)
        {
            // Binding port 0 lets the system choose a free port, which is then handed to
            // HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            // The prefix must end in a slash, so the page name is added only after registration,
            // keeping the URL under that prefix.
            Url += "mms.aspx";
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                Method = context.Request.HttpMethod;
                ContentType = context.Request.ContentType;
                // The request is recorded before the reply is written, so the fields are set once
                // the caller has its response.
                Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] data = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
