// 替身：开发方的更新服务器在此拿不到。这是本机用的小更新服务器（HttpListener，127.0.0.1，端口为第一个参数）：
// GET /ClientUpdate/ClientUpdateDownload/?TheName=X 回答 X 的包的地址（按请求里的主机和端口），
// GET 该地址回答 packages 目录下 X 文件夹打成的 zip；没有的名称回答 404。
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ionic.Zip;

namespace UpdateServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var packages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "packages");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("更新服务器已启动：http://127.0.0.1:" + args[0]);
            while (true)
            {
                var ctx = listener.GetContext();
                var name = ctx.Request.QueryString["TheName"];
                var res = ctx.Response;
                byte[] body;
                if (!Directory.GetDirectories(packages).Select(Path.GetFileName).Contains(name))
                {
                    res.StatusCode = 404;
                    body = Encoding.UTF8.GetBytes("没有这个包：" + name);
                }
                else if (ctx.Request.Url.AbsolutePath == "/ClientUpdate/ClientUpdateDownload/")
                {
                    body = Encoding.UTF8.GetBytes(ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/ClientUpdate/Package/?TheName=" + name);
                }
                else
                {
                    var ms = new MemoryStream();
                    using (var zip = new ZipFile(Encoding.UTF8))
                    {
                        zip.AddDirectory(Path.Combine(packages, name));
                        zip.Save(ms);
                    }
                    res.ContentType = "application/zip";
                    body = ms.ToArray();
                }
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.Close();
            }
        }
    }
}
