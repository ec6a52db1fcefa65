/*
 * Runs the whole install through a real Form1. The first run targets a port with nothing listening
 * and expects failure in the label and in err.txt. The second run starts UpdateServer.exe in this
 * process and checks the unpacked files, the desktop shortcut and the install log. Install fills
 * the path box, clicks the button and returns the label text.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using Xunit;

namespace ClientSetup.Tests
{
    public class InstallTests
    {
        // 在 Form1 里按“安装”，另开线程关掉 update 弹出的网址消息框
        static string Install(string installPath)
        {
            // PerformClick runs the whole install on this thread, so a modal box opened during it
            // would block forever. The closer thread posts a check every 200 ms through
            // BeginInvoke, which the modal box's own message loop runs, and closes the last form
            // in OpenForms unless it is this one.
            using (var form = new Form1())
            {
                form.Show();
                form.Controls["textBox1"].Text = installPath;
                var done = false;
                var closer = new Thread(() =>
                {
                    while (!done)
                    {
                        Thread.Sleep(200);
                        form.BeginInvoke((Action)(() =>
                        {
                            // done may turn true while this delegate waits in the queue, so the
                            // check keeps it from closing anything after the click has returned.
                            if (done) return;
                            var last = Application.OpenForms[Application.OpenForms.Count - 1];
                            if (last != form) last.Close();
                        }));
                    }
                });
                closer.Start();
                ((Button)form.Controls["button1"]).PerformClick();
                // Setting done stops the loop, and Join waits for the thread so nothing is posted
                // once the using block disposes the form.
                done = true;
                closer.Join();
                // The label holds either the last MessPush text or the exception message, so it
                // tells success from failure.
                return form.Controls["label1"].Text;
            }
        }

        [Fact]
        public void Install_from_the_update_server()
        {
            var desktop = TestDirs.Desktop();

            // Nothing listens on this just-freed port yet, so this first install must fail.
            var port = TestServer.FreePort();
            api_static.Server = "http://127.0.0.1:" + port;
            var status = Install(TestDirs.NewFolder() + "\\app");
            Assert.NotEqual("安装完成", status);
            Assert.NotEmpty(status);
            // The failed request URL is expected in err.txt in the base directory.
            Assert.Contains(api_static.Server + "/ClientUpdate/ClientUpdateDownload/?TheName=T252WinForm", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "err.txt")));

            // The update server runs inside this process on a background thread, so it ends with
            // the test run. The loop below waits up to 50 × 100 ms = 5 s for its port to accept a
            // connection.
            new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe"), new[] { port.ToString() })) { IsBackground = true }.Start();
            for (var i = 0; i < 50; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; } catch (SocketException) { Thread.Sleep(100); }
            }
            // A new folder keeps leftovers of the failed run from affecting the checks.
            var installPath = TestDirs.NewFolder() + "\\app";
            Assert.Equal("安装完成", Install(installPath));
            Assert.True(File.Exists(installPath + "\\WinFormCef财务.exe"));
            Assert.True(File.Exists(installPath + "\\config\\client.ini"));
            // Reading the shortcut back gives the TargetPath it was saved with.
            var lnk = (IWshShortcut)new WshShellClass().CreateShortcut(Path.Combine(desktop, "T252申报助手.lnk"));
            Assert.Equal(installPath + "\\WinFormCef财务.exe", lnk.TargetPath);

            // Each log line is a timestamp, a space and the message. The last line must be the
            // final MessPush text.
            var log = File.ReadAllText(Path.Combine(Environment.CurrentDirectory, "T252WinForm", "log", "安装日志.txt"));
            Assert.Contains(" 开始安装到" + installPath, log);
            Assert.Contains(" 正在解压config/client.ini", log);
            Assert.EndsWith(" 安装完成", log);
        }
    }
}
