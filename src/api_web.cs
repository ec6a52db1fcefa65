/*
 * Wraps HttpWebRequest for the client's HTTP calls: form posts, SOAP posts, JSON posts, GETs,
 * multipart uploads, image downloads and in-memory stream downloads. The methods ending in 2020
 * return an HttpRes2020 with status code, status text and body. The older methods that return a
 * string either forward to them or return only the body. Most methods treat an HTTP error status
 * as a normal reply by catching a WebException that carries a response, so only failures with no
 * response are thrown. Most requests attach GetClientCertificates' empty collection, so no client
 * certificate is presented.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using System.IO.Compression;
using System.Net;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Web;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using IWshRuntimeLibrary;//快捷方式
using Ionic;
using CommonClass;
using System.Security.Cryptography.X509Certificates;
namespace ClientSetup
{
    public class api_web
    {
        /// <summary>
        /// http网络请求
        /// </summary>
        public class PostOrGet
        {
            /// <summary>
            /// Outcome of a request: the body text (or an exception message when reading the body
            /// failed), the numeric status such as 200 or 404, and the server's status text.
            /// </summary>
            public class HttpRes2020
            {
                public string ResponseText;
                public int StatusCode;
                public string StatusDescription;
            }
            //HttpPost请求
            /// <summary>
            /// Post方式请求服务器
            /// </summary>
            /// <param name="url">url地址</param>
            /// <param name="param">参数</param>
            /// <param name="timeOut">超时时间（以毫秒为单位）</param>
            /// <param name="Referer">请求的url</param>
            /// <returns></returns>
            public static string HttpPost(string url, string param, int timeOut = 36000, string Referer = "")
            {
                // Parses a query-style string into a dictionary that HttpPost2020 encodes again:
                // "a=1&b=x%3Dy" becomes {a:"1", b:"x=y"}, and + decodes to a space. Only the first
                // '=' splits, so later ones stay in the value, and an item with no '=' gets an
                // empty value. A repeated key, including two empty items from "a=1&&&b=2", makes
                // Dictionary.Add throw ArgumentException.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(param))
                {
                    string[] split = param.Split('&');
                    foreach (var item in split)
                    {
                        String[] kv = item.Split(new[] { '=' }, 2);
                        dic.Add(HttpUtility.UrlDecode(kv[0]), kv.Length > 1 ? HttpUtility.UrlDecode(kv[1]) : "");
                    }
                }
                HttpRes2020 res = HttpPost2020(url, dic, "application/x-www-form-urlencoded", false, timeOut, Referer);
                // Only the body is returned; an error status still gives its body text because
                // ErrorReturnImmediately is false.
                return res.ResponseText;
            }
            /// <summary>
            /// Post全面
            /// </summary>
            /// <param name="url"></param>
            /// <param name="param"></param>
            /// <param name="timeOut"></param>
            /// <returns></returns>
            /// 
            public static string HttpPost(string url, Dictionary<string, string> param, int timeOut = 36000, string Referer = "")
            {
                // Skips the parsing step; HttpPost2020 URL-encodes the keys and values.
                HttpRes2020 res = HttpPost2020(url, param, "application/x-www-form-urlencoded", false, timeOut, Referer);
                return res.ResponseText;
            }

            /// <summary>
            /// WebService的Post请求
            /// </summary>
            /// <param name="url"></param>
            /// <param name="xml"></param>
            /// <returns></returns>
            public static string HttpSoap(string url, string xml)
            {
                // Posts the XML unchanged as the UTF-8 body, with PostHttp's fixed 30-second
                // timeout.
                return PostHttp(url, xml, "text/xml; charset=utf-8");
            }


            /// <summary>
            /// 返回证书组
            /// </summary>
            /// <returns></returns>
            private static X509CertificateCollection GetClientCertificates()
            {
                // Always empty, so requests that attach this collection present no client
                // certificate.
                return new X509CertificateCollection();
            }

            private static string PostHttp(string url, string param, string contentType)
            {

                // ContentLength is the UTF-8 byte count, not the character count: "é" is one
                // character but two bytes.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.ClientCertificates = GetClientCertificates();
                req.ContentType = contentType;
                req.Method = "POST";
                req.Timeout = 30000;

                byte[] postData = Encoding.UTF8.GetBytes(param);
                req.ContentLength = postData.Length;

                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(postData, 0, postData.Length);
                }
                HttpWebResponse HttpWResp = null;
                try
                {
                    HttpWResp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // An HTTP error status still carries a body, which is read and returned like a
                    // success. A timeout or DNS failure has no response and is thrown.
                    HttpWResp = (HttpWebResponse)ex.Response;
                }
                StreamReader sr = new StreamReader(HttpWResp.GetResponseStream());
                string result = sr.ReadToEnd();

                HttpWResp.Close();
                sr.Close();

                req.Abort();
                HttpWResp.Close();
                return result;
            }







            /// <summary>
            /// 将接收到的图片数据流转换成Image对象
            /// </summary>
            /// <param name="streamByte"></param>
            /// <returns></returns>

            public static Image ReturnPhoto(byte[] streamByte)
            {
                // The MemoryStream stays open because Image.FromStream needs its stream for the
                // image's whole lifetime. Bytes that GDI+ cannot decode make FromStream throw
                // ArgumentException.
                MemoryStream ms = new MemoryStream(streamByte);

                Image img = Image.FromStream(ms);

                return img;
            }

            /// <summary>
            /// 下载图片（不动）
            /// </summary>
            /// <param name="url"></param>
            /// <param name="param"></param>
            /// <param name="SaveToPath"></param>
            /// <returns></returns>
            public static string HttpDownLoad(string url, string param, string SaveToPath)
            {
                // Posts param as a form body exactly as given, without re-encoding, and saves the
                // image that comes back.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.ClientCertificates = GetClientCertificates();
                req.ContentType = "application/x-www-form-urlencoded";
                req.Method = "POST";
                req.Timeout = 20000;

                byte[] postData = Encoding.UTF8.GetBytes(param);
                req.ContentLength = postData.Length;


                Stream reqStream = req.GetRequestStream();
                reqStream.Write(postData, 0, postData.Length);
                reqStream.Close();

                HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                if (res != null)
                {
                    Stream BackStream = res.GetResponseStream();
                    if (BackStream != null)
                    {
                        string extension = string.Empty;
                        // Only JPEG and PNG map to an extension; any other content type leaves it
                        // empty.
                        switch (res.ContentType)
                        {
                            case "image/jpeg":
                                extension = "jpg";
                                break;
                            case "image/png":
                                extension = "png";
                                break;

                        }
                        // SaveToPath is a format string whose {0} gets the extension: C:\img\a.{0}
                        // with image/png becomes C:\img\a.png, and with any other type C:\img\a. —
                        // this formatted path is what the method returns.
                        SaveToPath = string.Format(SaveToPath, extension);

                        api.PathDetect(SaveToPath);
                        // The file is written only after the body decodes as an image; otherwise
                        // FromStream throws ArgumentException and nothing is saved.
                        Image downImage = System.Drawing.Image.FromStream(BackStream);
                        downImage.Save(SaveToPath);
                        downImage.Dispose();
                    }
                    res.Close();
                }

                return SaveToPath;
            }
            //只下载数据流 刷新网址
            public static void HttpDownLoadAsStreamAndFlush(string url, string param)
            {
                // Sends the form POST, decodes the reply as an image, re-encodes it to JPEG in
                // memory and throws the result away. The caller gets nothing back, so the only
                // effects are the request itself and an exception if the body is not an image.
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.ClientCertificates = GetClientCertificates();
                req.ContentType = "application/x-www-form-urlencoded";
                req.Method = "POST";
                req.Timeout = 20000;

                byte[] postData = Encoding.UTF8.GetBytes(param);
                req.ContentLength = postData.Length;


                Stream reqStream = req.GetRequestStream();
                reqStream.Write(postData, 0, postData.Length);
                reqStream.Close();

                HttpWebResponse res = (HttpWebResponse)req.GetResponse();

                if (res != null)
                {
                    Stream BackStream = res.GetResponseStream();
                    if (BackStream != null)
                    {
                        Image downImage = Image.FromStream(BackStream);
                        MemoryStream ms = new MemoryStream();
                        downImage.Save(ms, ImageFormat.Jpeg);
                        ms.Close();
                        ms = null;
                        downImage.Dispose();
                        downImage = null;
                    }
                    res.Close();
                }
            }


            //HttpGet请求
            /// <summary>
            /// Get方式请求服务器
            /// </summary>
            /// <param name="url"></param>
            /// <returns></returns>
            /// 
            public static string HttpGet(string url, System.Text.Encoding encoding)
            {

                // Any non-success status or network failure makes GetResponse throw WebException,
                // which is not caught here.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);//初始化请求对象
                req.ClientCertificates = GetClientCertificates();
                req.Method = "GET";
                req.Timeout = 20000;
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();//发送请求并获取相应回应数据




                // The body is decoded with the caller's encoding, whatever charset the server
                // declares.
                StreamReader sr = new StreamReader(res.GetResponseStream(), encoding);//读取数据
                string result = sr.ReadToEnd();

                res.Close();
                sr.Close();

                req.Abort();
                res.Close();
                return result;
            }

            public static string HttpGet(string url)
            {
                // UTF-8 overload; api_update uses it to fetch the update address.
                return HttpGet(url, Encoding.UTF8);
            }
            /// <summary>
            /// 判断远程文件是否存在
            /// </summary>
            /// <param name="URL"></param>
            /// <returns></returns>
            /// 
            public static bool CheckRemoteFileExists(string URL, List<string> ContentType = null)
            {
                // True only when the URL answers within 16 seconds and its Content-Type exactly
                // equals one of the listed types. Any exception, including one for a 404, gives
                // false.
                try
                {
                    bool blsok = false;
                    if (ContentType == null)
                    {
                        // By default only JPEG and PNG images count as existing.
                        ContentType = new List<string> { "image/jpeg", "image/png" };
                    }
                    WebRequest tWebRequest = WebRequest.Create(URL);
                    tWebRequest.Timeout = 16000;
                    var res = tWebRequest.GetResponse();
                    // The match is on the exact string, so a header such as "image/jpeg;
                    // charset=..." is not found in the list and the result is false.
                    if (ContentType.IndexOf(res.ContentType) != -1)
                    {
                        blsok = true;
                    }
                    else
                    {
                        blsok = false;
                    }
                    res.Close();
                    tWebRequest.Abort();
                    return blsok;
                }
                catch
                {
                    return false;
                }
            }

            public static HttpRes2020 HttpUploadFile2020(string url, string filePath, string paramName = "file1", string contentType = "image/jpeg", System.Collections.Specialized.NameValueCollection nameValueCollection = null, bool ErrorReturnImmediately = false)
            {
                // The boundary is a run of dashes plus the current tick count in hex, so it
                // changes with each call.
                string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                // Each delimiter starts with the CRLF that ends the previous part, so part bodies
                // need no trailing newline of their own.
                byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                HttpWebRequest web_req = (HttpWebRequest)WebRequest.Create(url);
                web_req.ContentType = "multipart/form-data; boundary=" + boundary;
                web_req.Method = "POST";
                web_req.KeepAlive = true;
                // A 200-second timeout leaves room for slow uploads.
                web_req.Timeout = 200000;
                // Sends the logged-on user's Windows credentials if the server asks for them.
                web_req.Credentials = System.Net.CredentialCache.DefaultCredentials;
                Stream req_stream = web_req.GetRequestStream();


                string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

                if (nameValueCollection != null)
                {
                    //多出部分参数放前面吧 不然好像会导致 貌似 FileStation.Upload.Send 读取 uploadForm.BoundaryRead(); 出的时候出不来
                    foreach (string key in nameValueCollection.Keys)
                    {
                        req_stream.Write(boundarybytes, 0, boundarybytes.Length);
                        string formitem = string.Format(formdataTemplate, key, nameValueCollection[key]);
                        byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                        req_stream.Write(formitembytes, 0, formitembytes.Length);

                    }
                }
                req_stream.Write(boundarybytes, 0, boundarybytes.Length);

                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

                // The filename sent is the full local path as passed in, not just the file's name.
                string header = string.Format(headerTemplate, paramName, filePath, contentType);
                byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                req_stream.Write(headerbytes, 0, headerbytes.Length);

                // The file goes out in 4 KB chunks, so a large file is never held in memory whole.
                FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[4096];
                int bytesRead = 0;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    req_stream.Write(buffer, 0, bytesRead);
                }
                fileStream.Close();

                // The closing delimiter adds "--" after the boundary to end the multipart body.
                byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                req_stream.Write(trailer, 0, trailer.Length);
                req_stream.Close();

                HttpWebResponse web_resp;
                try
                {
                    web_resp = (HttpWebResponse)web_req.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    web_resp = (HttpWebResponse)ex.Response;
                }
                HttpRes2020 res = new HttpRes2020()
                {
                    ResponseText = "",
                    StatusCode = (int)web_resp.StatusCode,
                    StatusDescription = web_resp.StatusDescription
                };
                // With ErrorReturnImmediately, any status other than exactly 200 (201 included)
                // returns at once with an empty ResponseText.
                if (ErrorReturnImmediately && res.StatusCode != 200)
                {
                    web_resp.Close();
                    return res;
                }
                try
                {
                    Stream s = web_resp.GetResponseStream();
                    StreamReader sr = new StreamReader(s);
                    String sReturnString = sr.ReadToEnd();
                    sr.Close();
                    res.ResponseText = sReturnString;
                    web_resp.Close();
                    web_req.Abort();
                    web_req = null;

                    return res;
                }
                catch (Exception e)
                {

                    // When reading fails, ResponseText holds the exception message instead, and
                    // nothing marks it apart from a real body.
                    res.ResponseText = e.Message;
                    return res;
                }
                finally
                {
                    web_req = null;
                }
            }
            ///<summary>
            /// 获得远程文件流
            /// </summary>
            /// <returns></returns>
            public static HttpRes2020 HttpPost2020(string url, Dictionary<string, string> param, string contentType = "application/x-www-form-urlencoded", bool ErrorReturnImmediately = false, int timeOut = 36000, string Referer = "")
            {
                // Setting Proxy to null bypasses any system proxy, so the request always goes
                // direct; the Referer header defaults to empty.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);//初始化请求对象
                req.Referer = Referer;
                req.ClientCertificates = GetClientCertificates();
                req.Proxy = null;
                req.ContentType = contentType;
                req.Method = "POST";
                req.Timeout = timeOut;

                // The body is always URL-encoded pairs joined by '&', whatever contentType says:
                // {"a":"1 2","b":"x&y"} becomes a=1+2&b=x%26y. An empty dictionary sends an empty
                // body.
                var postParam = new List<string>();
                foreach (var item in param)
                {
                    postParam.Add(HttpUtility.UrlEncode(item.Key) + "=" + HttpUtility.UrlEncode(item.Value));
                }
                byte[] postData = Encoding.UTF8.GetBytes(string.Join("&", postParam.ToArray()));
                req.ContentLength = postData.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(postData, 0, postData.Length);
                }


                HttpWebResponse HttpWResp = null;

                try
                {
                    HttpWResp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    HttpWResp = (HttpWebResponse)ex.Response;
                }

                HttpRes2020 res = new HttpRes2020()
                {
                    ResponseText = "",
                    StatusCode = (int)HttpWResp.StatusCode,
                    StatusDescription = HttpWResp.StatusDescription
                };
                // Same early-return rule as the upload: only exactly 200 goes on to read the body.
                if (ErrorReturnImmediately && res.StatusCode != 200)
                {
                    HttpWResp.Close();
                    return res;
                }
                try
                {
                    StreamReader sr = new StreamReader(HttpWResp.GetResponseStream());
                    string result = sr.ReadToEnd();
                    res.ResponseText = result;
                    sr.Close();
                    req.Abort();
                    HttpWResp.Close();
                    return res;
                }
                catch (Exception e)
                {
                    // The connection is still released before the read error is returned as
                    // ResponseText.
                    res.ResponseText = e.Message;
                    req.Abort();
                    HttpWResp.Close();
                    return res;
                }
                finally
                {
                    req = null;
                }
            }
            /// <summary>
            /// 发送Json信息来获取服务器内容  发送Json （无法上传图片 无法上传这种超长大文件 文件处理简单） 
            /// </summary>
            /// <param name="url"></param>
            /// <param name="tjson"></param>
            /// <param name="ErrorReturnImmediately">服务器返回错误时,立即返回</param>
            /// <param name="timeOut">默认30秒超时</param>
            /// <returns></returns>
            public static HttpRes2020 PostJson2020(string url, Object tjson, bool ErrorReturnImmediately = false, int timeOut = 30000)
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.ClientCertificates = GetClientCertificates();
                req.ContentType = "application/json; charset=utf-8";
                req.Method = "POST";
                req.Timeout = timeOut;
                // The Serialize extension turns tjson into JSON with "yyyy-MM-dd" as the date
                // format, and the UTF-8 byte length becomes ContentLength.
                var reqDataJSON = tjson.Serialize("yyyy-MM-dd");
                byte[] postData = Encoding.UTF8.GetBytes(reqDataJSON);
                req.ContentLength = postData.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(postData, 0, postData.Length);
                }



                HttpWebResponse HttpWResp = null;

                try
                {
                    HttpWResp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    HttpWResp = (HttpWebResponse)ex.Response;
                }

                HttpRes2020 res = new HttpRes2020()
                {
                    ResponseText = "",
                    StatusCode = (int)HttpWResp.StatusCode,
                    StatusDescription = HttpWResp.StatusDescription
                };
                if (ErrorReturnImmediately && res.StatusCode != 200)
                {
                    HttpWResp.Close();
                    return res;
                }
                try
                {
                    StreamReader sr = new StreamReader(HttpWResp.GetResponseStream());
                    string result = sr.ReadToEnd();
                    res.ResponseText = result;
                    sr.Close();
                    req.Abort();
                    HttpWResp.Close();
                    return res;
                }
                catch (Exception e)
                {
                    res.ResponseText = e.Message;
                    req.Abort();
                    HttpWResp.Close();
                    return res;
                }
                finally
                {
                    req = null;
                }
            }

            /// <summary>
            /// 发送Json信息来获取服务器内容  发送Json （无法上传图片 无法上传这种超长大文件 文件处理简单） 
            /// </summary>
            /// <param name="url"></param>
            /// <param name="tjson"></param>
            /// <param name="timeOut">默认30秒超时</param>
            /// <returns></returns>
            public static string PostJson(string url, Object tjson, int timeOut = 30000)
            {


                // Returns the body even for error statuses, because ErrorReturnImmediately is
                // false.
                return PostJson2020(url, tjson, ErrorReturnImmediately: false, timeOut: timeOut).ResponseText;

            }
            /// <summary>
            /// Loads a response into memory. The JSON Content-Type is set even for GET, and a body
            /// is written only when tjson is given. With Method GET and a body, HttpWebRequest
            /// throws ProtocolViolationException.
            /// </summary>
            public static MemoryStream GetStream(string url, Object tjson = null, int timeOut = 30000, string Method = "GET", System.Net.WebProxy proxy = null)
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.ClientCertificates = GetClientCertificates();
                // Without a proxy argument the request keeps the default system proxy, unlike
                // HttpPost2020.
                if (proxy!=null)
                {
                    req.Proxy = proxy;
                }
                
                req.ContentType = "application/json; charset=utf-8";
                req.Method = Method;
                req.Timeout = timeOut;
                if(tjson!=null)
                {
                    var reqDataJSON = tjson.Serialize("yyyy-MM-dd");
                    byte[] postData = Encoding.UTF8.GetBytes(reqDataJSON);
                    req.ContentLength = postData.Length;
                    using (Stream reqStream = req.GetRequestStream())
                    {
                        reqStream.Write(postData, 0, postData.Length);
                    }
                }
                


                HttpWebResponse HttpWResp = null;

                try
                {
                    HttpWResp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException ex)
                {
                    // This catch has no filter. When the failure has no response, HttpWResp
                    // becomes null, the next block throws, and the method returns null.
                    HttpWResp = (HttpWebResponse)ex.Response;
                }
                try
                {
                    var resStream = HttpWResp.GetResponseStream();
                    var ret = resStream.StreamToMemoryStream();
                    req.Abort();
                    HttpWResp.Close();
                    return ret;
                }
                catch (Exception)
                {
                    req.Abort();
                    if (HttpWResp != null) HttpWResp.Close();
                    // Null means no usable response; an HTTP error that carries a body still
                    // returns that body.
                    return null;
                }
                finally
                {
                    req = null;
                }
            }
        }
    }
}
