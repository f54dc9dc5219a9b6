/*
 * Interactive console front end. It shows the parser version read from an info file on the system
 * drive beside the terminal's own version, then passes each typed line, stripped of leading
 * whitespace, to one long-lived ComandRunner whose import directory is the current directory.
 * Typing exit or ending input quits. update fetches the published version and, when it differs,
 * downloads both executables and the info file before closing.
 */
using SplatyScriptParser;
using System;
using System.Net;
using System.Threading;

namespace SplatyTerminal
{
    class Program
    {
        public static string Version = "0.1-Alpha";

        /// <summary>
        /// Base address for updates, overridable with SPLATY_UPDATE_SERVER; paths are appended by
        /// plain concatenation, so the base needs a trailing separator.
        /// </summary>
        public static string UpdateServer = Environment.GetEnvironmentVariable("SPLATY_UPDATE_SERVER") ?? "https://updates.example/_data_backup_/";

        public static string GetURLFile(string file) {
            return UpdateServer + "raw/master/"+file;
        }

        public static string GetOnlineSplatyVersionPath() {
            return UpdateServer + "master/info.inf";
        }

        public static string GetSplatyVer() {
            // First line of Info.inf in the Splaty folder at the root of the drive holding the
            // system directory; a missing file throws, which both callers in Main catch.
            string[] values = System.IO.File.ReadAllLines(System.IO.Path.GetPathRoot(Environment.SystemDirectory) +"\\Splaty\\Info.inf");
            return values[0];
        }

        public static string ReadFile(string urlfile) {
            WebClient Client = new WebClient();

            return Client.DownloadString(GetURLFile(urlfile));
        }

        /// <summary>
        /// Drops leading spaces, tabs and carriage returns, because DoComand splits on single
        /// spaces and takes the first token as the keyword. A tab and two spaces before print x are
        /// removed, and trailing whitespace is kept.
        /// </summary>
        public static string TransformLine(string line)
        {
            int indent=0;
            foreach (char c in line)
            {
                if (c == ' ' || c == '\t' || c == '\r') indent++;
                else break;
            }
            return line.Substring(indent);
        }

        static void Main(string[] args) {
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.Write("-- SplatyScript Terminal --\n");
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Write("Info:\nSplatyScript Parser Version:");
            try
            {
                Console.ForegroundColor = ConsoleColor.Blue;
                Console.WriteLine(GetSplatyVer());
            }
            catch
            {
                Console.WriteLine("Error while reading version.");
            }
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Write("Terminal ver:");
            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine(Version);
            //Check version
            try
            {
                // Any difference, not only an older version, prints the warning; a read failure
                // was already reported above and is ignored here.
                if (Version != GetSplatyVer())
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("This Terminal is out-dated.");
                }
            }
            catch
            {
            }

            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("Type any SplatyScript comand to execute; Type 'update' to check for SplatyScript updates, and 'exit' to exit.");
            Console.ForegroundColor = ConsoleColor.White;
            // One runner for the whole session keeps variables, methods and open blocks between
            // lines, so multi-line blocks can be typed one line at a time.
            ComandRunner runner = new ComandRunner();
            runner.Dir = Environment.CurrentDirectory;
            while (true)
            {
                
                string comand = Console.ReadLine();
                // ReadLine returns null at end of input; exit and update match only the whole
                // line, in any letter case.
                if (comand == null || comand.ToLower() == "exit") return;
                if(comand.ToLower() == "update")
                {
                    Console.WriteLine("Checking for updates ...");
                    try
                    {
                        WebClient WebClient = new WebClient();
                        string version = WebClient.DownloadString(GetOnlineSplatyVersionPath());
                        // The downloaded text must equal Version exactly, so any extra character
                        // such as a trailing line break counts as a new version.
                        if (version != Version)
                        {
                            Console.WriteLine("New version detected, updating SplatyScript...");
                            WebClient client = new WebClient();
                            string versionpath = GetOnlineSplatyVersionPath();
                            string termurl = GetURLFile("SplatyTerminal.exe");
                            string runnerurl = GetURLFile("Splaty.exe");
                            string path = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                            string splatypath = path + "\\Splaty";
                            // Both files are downloaded before anything is written. The runner
                            // goes into the Splaty folder and the new terminal onto the desktop
                            // under a new name, leaving this terminal's file in place.
                            byte[] term_dat = client.DownloadData(termurl);
                            byte[] runner_dat = client.DownloadData(runnerurl);
                            System.IO.File.WriteAllBytes(splatypath + "\\Splaty.exe", runner_dat);
                            string desktoppath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                            System.IO.File.WriteAllBytes(desktoppath + "\\Splaty Terminal NEW.exe", term_dat);
                            // The version file is downloaded again and written last.
                            System.IO.File.WriteAllText(splatypath + "\\Info.inf", client.DownloadString(versionpath));

                            Console.WriteLine("SplatyScript updated with sucess. The new terminal has installed on desktop, this will be close.");
                            Thread.Sleep(1200);
                            return;
                        }
                        Console.WriteLine("No updates found. This is the last update.");
                    }
                    catch (WebException)
                    {
                        Console.WriteLine("Error while updating.");
                    }
                }
                else
                {
                    runner.DoComand(TransformLine(comand));
                }
            }
        }
    }
}
