/*
 * Launches a game executable from the current working directory and records failures in a log file
 * in the temp folder. Main checks that the executable exists and starts it directly. When the file
 * is missing or cannot be started, Main shows a message box and appends a timestamped line through
 * WriteLog. WriteLog opens the log, writes one line and closes it, so the shared stream fields
 * hold open handles only during that call.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace GameLauncher
{
    class Program
    {
        public static string nl = Environment.NewLine;
        public static string tempPath = Path.GetTempPath();
        /// <summary>
        /// This is the process working directory at startup, which is not necessarily the folder
        /// holding this launcher.
        /// </summary>
        public static string gamePath = Environment.CurrentDirectory;
        public static string gameName = "A-10 II";
        /// <summary>
        /// The log name is the game name plus _ERR.LOG, placed inside the user's temp folder.
        /// </summary>
        public static string ErrLog = Path.Combine(tempPath, gameName + "_ERR.LOG");
        public static string gameEXE = "A10SHELL.EXE";
        public static string exePath = Path.Combine(gamePath, gameEXE);
        /// <summary>
        /// OpenFile assigns these and CloseFile closes them, so they are null until the first
        /// WriteLog call.
        /// </summary>
        public static FileStream fileStream;
        public static StreamWriter streamWriter;

        [STAThread]
        static void Main(string[] args)
        {
            string gameLauncher = Path.Combine(gamePath, gameEXE);

            if (File.Exists(gameLauncher))
            {
                try
                {
                    Process p = new Process();
                    try
                    {
                        p.StartInfo.FileName = gameLauncher;
                        // With shell execute off, the file is started as a program directly rather
                        // than through shell file associations.
                        p.StartInfo.UseShellExecute = false;
                        p.Start();
                    }
                    catch (System.ComponentModel.Win32Exception err)
                    {
                        string errString = "Error: " + err.Message;

                        MessageBox.Show(errString, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // The timestamp format gives month/day/year, then 12-hour time with an
                        // AM/PM marker.
                        WriteLog("Error: " + DateTime.Now.ToString("MM/dd/yyyy, h:mm:ss tt") + " " + err.Message);
                        if (File.Exists(gameLauncher))
                        {
                            try
                            {
                                File.Delete(gameLauncher);
                            }
                            catch
                            {

                            }
                        }
                    }


                    Application.Exit();
                }
                catch
                {
                }
            }
            else
            {
                string NFError = "Cannot find " + gameEXE + ". Is the game installed?";

                MessageBox.Show(NFError, "Panic!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteLog("Error: " + DateTime.Now.ToString("MM/dd/yyyy, h:mm:ss tt") + " " + gameEXE + " not found in " + "\"" + gameLauncher + "\"");

                Application.Exit();
                
            }
        }

        public static void OpenFile()
        {
            

            if (File.Exists(ErrLog))
            {
                // An existing log is opened for appending, so earlier entries are kept.
                fileStream = new FileStream(ErrLog, FileMode.Append, FileAccess.Write);
            }
            else
            {
                fileStream = new FileStream(ErrLog, FileMode.Create, FileAccess.Write);
            }

            streamWriter = new StreamWriter(fileStream);
        }

        public static void WriteLog(string strComments)
        {
            // Opening and closing on every entry keeps the log unlocked between writes.
            OpenFile();
            streamWriter.WriteLine(strComments);
            CloseFile();
            
        }

        public static void CloseFile()
        {
            // The writer is closed first so its buffered text reaches the stream before the stream
            // closes.
            streamWriter.Close();
            fileStream.Close();
        }
    }

}
