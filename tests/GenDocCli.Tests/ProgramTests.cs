/*
 * Runs the program's entry point, found by reflection through the assembly holding
 * NLogConfigurator, on JSON files in a per-test temporary folder, then checks the renamed inputs,
 * ok and err logs and the application log. A local GenDocApi server is started once, lazily, at
 * the URL and token read from the program's own settings, so successful posts leave text documents
 * in one shared folder. The tests change those static settings and NLog's global configuration,
 * which is why parallel runs are switched off.
 */
using NLog;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// The runs share NLog's configuration, the settings and the stand-in's port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GenDocCli.Tests
{
    /// <summary>
    /// Runs GenDocCli through its real entry point on JSON files in a temporary folder.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Reached through the type name and its static Default property; indexing by "API" and
        /// "Token" reads and writes the same values ApiClient sends with.
        /// </summary>
        private static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(NLogConfigurator).Assembly
            .GetType("GenDocCLI.Properties.Settings").GetProperty("Default").GetValue(null);
        // The stand-in API, started once at the address and with the token of the settings; holds its documents' folder.
        private static readonly Lazy<string> Documents = new Lazy<string>(() =>
        {
            string documents = Directory.CreateTempSubdirectory("GenDocApi").FullName;
            var listener = GenDocApi.Program.Listen((string)Settings["API"]);
            // Serve loops forever, so it runs on a pool thread and the listener lives until the
            // test process ends.
            Task.Run(() => GenDocApi.Program.Serve(listener, (string)Settings["Token"], documents));
            return documents;
        });
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with its own empty
        /// folder.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("GenDocCli").FullName;

        private string PathOf(string name)
        {
            return Path.Combine(dir, name);
        }

        private static int Start(params string[] args)
        {
            // Wrapping args in an object array makes Invoke pass it as Main's single string[]
            // parameter instead of spreading its elements.
            return (int)typeof(NLogConfigurator).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        private int Run(string tranche = "100", string nopause = "100")
        {
            // Positional order: input folder, application log, ok log, err log, log level, then
            // the two counts and a pause of "0" seconds, which is why logged pauses read "Pause
            // 0s".
            return Start(PathOf("in"), PathOf("app.log"), PathOf("ok.log"), PathOf("err.log"), "INFO", tranche, nopause, "0");
        }

        private void WriteJson(params string[] contents)
        {
            Directory.CreateDirectory(PathOf("in"));
            for (int i = 0; i < contents.Length; i++)
            {
                // Names follow argument order (a.json, b.json, …), so tests refer to files by
                // letter.
                File.WriteAllText(PathOf("in/" + (char)('a' + i) + ".json"), contents[i]);
            }
        }

        [Fact]
        public void BatchRunPostsEachFileRenamesAndLogsIt()
        {
            Assert.NotNull(Documents.Value);
            WriteJson("{\"Kunde\":\"Muster AG\",\"Betrag\":12.5}", "{\"Kunde\":\"Beispiel GmbH\"}", "kein JSON");

            Assert.Equal(0, Run());
            // The second run finds no *.json left and posts nothing, so ok.log keeps exactly two
            // lines.
            Assert.Equal(0, Run());

            Assert.Equal(new[] { "a.json.OK", "b.json.OK", "c.json.err" }, Directory.GetFiles(PathOf("in")).Select(Path.GetFileName).OrderBy(f => f));
            var okLines = File.ReadAllLines(PathOf("ok.log"));
            Assert.Equal(2, okLines.Length);
            Assert.Contains(okLines, line => System.Text.RegularExpressions.Regex.IsMatch(line, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d;a\.json$"));
            Assert.Contains(okLines, line => line.EndsWith(";b.json"));
            Assert.EndsWith(";c.json", Assert.Single(File.ReadAllLines(PathOf("err.log"))));
            var written = Directory.GetFiles(Documents.Value).Select(File.ReadAllText).ToList();
            // The server writes one line per field: string values unquoted, the number as raw text
            // "12.5", each line ending in a newline.
            Assert.Contains("Kunde: Muster AG" + Environment.NewLine + "Betrag: 12.5" + Environment.NewLine, written);
            Assert.Contains("Kunde: Beispiel GmbH" + Environment.NewLine, written);
        }

        [Fact]
        public void UnreachableApiRenamesToErrAndLogsTheMessage()
        {
            WriteJson("{}", "{}");
            // A folder in the way keeps b.json from being renamed; the batch goes on all the same.
            Directory.CreateDirectory(PathOf("in/b.json.err"));
            object api = Settings["API"];
            // Nothing listens on port 1, so SendAsync throws HttpRequestException for every file.
            Settings["API"] = "http://localhost:1/API/DokumentGenerator";
            try
            {
                Assert.Equal(0, Run());
            }
            finally
            {
                // Restored in finally because the settings are static and later tests post to the
                // real address.
                Settings["API"] = api;
            }

            Assert.True(File.Exists(PathOf("in/a.json.err")));
            Assert.True(File.Exists(PathOf("in/b.json")));
            var errLines = File.ReadAllLines(PathOf("err.log"));
            Assert.Equal(2, errLines.Length);
            // An err line splits into time, file name and message; the same message must follow
            // the exception type in the application log.
            string[] fields = errLines.Single(line => line.Contains(";a.json;")).Split(';');
            Assert.Equal(3, fields.Length);
            Assert.Contains("Fehler bei Verarbeitung von a.json|System.Net.Http.HttpRequestException: " + fields[2], File.ReadAllText(PathOf("app.log")));
        }

        [Fact]
        public void TrancheStopsTheRunAndPausesAreLogged()
        {
            WriteJson("{}", "{}", "{}");

            Assert.Equal(0, Run(tranche: "2", nopause: "1"));

            // With three files and a limit of 2, exactly one file stays unrenamed.
            Assert.Single(Directory.GetFiles(PathOf("in"), "*.json"));
            string log = File.ReadAllText(PathOf("app.log"));
            Assert.Contains("1 Dateien verarbeitet. Batchgröße 1 erreicht. Pause 0s.", log);
            Assert.Contains("2 Dateien verarbeitet. Batchgröße 1 erreicht. Pause 0s.", log);
            Assert.Contains("Total verarbeitet: 2 Dateien", log);
        }

        [Fact]
        public void WrongArgumentCountReturns1AndMissingFolderReturns2()
        {
            Assert.Equal(1, Start(PathOf("in")));

            // No WriteJson call here, so the input folder is missing and Main returns 2.
            Assert.Equal(2, Run());
            Assert.Contains("|ERROR|Verzeichnis existiert nicht: " + PathOf("in"), File.ReadAllText(PathOf("app.log")));
        }

        [Fact]
        public void NonNumericCountReturns99AndIsLogged()
        {
            // No arguments only creates the empty folder, letting the run get past the folder
            // check to parsing "abc".
            WriteJson();

            Assert.Equal(99, Run(tranche: "abc"));
            Assert.Contains("|FATAL|Unerwarteter Fehler|System.FormatException", File.ReadAllText(PathOf("app.log")));
        }

        [Theory]
        [InlineData("all", "Trace Debug Info Warn Error Fatal")]
        [InlineData("WARN", "Warn Error Fatal")]
        [InlineData("Unbekannt", "Info Warn Error Fatal")]
        public void LogLevelFiltersTheLogFileAndWritesEachMessageOnce(string logLevel, string written)
        {
            NLogConfigurator.Configure(PathOf("app.log"), logLevel);
            var logger = LogManager.GetLogger("Test");
            foreach (var level in LogLevel.AllLoggingLevels)
            {
                logger.Log(level, "Meldung " + level);
            }
            LogManager.Shutdown();

            string log = File.ReadAllText(PathOf("app.log"));
            foreach (var level in LogLevel.AllLoggingLevels)
            {
                int expected = written.Split(' ').Contains(level.Name) ? 1 : 0;
                // Counting "|Meldung X|" occurrences catches a message written twice as well as
                // one filtered out; Shutdown above flushes the file first.
                Assert.Equal(expected, log.Split("|Meldung " + level + "|").Length - 1);
            }
        }
    }
}
