/*
 * Appends timestamped lines to a log file and echoes them to the console; set logfilename, then
 * call Init, before any WriteLog.
 */
using System;

namespace SatinCommon
{
    static class g
    {
        public static string logfilename;

        static System.IO.StreamWriter log;

        public static void Init()
        {
            // The true argument appends, so lines from earlier runs stay in the file.
            log = new System.IO.StreamWriter(logfilename, true);
            log.AutoFlush = true;
        }

        public static void WriteLog(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text;
            log.WriteLine(line);
            System.Console.WriteLine(line);
        }
    }
}
