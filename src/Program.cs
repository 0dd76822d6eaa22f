/*
 * Makes sure an installed program is present. If its executable already sits under Program Files,
 * the version is logged and the process exits. Otherwise the setup file is looked for in the
 * working directory, then in a folder given by the first argument, then on two download servers in
 * turn. Every stage targets the same destination, path plus filename, so the last step can launch
 * the installer from there and wait for it. DownloadFile reads the server's size and date first,
 * skips the transfer when the local copy is not older, and stamps the copy with the server date.
 */
using System;

namespace pdf_install
{
    class Program
    {
        static void Main(string[] args)
        {
            System.Threading.Thread.Sleep(2000);

            SatinCommon.g.logfilename = "pdf-install.log";
            SatinCommon.g.Init();
            SatinCommon.g.WriteLog(" ");
            SatinCommon.g.WriteLog("v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " pdf-install.exe");

            var programfile = new System.IO.FileInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\pdfcreator\\pdfcreator.exe");
            SatinCommon.g.WriteLog("Checking to see if program installed ");
            if (programfile.Exists)
            {
                SatinCommon.g.WriteLog("Program installed");
                var ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(programfile.FullName);
                SatinCommon.g.WriteLog("Version " + ver.FileVersion);
                // Exit code 0 ends the run here, so no lookup or install happens when the
                // executable already exists.
                Environment.Exit(0);
            }

            bool filefound = false;
            // A trailing backslash is added because every later location is built by plain
            // concatenation with filename; this folder is also the copy and download destination.
            path = System.IO.Directory.GetCurrentDirectory();
            if (!path.EndsWith("\\"))
                path = path + "\\";
            SatinCommon.g.WriteLog("Not installed. Checked to see is install file is in local folder");
            var installfname = new System.IO.FileInfo(path + filename);
            filefound = installfname.Exists;
            if (filefound == true)
                SatinCommon.g.WriteLog("Install file found in local folder");

            if (filefound == false)
            {
                SatinCommon.g.WriteLog("Looking for file in remote folder");
                string remotepath = null;
                
                if (args.Length > 0)
                {
                    // Example: "/path=\\server\share" splits into "/path" and "\\server\share".
                    // Only the second character before '=' is tested, so "-p=x" or "/pdf=x" match
                    // too. A value containing a further '=' is cut off there.
                    string[] splitarg = args[0].Split('=');

                    if (splitarg.Length > 1)
                    {
                        if (splitarg[0].Length > 1 && splitarg[0].ToLower().Substring(1, 1) == "p")
                        {
                            // have /path= argunment
                            remotepath = splitarg[1];
                            if (!remotepath.EndsWith("\\"))
                                remotepath = remotepath + "\\";

                            installfname = new System.IO.FileInfo(remotepath + filename);
                            if (installfname.Exists)
                            {
                                SatinCommon.g.WriteLog("copying file from " + remotepath );
                                // Overwrites any existing local copy so the installer always runs
                                // from path.
                                installfname.CopyTo(path + filename, true);
                                filefound = true;
                            }

                        }
                    }
                    // Logged only when the argument did not match. A matched folder that lacks the
                    // file falls through to the downloads without a message.
                    if (remotepath == null)
                        SatinCommon.g.WriteLog("Bad input parameter expect -path= got " + args[0]);
                }
            }
            if (filefound == false)
            {
                // Not in Local or remote path
                SatinCommon.g.WriteLog("File not found in remote folder. Checking http://downloads.example/files");

                var url = "http://www.downloads.example/files/" + filename;

                // Only WebException is caught, such as a failed request inside DownloadFile; any
                // other exception ends the program. filefound becomes true whenever the call
                // returns, whatever its return value.
                try
                {
                    DownloadFile(url, path + filename, filename);
                    filefound = true;
                }
                catch (System.Net.WebException e)
                {
                    SatinCommon.g.WriteLog("File not found on server " + e.Message);
                }
            }
            // Reached only when the first server attempt threw a WebException.
            if (filefound == false)
            {
                // Still have not found file. try another server
                SatinCommon.g.WriteLog("Checking http://mirror.example/files");
                var url = "http://www.mirror.example/files/" + filename;
                try
                {
                    DownloadFile(url, path + filename, filename);
                    filefound = true;
                }
                catch (System.Net.WebException e)
                {
                    SatinCommon.g.WriteLog("File not found on server " + e.Message);
                }
            }


            if (filefound == true)
            {
                SatinCommon.g.WriteLog("Installing ... ");
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = path + filename;
                // Setup switches are passed unchanged: a very silent run with no cancel, excluding
                // the toolbar component and the desktop icon task.
                proc.StartInfo.Arguments = "/forceinstall /sp- /nocancel /verysilent /components=\"!toolbar\" /tasks=\"!desktop_icon\" /f";
                proc.Start();
                // Blocks until the installer exits; its exit code is not checked, so the log
                // reports completion either way.
                proc.WaitForExit();
                SatinCommon.g.WriteLog("Installation completed");
            } else
                SatinCommon.g.WriteLog("Installation file does not exist");
 
        }

        /// <summary>
        /// Returns 0 when the URL does not parse or the local file is not older than the server
        /// copy, and 2 after a full download. Request, stream and file errors are not caught here
        /// and reach the caller.
        /// </summary>
        static int DownloadFile(string sUrlToReadFileFrom, string sFilePathToWriteFileTo, string filename)
        {

            //Response == 0 no download (bad url or local file up to date)
            //Response == 2 ok

            Uri url = null;
            try
            {
                url = new Uri(sUrlToReadFileFrom);
            }
            catch (Exception e)
            {
                System.Console.Write("Error parsing file: " + e.Message);
                return 0;
            }

            //First, we will read the file size from the internet
            System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            System.Net.HttpWebResponse webResponse = (System.Net.HttpWebResponse)webRequest.GetResponse();
            // The response is closed as soon as the headers arrive; only ContentLength and
            // LastModified are used, and WebClient fetches the body again below.
            webResponse.Close();

            // HttpWebResponse reports -1 when the server sends no length.
            long InternetFileSize = webResponse.ContentLength;
            DateTime InternetFileDate = webResponse.LastModified;
            SatinCommon.g.WriteLog("Source: " + sUrlToReadFileFrom + " " + InternetFileSize.ToString() + " bytes " + InternetFileDate.ToShortDateString() + " " + InternetFileDate.ToShortTimeString());

            if (System.IO.File.Exists(sFilePathToWriteFileTo))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(sFilePathToWriteFileTo);
                long LocalFileSize = fileInfo.Length;
                var LocalFileDate = fileInfo.CreationTime;
                SatinCommon.g.WriteLog("Destination: " + sFilePathToWriteFileTo + " " + LocalFileSize.ToString() + " bytes " + LocalFileDate.ToShortDateString() + " " + LocalFileDate.ToShortTimeString());

                // A server date not later than the local creation time counts as current. Because
                // a finished download sets the creation time to the server date, an unchanged
                // server file is not fetched again.
                if (InternetFileDate.CompareTo(LocalFileDate) <= 0)
                {
                    SatinCommon.g.WriteLog("Local Version already up to date");
                    return 0;
                }
            }
            else
            {
                System.Console.WriteLine("Destination: " + sFilePathToWriteFileTo + " New ");
            }

            //Now, we download the file.

            long totalBytesRead = 0;

            //Here we go!
            using (System.Net.WebClient wcDownload = new System.Net.WebClient())
            using (System.IO.Stream oStreamReadFrom = wcDownload.OpenRead(new Uri(sUrlToReadFileFrom)))
            using (System.IO.Stream oStreamWriteTo = new System.IO.FileStream(sFilePathToWriteFileTo, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {

                int iBytesRead;
                // The buffer equals the whole file when its size is known, so one Read may return
                // everything; otherwise 8192 bytes are used.
                byte[] abBuffer = new byte[InternetFileSize > 0 ? InternetFileSize : 8192];

                while ((iBytesRead = oStreamReadFrom.Read(abBuffer, 0, abBuffer.Length)) > 0)
                {
                    oStreamWriteTo.Write(abBuffer, 0, iBytesRead);
                    totalBytesRead = totalBytesRead + iBytesRead;
                    // Progress drawing is skipped when output is redirected, since moving the
                    // cursor needs a real console.
                    if (System.Console.IsOutputRedirected)
                        continue;

                    double dIndex = totalBytesRead;
                    double dTotal = abBuffer.Length;
                    // The ratio is taken against the buffer length. Example: for a 1,000,000 byte
                    // file after 250,000 bytes, 0.25 × 20 gives 5 bars and a title of 25%. With an
                    // unknown size the ratio exceeds 1 after 8192 bytes and Math.Min holds it at
                    // 20 bars.
                    double dProgressPercentage = (dIndex / dTotal);
                    int iProgressBars = Math.Min((int)(dProgressPercentage * 20), 20);

                    System.Console.CursorLeft = 1;
                    System.Console.Write(" [");
                    int i = 0;
                    for (; i < iProgressBars; i++)
                        System.Console.Write("#");
                    for (i = iProgressBars; i < 20; i++)
                        System.Console.Write(".");
                    System.Console.Write("] " + totalBytesRead.ToString() + " bytes ");
                    System.Console.Title = (iProgressBars*5).ToString() + "% " + filename + " HTTP-Get v1.2 ";
                }

            }

            System.Console.WriteLine();

            System.IO.FileInfo fileinfo = new System.IO.FileInfo(sFilePathToWriteFileTo);
            // Stamping the server date enables the up-to-date check on the next run.
            fileinfo.CreationTime = InternetFileDate;

            return 2;
        }
        static string directory;

        /// <summary>
        /// Shared name for the local copy, the remote folder lookup and both download URLs.
        /// </summary>
        static string filename = "PDFCreator-1_1_0_setup.exe";

        static string path;

        static bool isHTTP = false;


    }
}
