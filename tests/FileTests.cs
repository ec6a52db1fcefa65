/*
 * Exercises api's file helpers: writing and reading text files, the timestamped log, unpacking a
 * zip with progress callbacks, desktop shortcuts and free disk space. Every test works in fresh
 * folders from TestDirs. The shortcut test reads its results back through WshShellClass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IWshRuntimeLibrary;
using Xunit;

namespace ClientSetup.Tests
{
    public class FileTests
    {
        [Fact]
        public void SaveFile_getFileContext_and_log()
        {
            var path = TestDirs.NewFolder() + "\\sub\\a.txt";
            api.SaveFile(path, "内容");
            Assert.Equal("内容", api.getFileContext(path));
            // A file that does not exist reads as an empty string rather than throwing.
            Assert.Equal("", api.getFileContext(TestDirs.NewFolder() + "\\missing.txt"));

            // A slash-rooted path with no backslash is expected to land in the application base
            // directory.
            api.SaveFile("/x.txt", "x");
            Assert.Equal("x", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x.txt")));

            var log = Path.Combine(Environment.CurrentDirectory, "T252WinForm", "log.txt");
            // The log may already hold lines from earlier tests, so only the text appended after
            // before is split and checked.
            var before = File.Exists(log) ? File.ReadAllText(log) : "";
            api.log("第一行");
            api.log("第二行");
            var text = File.ReadAllText(log);
            Assert.StartsWith(before, text);
            var lines = text.Substring(before.Length).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            // Each line is a yyyy-MM-dd HH:mm:ss.fff timestamp, one space, then the message.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} 第一行$", lines[0]);
            Assert.EndsWith(" 第二行", lines[1]);
        }

        [Fact]
        public void UnzipFile_extracts_entries_and_skips_those_outside()
        {
            var dir = TestDirs.NewFolder();
            var zipPath = Path.Combine(dir, "p.zip");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("a.txt", "A");
                zip.AddEntry("sub/b.txt", "B");
                // This entry name climbs out of the target folder and must not be written.
                zip.AddEntry("../x.txt", "X");
                zip.Save(zipPath);
            }
            var target = Path.Combine(dir, "out");
            var messages = new List<Tuple<string, int>>();
            api.UnzipFile(zipPath, target, (m, p) => messages.Add(Tuple.Create(m, p)));

            Assert.Equal("A", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            // Followed literally, ../x.txt would land in dir, next to out.
            Assert.False(File.Exists(Path.Combine(dir, "x.txt")));
            Assert.Equal(new[] { "正在解压a.txt", "正在解压sub/b.txt", "正在解压../x.txt", "跳过解压目录之外的文件../x.txt" }, messages.Select(m => m.Item1));
            // Progress is entry number over entry count, rounded: 1/3 gives 33, 2/3 gives 67 and
            // 3/3 gives 100. The skip notice comes right after the third entry's message and
            // reuses 100.
            Assert.Equal(new[] { 33, 67, 100, 100 }, messages.Select(m => m.Item2));
        }

        [Fact]
        public void UnzipFile_reports_missing_zip()
        {
            var messages = new List<Tuple<string, int>>();
            // A missing zip yields exactly one message at 0 before the FileNotFoundException
            // reaches the caller.
            Assert.Throws<FileNotFoundException>(() => api.UnzipFile(Path.Combine(TestDirs.NewFolder(), "none.zip"), TestDirs.NewFolder(), (m, p) => messages.Add(Tuple.Create(m, p))));
            Assert.Single(messages);
            Assert.Equal(0, messages[0].Item2);
            Assert.NotEmpty(messages[0].Item1);
        }

        [Fact]
        public void Shortcuts_are_made_once_per_target()
        {
            var desktop = TestDirs.Desktop();
            var exe = Path.Combine(TestDirs.NewFolder(), "app.exe");
            api.CreatShortcutToDesktop("快捷一", exe, Path.GetDirectoryName(exe), "说明");
            var lnk = Path.Combine(desktop, "快捷一.lnk");
            Assert.Equal(exe, ((IWshShortcut)new WshShellClass().CreateShortcut(lnk)).TargetPath);

            // The target already has a shortcut, so a second name for the same target must not
            // create another file.
            api.CreatShortcutToDesktop("快捷二", exe, Path.GetDirectoryName(exe), "说明");
            Assert.False(File.Exists(Path.Combine(desktop, "快捷二.lnk")));

            var other = Path.Combine(TestDirs.NewFolder(), "other.exe");
            var otherLnk = Path.Combine(TestDirs.NewFolder(), "other.lnk");
            // CreatShortcut writes to the given path instead of the desktop.
            api.CreatShortcut(otherLnk, other, Path.GetDirectoryName(other), "说明");
            Assert.Equal(other, ((IWshShortcut)new WshShellClass().CreateShortcut(otherLnk)).TargetPath);
        }

        [Fact]
        public void GetHardDiskFreeSpace_of_missing_drive_is_zero()
        {
            // A drive letter that does not exist is expected to give 0 rather than an exception.
            Assert.Equal(0, api.GetHardDiskFreeSpace("q"));
        }
    }
}
