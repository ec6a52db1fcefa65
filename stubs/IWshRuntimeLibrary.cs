// 替身：Windows Script Host 的 COM 快捷方式对象（此机器没有 COM）。
// Save() 把属性以 名称=值 的行写入快捷方式文件，CreateShortcut 打开已有文件时读回。
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IWshRuntimeLibrary
{
    public interface IWshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShellClass : IWshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public WshShortcut(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var i = line.IndexOf('=');
                    if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
                }
            }
        }

        private string Get(string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : "";
        }

        public string TargetPath { get { return Get("TargetPath"); } set { values["TargetPath"] = value; } }
        public string Arguments { get { return Get("Arguments"); } set { values["Arguments"] = value; } }
        public string Description { get { return Get("Description"); } set { values["Description"] = value; } }
        public string WorkingDirectory { get { return Get("WorkingDirectory"); } set { values["WorkingDirectory"] = value; } }
        public string IconLocation { get { return Get("IconLocation"); } set { values["IconLocation"] = value; } }
        public int WindowStyle { get { int style; int.TryParse(Get("WindowStyle"), out style); return style; } set { values["WindowStyle"] = value.ToString(); } }

        public void Save()
        {
            // Writes plain Name=value text lines, unlike Windows Script Host, which saves a binary
            // shell-link (.lnk) file.
            File.WriteAllLines(path, values.Select(kv => kv.Key + "=" + kv.Value));
        }
    }
}
