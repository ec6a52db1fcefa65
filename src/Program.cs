/*
 * Entry point: an optional first argument replaces api_static.Server before the setup window
 * opens, so the install it runs talks to that server.
 */
using System;
using System.Windows.Forms;

namespace ClientSetup
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。第一个参数为更新服务器地址，替换 api_static.Server
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                api_static.Server = args[0];
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
