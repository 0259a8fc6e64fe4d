/*
 * Starts the game: reads the command-line switches, sets up the cloud service, and runs Game1. Any
 * exception is logged and shown in an SDL error box. The finally block then shuts down the cloud
 * service and writes the collected log to a timestamped warnings file in the debug output folder,
 * rotating out the oldest file. Each cleanup step has its own empty catch, so a failure in one
 * does not skip the other or escape Main.
 */
using System;
using System.Linq;
using System.IO;
using SDL2;
using Owlboy.ScreenManagement;

namespace Owlboy
{
    static class Program
    {
        public static bool ForceBorderless = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                foreach (string arg in args)
                {
                    // These environment variables are set before Game1 is constructed and only on
                    // Windows NT platforms; elsewhere the switch has no effect.
                    if (arg.Equals("-d3d11"))
                    {
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        {
                            // NOTE: We use these hints to approximate some of the
                            // behavior that we got with Direct3D.
                            Environment.SetEnvironmentVariable("FNA_OPENGL_FORCE_ES3", "1");
                            Environment.SetEnvironmentVariable("SDL_OPENGL_ES_DRIVER", "1");
                        }
                    }
                    else if (arg.Equals("-borderless"))
                    {
                        ForceBorderless = true;
                    }
                    else
                    {
                        // Any argument that is not a known switch is taken as the map; with
                        // several such arguments, the last one wins.
                        GameInfo.CommandLineMap = arg;
                    }
                }
                GameInfo.AddLog("Started playing at " + DateTime.Now.ToString());

                GameInfo.CloudService = CloudService.Initialize();

                using (var game = new Game1())
                {
                    try
                    {
                        game.Window.IsBorderlessEXT = ForceBorderless;
                        game.Run();
                    }
                    catch (Exception)
                    {
                        // The cursor is made visible before the exception is rethrown to the outer
                        // handler that logs it and shows the message box.
                        game.IsMouseVisible = true;
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                GameInfo.AddLog("");
                GameInfo.AddLog("Crash!");
                GameInfo.AddLog("");
                GameInfo.AddLog(ex.ToString() + "\r\n");

                ShowMessageBox(ex.ToString());
            }

            finally
            {
                try
                {
                    if (GameInfo.CloudService != null)
                    {
                        GameInfo.CloudService.Shutdown();
                    }
                }
                catch
                {
                }

                try
                {
                    GameInfo.AddLog("Writing log output.");
                    // Joins every log line with CRLF, including the crash lines added in the catch
                    // and the line written just above.
                    string logString = GameInfo.Log.Aggregate("", (old, line) => old + line + "\r\n");


                    string debugFolder = GameInfo.GetDebugOutputFolder();
                    
                    Directory.CreateDirectory(debugFolder);
                    DirectoryInfo folder = new DirectoryInfo(debugFolder);
                    FileInfo[] allFiles = folder.GetFiles("warnings*.txt");
                    // When exactly ten warnings files exist, the one with the oldest last-write
                    // time is deleted before a new one is written.
                    if (allFiles.Length == 10)
                    {
                        allFiles.TimSort((a, b) => 
                        {
                            return a.LastWriteTimeUtc.CompareTo(b.LastWriteTimeUtc);
                        });
                        allFiles[0].Delete();
                    }

                    DateTime now = DateTime.Now;
                    // Date parts are not zero-padded, so hour 9 and minute 5 appear as "9-5"; two
                    // runs ending in the same second write to the same name.
                    string filename = string.Format("warnings-{0}-{1}-{2}_{3}-{4}-{5}.txt", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                    string path = Path.Combine(debugFolder, filename);
                    File.WriteAllText(path, logString);
                }
                catch 
                {
                } 

            }
        }

        /// <summary>
        /// If SDL cannot show the box, the failure is only logged, and it still reaches the
        /// warnings file because the log is written afterwards in Main's finally block.
        /// </summary>
        static void ShowMessageBox(string message)
        {
            try
            {
                SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR, "SAVE THIS MESSAGE!", message, IntPtr.Zero);
            }
            catch (Exception e)
            {
                GameInfo.AddLog("Error when invoking SDL error message: " + e?.ToString());
            }
        }
    }
}
