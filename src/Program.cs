/*
 * Collects every file in the sample folder under the working directory into one packed byte block.
 * It Base64-encodes and URL-encodes that block, sends it with a URL-encoded subject through
 * ReaderFile.SendMms, and prints the server reply.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace SendMmsExample
{
    class Program
    {
        static void Main(string[] args)
        {
            string dir = Directory.GetCurrentDirectory() + "\\sample";//当前路径；
            byte[] b = ReaderFile.getAllByte(dir);
            // Base64 text can contain plus, slash and equals signs, so it is URL-encoded before
            // going into the form body.
            string content = HttpUtility.UrlEncode(Convert.ToBase64String(b));
            string result = ReaderFile.SendMms("", "demo_account", "YOUR_PASSWORD", "13800000000", HttpUtility.UrlEncode("彩信"), content, "", "");
            Console.WriteLine("发送结果=" + result);
            Console.ReadLine();
        }
        public static void read()
        {
            byte[] fileBytes = File.ReadAllBytes(@"d:\bb.tms");
            string fileContent = Encoding.UTF8.GetString(fileBytes);
            Console.WriteLine(fileContent);

        }
    }
}
