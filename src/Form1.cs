/*
 * Setup window that installs the client package. It proposes a default install folder under the
 * current directory. When the install button is clicked it downloads the update, unpacks
 * update.zip into that folder and puts a shortcut to the configured start program on the desktop.
 * Each step reports to the label, the progress bar and the log through MessPush. The static tjson
 * holds the values read from api_static when the class is first used, and both the constructor and
 * the click handler read it.
 */
using System;
using System.Windows.Forms;

namespace ClientSetup
{
    public partial class Form1 : Form
    {
        public class configClass
        {
            public string ClientName;
            public string ClientText;
            public string StartExe;
            public string version;
        }

        /// <summary>
        /// Set once, when Form1 is first used, so these fields keep the api_static values read at
        /// that moment; version always starts empty here.
        /// </summary>
        public static configClass tjson = new configClass
        {
            ClientName = api_static.ClientName
            ,
            ClientText = api_static.ClientText
            ,
            StartExe = api_static.StartExe
            ,
            version = ""
        };

        public Form1()
        {
            InitializeComponent();
            this.Text = tjson.ClientText;
            // Default install path: for example, a current directory of D:\Tools and a ClientName
            // of X give D:\Tools\X. The user may edit it before clicking.
            textBox1.Text = Environment.CurrentDirectory + "\\" + tjson.ClientName;
        }

        //安装：下载更新包，解压到安装目录，创建桌面快捷方式
        private void button1_Click(object sender, EventArgs e)
        {
            var installPath = textBox1.Text;
            try
            {
                api.debug("开始安装到" + installPath);
                api_update.update(installPath);
                api.UnzipFile(installPath + "\\update.zip", installPath, MessPush);
                api.CreatShortcutToDesktop(tjson.ClientText, installPath + "\\" + tjson.StartExe, installPath, tjson.ClientText);
                MessPush("安装完成", 100);
            }
            catch (Exception ex)
            {
                // The first failing step stops the rest. Its message goes to the log and the
                // label, and the progress bar keeps its last value.
                api.debug(ex.Message);
                label1.Text = ex.Message;
            }
        }

        //显示进度并写安装日志
        private void MessPush(string mess, int pr)
        {
            api.debug(mess);
            label1.Text = mess;
            // ProgressBar.Value throws for values outside Minimum..Maximum, which stay at the
            // default 0..100 because the designer sets neither, so pr must lie in that range.
            progressBar1.Value = pr;
            // The click handler runs on the UI thread, so without Refresh nothing would repaint
            // until the whole install returns.
            Refresh();
        }
    }
}
