/*
 * Runs the ClickOnce maintenance dialog for the deployed application through rundll32 and waits
 * for it to close. It then checks whether the application's Start-menu shortcut is gone. If so, it
 * writes and runs a batch file that removes the leftover Start-menu folder and then deletes
 * itself. One Process object is reused for both child processes, and each is waited on.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace UnInstall
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("正在执行卸载程序......");
            Process process = new Process();
            process.StartInfo.FileName = "rundll32.exe";
            process.StartInfo.Arguments = "dfshim.dll,ShArpMaintain ObnoTixDivDeploy.app,Culture=neutral,PublicKeyToken=979e1b66e8b2783d,processorArchitecture=x86";
            process.Start();
            process.WaitForExit();
            Thread.Sleep(500);

            string programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            // Ensures the folder and batch-file names appended below form child paths of the
            // Programs folder.
            if (!programsPath.EndsWith(@"\")) { programsPath += @"\"; }
            // A missing ObnoTix folder counts as an empty result; an empty result means the
            // uninstall removed the shortcut.
            string[] files = Directory.Exists(programsPath + @"ObnoTix") ? Directory.GetFiles(programsPath + @"ObnoTix", "EaseOK超级分班软件.appref-ms") : new string[0];
            // If the shortcut still exists, nothing is deleted and only the completion message
            // follows.
            if (files.Length == 0)
            {
                string batPath = programsPath + @"UnObnoTix.bat";

                //判断文件是否存在，如果存在就删除文件 
                if (File.Exists(batPath)) File.Delete(batPath);
                //创建文件 
                File.Create(batPath).Close();
                //删除图标 
                StreamWriter writer = new StreamWriter(batPath, true,Encoding.GetEncoding("GB2312"));
                writer.WriteLine(@"cd """ + programsPath + @"""");
                writer.WriteLine(@"del /f /q ObnoTix ");
                writer.WriteLine(@"RMDIR /s /q ObnoTix ");
                writer.WriteLine(@"del /f /q UnObnoTix.bat ");
                writer.Flush();
                writer.Close();
                // Arguments is not reset, so the rundll32 argument string is also passed to the
                // batch file.
                process.StartInfo.FileName = batPath;
                process.Start();
                process.WaitForExit();
                Console.WriteLine("删除安装文件......");
            }

            Console.WriteLine("卸载程序执行完成");
        }
    }
}
