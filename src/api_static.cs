/*
 * Fixed client identity and update server address that api_update copies into its request; every
 * field is public, static and writable.
 */
using System.Drawing.Imaging;
using System.Dynamic;
using System.Web;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace ClientSetup
{
    class api_static
    {
        public static string AppName = "T252";
        public static string ClientName = "T252WinForm";
        public static string ClientText = "T252申报助手";
        public static string StartExe = "WinFormCef财务.exe";
        public static string Server = "https://clientupdate.example";
    }
}
