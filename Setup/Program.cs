/*
 * Runs an installer named in SetupConfig.xml and then polls for up to about two minutes until a
 * named process appears. After the installer exits, it copies the .appref-ms shortcuts from a
 * Start-menu folder to the desktop. If the process was found, it copies the listed files next to
 * that process's executable and the listed shortcut files into the Start-menu folder. Main sets
 * both static path fields before it calls CreateDesktopShortCut, which depends on them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using System.Collections.Generic;

namespace Setup
{
    class Program
    {
        /// <summary>
        /// Start-menu Programs subfolder with no trailing separator, set in Main before use.
        /// </summary>
        static string startPath = "";
        /// <summary>
        /// Desktop folder that ends with a backslash, so file names can be appended directly.
        /// </summary>
        static string desktopPath = "";

        /// <summary>
        /// Existing desktop files with the same name are skipped, so a rerun leaves earlier desktop
        /// shortcuts unchanged.
        /// </summary>
        private static void CreateDesktopShortCut()
        {
            if (Directory.Exists(startPath))
            {
                //搜索所有快捷方式文件
                string[] shortCutFiles = Directory.GetFiles(startPath, "*.appref-ms");
                if (shortCutFiles.Length > 0)
                {
                    //在桌面上不存在快捷方式时才新建
                    for (int i = 0; i < shortCutFiles.Length; i++)
                    {
                        FileInfo fi = new FileInfo(shortCutFiles[i]);
                        if (!File.Exists(desktopPath + fi.Name))
                        {
                            fi.CopyTo(desktopPath + fi.Name);
                        }
                    }
                }
            }
        }

        static void Main(string[] args)
        {
            // Does nothing unless the only argument is exactly -install.
            if (args.Length == 1 && args[0].Equals("-install"))
            {
                string FileName = @"SetupConfig.xml";
                // The path is relative, so the config is looked up in the current working
                // directory, and without it the program exits silently.
                if (!File.Exists(FileName)) { return; }
                startPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                if (!startPath.EndsWith(@"\")) { startPath += @"\"; }
                startPath += "ObnoTix";

                desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (!desktopPath.EndsWith(@"\")) { desktopPath += @"\"; }
                //解析Xml里面的程序名称，运行程序，等待程序运行完成，获得Xml里面的Process名称，再次运行程序，等待程序运行完成，复制文件，完成
                XmlDocument doc = new XmlDocument();
                doc.Load(FileName);
                string InstallerName = "";
                string ProcessName = "";
                List<string> Files = new List<string>();
                List<string> ShortCutFiles = new List<string>();
                // Only element children of configuration are selected, so the cast to XmlElement
                // below holds.
                XmlNodeList lists = doc.SelectSingleNode("configuration").SelectNodes("*");

                foreach (XmlNode node in lists)
                {
                    XmlElement xe = (XmlElement)node;

                    // If several RunFile elements have id 0, the last one wins.
                    if (xe.Name.Equals("RunFile") && xe.GetAttribute("id") == "0")
                    {
                        InstallerName = xe.GetAttribute("name");
                        ProcessName = xe.GetAttribute("Process");
                    }
                    else if (xe.Name.Equals("CopyFile"))
                    {
                        Files.Add(xe.GetAttribute("name"));
                    }
                    else if (xe.Name.Equals("ShortCutFile"))
                    {
                        ShortCutFiles.Add(xe.GetAttribute("name"));
                    }
                }

                // Both attributes are required, and an empty or missing one skips the whole
                // install.
                if (InstallerName != "" && ProcessName != "")
                {
                    Console.WriteLine("正在执行安装程序......");
                    Process p = new Process();
                    p.StartInfo.FileName = InstallerName;
                    p.Start();
                    // The installer exiting does not mean the application is running, so the loop
                    // below polls: one first check, then up to 119 more at one-second intervals.
                    p.WaitForExit();
                    Process[] processes = Process.GetProcessesByName(ProcessName);
                    for (int i = 1; processes.Length == 0 && i < 120; i++)
                    {
                        Thread.Sleep(1000);
                        processes = Process.GetProcessesByName(ProcessName);
                    }
                    Console.WriteLine("安装程序执行完成");
                    // This runs before the shortcut files are copied into startPath below, so
                    // those copies do not reach the desktop in this run.
                    CreateDesktopShortCut();

                    string exeName = ProcessName + ".exe";
                    char[] trim = new char[255];
                    exeName.CopyTo(0, trim, 0, exeName.Length);

                    if (processes.Length > 0)
                    {
                        Console.WriteLine("开始拷贝文件");
                        for (int i = 0; i < Files.Count; i++)
                        {
                            string AppFolder = processes[0].MainModule.FileName.TrimEnd(trim);
                            // Keeps the path up to and including the last backslash, which gives
                            // the executable's folder.
                            AppFolder = AppFolder.Substring(0, AppFolder.LastIndexOf('\\') + 1);
                            // Each name serves both as the source path relative to the working
                            // directory and as the target path under the application folder, and
                            // existing files are overwritten.
                            File.Copy(Files[i], AppFolder + Files[i], true);
                        }
                        for (int i = 0; i < ShortCutFiles.Count; i++)
                        {
                            try
                            {
                                // Copy failures are ignored so that one failing shortcut does not
                                // stop the rest.
                                File.Copy(ShortCutFiles[i], startPath + "\\" + ShortCutFiles[i], true);
                            }
                            catch { }
                        }
                        Console.WriteLine("文件拷贝完成");
                    }
                    else
                        Console.WriteLine(ProcessName + " Process not found!");
                }
            }
        }
    }
}
