/*
 * Picks a mode from the arguments: "MergeLanguageDesc" runs the language merge, and anything else
 * loads tool state and runs the export. It then marks the log finished and sleeps 500 ms before
 * exiting.
 */
using System;
using System.Windows;
using ExcelConfigExport;
using ExcelExport;

namespace ExcelConfigExport
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "MergeLanguageDesc")
            {
                MergeLanguageDesc(args);
            }
            else
            {
                ExportToolUtils.Load();
                ExportConfig(args);
            }


            TraceLog.SetFinish(true);
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// args[1] is the region. quickExport is set only when exactly one argument, "quickExport",
        /// is given. args[2] equal to "change" enables change mode, e.g. "x EU change" gives region
        /// EU with change mode on.
        /// </summary>
        private static void ExportConfig(string[] args)
        {
            MainForm form = new MainForm();
            EventArgs e = new EventArgs();
            bool quickExport = false;
            string regionName = "";
            bool useChange = false;
            if (args.Length > 1)
            {
                regionName = args[1];
            }
            else if (args.Length > 0 && args[0] == "quickExport")
            {
                quickExport = true;
            }

            if (args.Length > 2 && args[2] == "change")
            {
                useChange = true;
            }

            Console.WriteLine("ExportConfig region {0}", regionName);
            ExportToolUtils.UseChange = useChange;
            form.button_Export_Click(args, e, quickExport, regionName);
        }

        private static void MergeLanguageDesc(string[] args)
        {
            MainForm form = new MainForm();

            form.button_Merge_Language();
        }
    }
}
