using System;
using System.Drawing.Imaging;
using System.Threading;
using System.IO.Compression;
using System.Net;
using System.Dynamic;
using System.Web;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using IWshRuntimeLibrary;//快捷方式
using Ionic;
using CommonClass;
namespace ClientSetup
{
    public class api_update
    {
        #region 更新相关
        public static void update(String installPath)
        {

            Form1.configClass tjson = new Form1.configClass
            {
                ClientName = ""
                ,
                ClientText = ""
                ,
                StartExe = ""
                ,
                version = ""
            };
            tjson.ClientName = api_static.ClientName;
            tjson.ClientText = api_static.ClientText;
            tjson.StartExe = api_static.StartExe;


            var zipurl = "";
            var url = api_static.Server + "/ClientUpdate/ClientUpdateDownload/?TheName=" + tjson.ClientName;
            try
            {

                if (url.IndexOf("?") == -1)
                {
                    url += string.Format("?c={0}", DateTime.Now.Millisecond);
                }
                System.Windows.Forms.MessageBox.Show(url);
                zipurl = api_web.PostOrGet.HttpGet(url);
            }
            catch (Exception e)
            {
                // The error text is the request URL, then any reply text already received, then
                // the exception message. The path still passes through SaveFile's normalisation.
                api.SaveFile("/err.txt", url + zipurl + Environment.NewLine + e.Message);
                throw e;
            }
            var localzip = installPath + "\\update.zip";
            api.PathDetect(localzip);
            using (WebClient webClient = new WebClient())
            {
                // The reply body is used unchanged as the download address, so it must be an
                // absolute URI or new Uri throws UriFormatException.
                webClient.DownloadFile(new Uri(zipurl), localzip);
            }
            System.Threading.Thread.Sleep(200);
        }
        #endregion
    }
}
