/*
 * Builds a packed payload from a folder's files and posts it as a form request. For each file,
 * getAllByte writes the ASCII file name ending in a zero byte, then a four-byte length, then the
 * file's raw bytes; getFileName and readFileOne supply the name and the bytes. SendMms joins the
 * fields into a form body and returns the response text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SendMmsExample
{
    public class ReaderFile
    {
        public static byte[] getAllByte(string MmsElementUrl)
        {
            if (string.IsNullOrWhiteSpace(MmsElementUrl))
            {
                throw new Exception("文件路径不对！");
            }
            byte[] files = null;
            MemoryStream ms = new MemoryStream();
            // Only top-level files are packed, in the order GetFiles returns them.
            string[] flist = Directory.GetFiles(MmsElementUrl);
            if (!(flist.Length > 0))
            {
                throw new Exception("未找到彩信元素！");
            }
            foreach (string furl in flist)
            {
                // A file named a.jpg gives the bytes of a.jpg plus one zero byte; ASCII encoding
                // turns non-ASCII name characters into question marks.
                string filename = getFileName(furl) + "\0";
                files = Encoding.ASCII.GetBytes(filename);
                ms.Write(files, 0, files.Length);
                files = readFileOne(furl);
                // BitConverter uses machine byte order, so on a little-endian machine a 1000-byte
                // file gives E8 03 00 00.
                ms.Write(BitConverter.GetBytes(files.Length), 0, 4);
                ms.Write(files, 0, files.Length);
                ms.Flush();
            }
            files = ms.ToArray();
            ms.Close();
            return files;
        }
        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string getFileName(string path)
        {
            // With no backslash, LastIndexOf returns -1, l becomes 0, and the whole path is
            // returned.
            int l = path.LastIndexOf("\\") + 1;
            return path.Substring(l, path.Length - l);
        }
        /// <summary>
        /// 彩信文件读取
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static byte[] readFileOne(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new Exception("读取彩信元素文件路径出错！");
            }
            return File.ReadAllBytes(path);

        }
        public static string SendMms(string userid, string account, string password, string mobile, string subject, string content, string sendTime, string extno)
        {
            string url = Environment.GetEnvironmentVariable("MMS_URL") ?? "http://203.0.113.5/mms.aspx";
            // Values go in unchanged, so callers URL-encode anything with reserved characters, as
            // Main does for subject and content.
            string param = "action=send&userid=" + userid + "&account=" + account + "&password=" + password + "&mobile=" + mobile + "&subject=" + subject + "&content=" + content + "&sendTime=" + sendTime + "&extno=" + extno;
            byte[] bs = Encoding.UTF8.GetBytes(param);
            string responseData = string.Empty;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "post";
            req.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
            req.ContentLength = bs.Length;
            Stream reqStream = req.GetRequestStream();
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Flush();
            reqStream.Close();
            // An HTTP error status makes GetResponse throw a WebException.
            using (WebResponse wr = req.GetResponse())
            using (StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.UTF8))
            {
                responseData = sr.ReadToEnd();
            }
            return responseData;
        }
    }
}
