/*
 * Batch job that sends the text of each *.json file in a directory through ApiClient. It records
 * each outcome as a timestamped line in an OK list or an error list, and renames the file with a
 * .OK or .err suffix. Main checks the eight arguments and sets up logging. It then walks the file
 * list, pausing after each run of files and capping the total per run. Exit codes are 0 when done,
 * 1 for a wrong argument count, 2 for a missing directory and 99 for any exception reaching Main.
 */
using GenDocCLI;
using NLog;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace GenDocCli
{
    class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        static int Main(string[] args)
        {
            try
            {
                if(args.Length != 8)
                {
                    Console.WriteLine("GenDocCli.exe <Verzeichnis> <Logfile> <OKLogFile> <ErrorLogFile> <LogLevel> <Tranchengrösse> <Anzahl ohne Pause> <Pause in Sekunden>");
                    return 1;
                }
                string targetDir = args[0];
                string logFile = args[1];
                string okLogFile = args[2];
                string errorLogFile = args[3];
                string logLevel = args[4];
                // Logging is set up before the numeric arguments are parsed, so a non-numeric
                // value ends in the catch below and is logged as Fatal with exit code 99.
                NLogConfigurator.Configure(logFile, logLevel);
                int trancheSize = int.Parse(args[5]);
                int nopauseAnzahl = int.Parse(args[6]);
                int pauseSeconds = int.Parse(args[7]);

                Logger.Info("Programmstart");

                if (!Directory.Exists(targetDir))
                {
                    Logger.Error("Verzeichnis existiert nicht: {0}", targetDir);
                    return 2;
                }

                // TLS 1.2 erzwingen
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // One client instance is reused for every file.
                var apiClient = new ApiClient();
                // The file list is taken once, so files added during the run wait for the next
                // run.
                var files = Directory.GetFiles(targetDir, "*.json");
                Logger.Info("{0} JSON-Dateien gefunden", files.Length);

                int verarbeiteteFiles = 0;
                int verarbeitetInTranche = 0;
                foreach (var file in files)
                {
                    ProcessFile(file, apiClient, okLogFile, errorLogFile);
                    verarbeiteteFiles++;
                    verarbeitetInTranche++;

                    // With nopauseAnzahl 3, trancheSize 10 and pauseSeconds 5, the job sleeps 5 s
                    // after files 3, 6 and 9 and stops after file 10; a nopauseAnzahl of 0 or less
                    // pauses after every file.
                    if (verarbeitetInTranche >= nopauseAnzahl)
                    {
                        Logger.Info("{0} Dateien verarbeitet. Batchgröße {1} erreicht. Pause {2}s.", verarbeiteteFiles, nopauseAnzahl, pauseSeconds);
                        Thread.Sleep(TimeSpan.FromSeconds(pauseSeconds));
                        verarbeitetInTranche = 0;
                    }

                    // Stops once trancheSize files are done. Because the pause check runs first, a
                    // cap that is a multiple of nopauseAnzahl still sleeps before leaving, and a
                    // cap of 0 or less still lets the first file through.
                    if (verarbeiteteFiles > trancheSize-1)
                    {
                        break;
                    }

                }
                Logger.Info("Total verarbeitet: {0} Dateien", verarbeiteteFiles);
                Logger.Info("Programmende");
                // Shutdown flushes the log targets only on this path; the early returns skip it.
                LogManager.Shutdown();
                return 0;
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex, "Unerwarteter Fehler");
                return 99;
            }
        }

        /// <summary>
        /// Every outcome ends in a rename, so a processed file never matches *.json again, unless
        /// the rename itself fails.
        /// </summary>
        static void ProcessFile(string file, ApiClient apiClient, string okLogFile, string errorLogFile)
        {
            try
            {
                Logger.Info("Verarbeite Datei {0}", file);
                string json = File.ReadAllText(file);
                // Blocks on the async call, so files are sent strictly one at a time.
                bool success = apiClient.CallGenDoc(json).GetAwaiter().GetResult();

                if (success)
                {
                    File.AppendAllText(okLogFile,
                        string.Format("{0:yyyy-MM-dd HH:mm:ss};{1}{2}", DateTime.Now, Path.GetFileName(file), Environment.NewLine));
                    RenameFile(file, ".OK");
                    Logger.Info("Datei erfolgreich verarbeitet: {0}", Path.GetFileName(file));
                }
                else
                {
                    File.AppendAllText(errorLogFile,
                        string.Format("{0:yyyy-MM-dd HH:mm:ss};{1}{2}", DateTime.Now, Path.GetFileName(file), Environment.NewLine));
                    RenameFile(file, ".err");
                    Logger.Warn("API meldet Fehler für Datei: {0}", Path.GetFileName(file));
                }
            }
            catch (Exception ex)
            {
                // Failures inside the success branch land here too, so a file whose OK line was
                // written but whose rename failed also gets an error line, with the exception
                // message as a third field.
                File.AppendAllText(errorLogFile,
                    string.Format("{0:yyyy-MM-dd HH:mm:ss};{1};{2}{3}", DateTime.Now, Path.GetFileName(file), ex.Message, Environment.NewLine));
                try
                {
                    RenameFile(file, ".err");
                }
                catch (Exception renameEx)
                {
                    // The file keeps its name and is taken up again by the next run.
                    Logger.Error(renameEx, "Datei konnte nicht umbenannt werden: {0}", Path.GetFileName(file));
                }
                Logger.Error(ex, "Fehler bei Verarbeitung von {0}", Path.GetFileName(file));
            }
        }

        static void RenameFile(string fileName, string suffix)
        {
            // The suffix goes after the full name, so C:\in\a.json becomes C:\in\a.json.OK; an
            // older target is deleted first because File.Move fails when the destination exists.
            string newName = fileName + suffix;
            if (File.Exists(newName)) File.Delete(newName);
            File.Move(fileName, newName);
        }
    }
}
