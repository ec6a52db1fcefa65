/*
 * Static helpers the installer uses for disks, files, zip archives, shortcuts and logs. File reads
 * and writes pass the path through CheckAnSetrAsSysAbsPath before touching disk. Writes also go
 * through PathDetect, so the folder that holds the file exists first. log builds on getFileContext
 * and SaveFile: it reads the whole log, adds one timestamped line and writes the file back.
 * UnzipFile checks every entry with IsEntryInsideFolder before extracting and reports progress
 * through an optional callback. Both shortcut methods skip creation when the .lnk already exists
 * or when any desktop shortcut already points at the same target.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Threading;
using System.IO.Compression;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Web;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using IWshRuntimeLibrary;//快捷方式
using Ionic;
using Ionic.Zip;
using CommonClass;
namespace ClientSetup
{
    public class api
    {


        /// <summary>
        /// Returns the free space of a drive in megabytes, or 0 when no drive has a matching name.
        /// </summary>
        public static double GetHardDiskFreeSpace(string DiskName)
        {
            double FreeSpace = 0;
            // A letter such as "c" becomes "C:\", the form DriveInfo.Name has for root drives;
            // input that already has a colon never matches, so the method returns 0.
            DiskName = DiskName.ToUpper() + ":\\";
            DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (drive.Name == DiskName)
                {
                    // Divides bytes by 1024*1024: 2147483648 free bytes gives 2048.0.
                    FreeSpace = drive.TotalFreeSpace / 1048576.0;
                    break;
                }
            }
            return FreeSpace;
        }

        /// <summary>
        /// Makes sure the folder holding filePath exists and returns the normalised path. The
        /// folder is the text before the last backslash, so a normalised path with no backslash
        /// makes Substring throw ArgumentOutOfRangeException, and forward slashes are not treated
        /// as separators here.
        /// </summary>
        public static String PathDetect(String filePath)
        {
            filePath = filePath.CheckAnSetrAsSysAbsPath();
            String Dir = filePath.Substring(0, filePath.LastIndexOf("\\"));
            if (!Directory.Exists(Dir))
            {
                Directory.CreateDirectory(Dir);
            }
            return filePath;
        }
        /// <summary>
        /// Overwrites any existing file (append is false) after creating its folder, then blocks
        /// the calling thread for 88 ms, so every call takes at least that long.
        /// </summary>
        public static void SaveFile(String filePath, String context, Encoding myEnCoder)
        {
            
            filePath = filePath.CheckAnSetrAsSysAbsPath();
            filePath = PathDetect(filePath);
            StreamWriter sw = new StreamWriter(filePath, false, myEnCoder);
            sw.Write(context);
            sw.Flush();
            sw.Close();
            sw.Dispose();
            Thread.Sleep(88);
        }

        /// <summary>
        /// UTF-8 overload; a StreamWriter given Encoding.UTF8 writes a byte-order mark at the start
        /// of the file.
        /// </summary>
        public static void SaveFile(String filePath, String context)
        {
            SaveFile(filePath, context, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the whole file as text, or an empty string when the file does not exist, so
        /// callers cannot tell a missing file from an empty one.
        /// </summary>
        public static String getFileContext(String filePath, Encoding myEnCoder)
        {
            filePath = filePath.CheckAnSetrAsSysAbsPath();
            if (System.IO.File.Exists(filePath))
            {
                StreamReader reader = new StreamReader(filePath, myEnCoder);
                var result = reader.ReadToEnd();
                reader.Close();
                return result;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// UTF-8 overload; log reads its files through this one.
        /// </summary>
        public static String getFileContext(String filepath)
        {
            return getFileContext(filepath, Encoding.UTF8);
        }

        #region 解压 压缩 算法
        //解压函数
        public static void UnzipFile(string zipFilePath, string extractPath, Action<string, int> MessPush = null)
        {
            // Only creates the folder named by the part of extractPath before its last backslash.
            PathDetect(extractPath);
            try
            {
                // Entry names are decoded with the system's default ANSI code page instead of
                // UTF-8.
                var options = new ReadOptions { Encoding = Encoding.Default };
                using (var zip = ZipFile.Read(zipFilePath, options))
                {
                    int i = 1;
                    decimal count = Convert.ToDecimal(zip.Count);
                    foreach (ZipEntry e in zip)
                    {
                        // Progress is the 1-based entry index as a percentage, rounded by
                        // Convert.ToInt32: with 3 entries the steps are 33, 67, 100. An empty
                        // archive never enters the loop, so count is never used as a zero divisor.
                        int pr = Convert.ToInt32((decimal)i / count * 100);
                        if (MessPush != null) MessPush("正在解压" + e.FileName, pr);
                        // Entries whose resolved path leaves extractPath, such as names with ..\,
                        // are not written. They are reported only when a callback is supplied.
                        if (IsEntryInsideFolder(extractPath, e.FileName))
                        {
                            // Existing files are replaced without prompting.
                            e.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                        else if (MessPush != null)
                        {
                            MessPush("跳过解压目录之外的文件" + e.FileName, pr);
                        }
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is reported with progress 0 and then rethrown with its original stack,
                // so callers still see the exception.
                if (MessPush != null) MessPush(e.Message, 0);
                throw;
            }

        }

        /// <summary>
        /// True when entryName, combined with folder and fully resolved, stays under folder. A null
        /// or empty folder means the current directory, and the comparison ignores case.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator keeps a sibling with the same prefix from passing: root
            // C:\out\ does not match C:\output\a.txt, but C:\out would.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses .. segments: entry ../a.txt with root C:\out\ resolves to
            // C:\a.txt, so the check fails.
            var target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="shortcutPath">快捷方式存放路径：如桌面目录,程序安装目录，程序菜单组目录，程序启动菜单目录</param>
        /// <param name="apppath">目标文件路径</param>
        /// <param name="WorkingDirectory"></param>
        /// <param name="description"></param>
        public static void CreatShortcut(string shortcutPath, string apppath, string WorkingDirectory,string description)
        {

            // Does nothing when a file already exists at shortcutPath. Otherwise it opens every
            // .lnk on the user's desktop, and if one already targets apppath by exact,
            // case-sensitive comparison it returns without creating anything, even when
            // shortcutPath is outside the desktop.
            if (!System.IO.File.Exists(shortcutPath))
            {
                IWshShell shell = new WshShellClass();

                //遍历已创建桌面快捷方式，如果存在目标文件则不创建桌面快捷方式
                foreach (string shortcut in Directory.GetFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "*.lnk"))
                {
                    // CreateShortcut on an existing .lnk loads it so that TargetPath can be read;
                    // nothing is saved back.
                    IWshShortcut alink = (IWshShortcut)shell.CreateShortcut(shortcut);
                    if (alink.TargetPath == apppath)
                    {
                        return;
                    }
                }

                IWshShortcut shortcut1 = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                //工作目录
                shortcut1.TargetPath = apppath;
                // No arguments are passed, and the target file also supplies the icon.
                shortcut1.Arguments = "";
                shortcut1.Description = description;
                shortcut1.WorkingDirectory = WorkingDirectory;
                shortcut1.IconLocation = apppath;
                //窗口的状态
                shortcut1.WindowStyle = 1;
                // Nothing reaches disk until Save; the assignments above only change the in-memory
                // object.
                shortcut1.Save();
            }
        }
        //创建桌面快捷方式
        public static void CreatShortcutToDesktop(string shortCutName, string exePath, string WorkingDirectory, string description)
        {
            // Builds <Desktop>\<shortCutName>.lnk and applies the same skip rules as
            // CreatShortcut; here the desktop scan covers the folder the shortcut is written to.
            string shortcutFileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), shortCutName + ".lnk");
            //这里是为了避免重复创建桌面快捷方式，所以进行目标文件路径的判断
            if (!System.IO.File.Exists(shortcutFileName))
            {
                IWshShell shell = new WshShellClass();

                //遍历已创建桌面快捷方式，如果存在目标文件则不创建桌面快捷方式
                foreach (string shortcut in Directory.GetFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "*.lnk"))
                {
                    IWshShortcut alink = (IWshShortcut)shell.CreateShortcut(shortcut);
                    if (alink.TargetPath == exePath)
                    {
                        return;
                    }
                }


                IWshShortcut shortcut1 = (IWshShortcut)shell.CreateShortcut(shortcutFileName);
                //工作目录
                shortcut1.TargetPath = exePath;
                shortcut1.Arguments = "";
                shortcut1.Description = description;
                shortcut1.WorkingDirectory = WorkingDirectory;
                shortcut1.IconLocation = exePath;

                shortcut1.WindowStyle = 1;
                shortcut1.Save();
            }
        }
        #endregion

        /// <summary>
        /// Adds one line by reading the entire file and writing it all back, so each call takes
        /// time in proportion to the log's size. Every entry starts with a newline, so a new log
        /// begins with an empty first line.
        /// </summary>
        public static void log(String mess, String path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                // The default location depends on Form1.tjson.ClientName and on the process's
                // current directory, so it moves if the working directory changes.
                path = Environment.CurrentDirectory + "\\" + Form1.tjson.ClientName + "\\log.txt";
            }
            var oldContext = getFileContext(path);
            // The timestamp is in 24-hour format with millisecond precision.
            var context = oldContext + Environment.NewLine + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + mess;
            SaveFile(path, context);
        }
        public static void debug(String mess)
        {
            // The installer log sits in a log subfolder next to log.txt; SaveFile creates that
            // folder through PathDetect.
            String path = Environment.CurrentDirectory + "\\" + Form1.tjson.ClientName + "\\log\\安装日志.txt";
            log(mess, path);
        }

    }
}
