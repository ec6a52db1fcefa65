// 替身：开发方自己的公共类库 CommonClass 在此拿不到，这里只写本程序调用到的三个扩展方法。
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CommonClass
{
    public static class CommonExtensions
    {
        /// <summary>
        /// 已是 \ 形式的路径原样返回；网站形式的路径（/x.txt、~/x.txt）转为程序目录下的绝对路径
        /// </summary>
        public static string CheckAnSetrAsSysAbsPath(this string path)
        {
            if (path.Contains("\\"))
            {
                return path;
            }
            var rest = path.TrimStart('~').TrimStart('/').Replace('/', '\\');
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + "\\" + rest;
        }

        /// <summary>
        /// 对象转 JSON，日期按给定格式输出
        /// </summary>
        public static string Serialize(this object obj, string dateFormat)
        {
            return JsonConvert.SerializeObject(obj, new IsoDateTimeConverter { DateTimeFormat = dateFormat });
        }

        /// <summary>
        /// 整个流复制到 MemoryStream，位置归零
        /// </summary>
        public static MemoryStream StreamToMemoryStream(this Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            return ms;
        }
    }
}
