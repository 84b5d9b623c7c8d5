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
            Process myp = new Process();
            myp.StartInfo.FileName = "rundll32.exe";
            // The ClickOnce identity passed to dfshim must match the deployed app's name, token
            // and architecture, or the uninstall dialog does not find it.
            myp.StartInfo.Arguments = "dfshim.dll,ShArpMaintain ObnoTixDivDeploy.app,Culture=neutral,PublicKeyToken=979e1b66e8b2783d,processorArchitecture=x86";
            myp.Start();
            myp.WaitForExit();
            // The short pause gives the uninstall time to finish removing the shortcut before the
            // folder is checked.
            Thread.Sleep(500);

            string swpath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            if (!swpath.EndsWith(@"\")) { swpath += @"\"; }
            // A missing ObnoTix folder counts as an empty result; an empty result means the
            // uninstall removed the shortcut.
            string[] files = Directory.Exists(swpath + @"ObnoTix") ? Directory.GetFiles(swpath + @"ObnoTix", "EaseOK超级分班软件.appref-ms") : new string[0];
            if (files.Length == 0)
            {
                string p = swpath + @"UnObnoTix.bat";

                //判断文件是否存在，如果存在就删除文件 
                if (File.Exists(p)) File.Delete(p);
                //创建文件 
                FileStream fs = File.Create(p);
                fs.Close();
                //删除图标 
                StreamWriter swCon = new StreamWriter(p, true,Encoding.GetEncoding("GB2312"));
                // The batch file lives in the Start-menu Programs folder, so deleting itself last
                // is possible from there.
                swCon.WriteLine(@"cd """ + swpath + @"""");
                swCon.WriteLine(@"del /f /q ObnoTix ");
                swCon.WriteLine(@"RMDIR /s /q ObnoTix ");
                swCon.WriteLine(@"del /f /q UnObnoTix.bat ");
                swCon.Flush();
                swCon.Close();
                myp.StartInfo.FileName = p;
                myp.Start();
                myp.WaitForExit();
                Console.WriteLine("删除安装文件......");
            }

            Console.WriteLine("卸载程序执行完成");
        }
    }
}
