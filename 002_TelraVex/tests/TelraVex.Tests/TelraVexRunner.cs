/*
 * Launches the built program as a child process and returns its combined output, so tests check
 * behaviour only through console text and the files it writes. When a config change is needed, Run
 * copies the build to a new temp folder and edits TelraVex.dll.config there, leaving the shared
 * build untouched. Setting and Column return such edits as delegates that can be combined with +.
 * StartStubs must run before tests that need the services behind the stubs folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TelraVex.Tests
{
    /// <summary>
    /// Runs the built TelraVex as its users do (dotnet TelraVex.dll ARGS) with its TelraVex.dll.config,
    /// or with a copy of the build whose config the test changes.
    /// </summary>
    public static class TelraVexRunner
    {
        /// <summary>
        /// The path climbs six levels from the test output directory to reach the stubs folder.
        /// </summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../../stubs"));
        /// <summary>
        /// Assumes the test and app builds sit in parallel folders, swapping tests/TelraVex.Tests
        /// for src/TelraVex in the path.
        /// </summary>
        private static readonly string BuildDir = AppContext.BaseDirectory.Replace(Path.Combine("tests", "TelraVex.Tests"), Path.Combine("src", "TelraVex"));
        /// <summary>
        /// The Lazy runs the start script at most once per test process and caches its output for
        /// every later check.
        /// </summary>
        private static readonly Lazy<string> StubsStarted = new Lazy<string>(() => Execute("bash", Path.GetTempPath(), Path.Combine(Stubs, "start")));

        /// <summary>Starts the Evnemex and SMTP stand-ins once, unless they already run.</summary>
        public static void StartStubs() => Assert.Contains("mail lands in", StubsStarted.Value);

        /// <summary>
        /// With a null configure the program runs from BuildDir itself; otherwise every top-level
        /// file is copied to a new folder so that each run's edits stay separate.
        /// </summary>
        public static string Run(string workDir, Action<XDocument> configure, params string[] args)
        {
            var appDir = BuildDir;
            if (configure != null)
            {
                appDir = Directory.CreateTempSubdirectory("telravex-app-").FullName;
                foreach (var file in Directory.GetFiles(BuildDir))
                    File.Copy(file, Path.Combine(appDir, Path.GetFileName(file)));
                var config = XDocument.Load(Path.Combine(appDir, "TelraVex.dll.config"));
                configure(config);
                config.Save(Path.Combine(appDir, "TelraVex.dll.config"));
            }
            return Execute("dotnet", workDir, new[] { Path.Combine(appDir, "TelraVex.dll") }.Concat(args).ToArray());
        }

        public static Action<XDocument> Setting(string key, string value) => config =>
        {
            // Single throws unless exactly one entry has the key, so a Setting can only change or
            // remove a key already in the build's config.
            var setting = config.Root.Element("appSettings").Elements("add").Single(x => (string)x.Attribute("key") == key);
            if (value == null) setting.Remove(); else setting.SetAttributeValue("value", value);
        };

        public static Action<XDocument> Column(string section, string field, string attribute, string value) => config =>
            config.Root.Element(section).Element("columns").Elements("column").Single(x => (string)x.Attribute("field") == field).SetAttributeValue(attribute, value);

        /// <summary>The file under the folder that holds the text, or null.</summary>
        public static string FileWith(string folder, string text) =>
            Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).FirstOrDefault(x => x.Contains(text)) : null;

        private static string Execute(string program, string workDir, params string[] args)
        {
            var start = new ProcessStartInfo(program) { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in args) start.ArgumentList.Add(arg);
            // Points the child's certificate lookup at the stubs smtp certificate so its TLS
            // connections can verify that server.
            start.Environment["SSL_CERT_FILE"] = Path.Combine(Stubs, "smtp", "cert.pem");
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read, so
                // neither full pipe can block the child before it exits.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Output comes first, then error text, so Trim in the tests only removes
                // whitespace at the outer ends.
                return output + error.Result;
            }
        }
    }
}
