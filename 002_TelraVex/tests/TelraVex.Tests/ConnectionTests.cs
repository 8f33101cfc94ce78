/*
 * Checks ‘test-connection’ and ‘test-email’ by running the built program against the processes
 * that StartStubs launches. Each test either passes null to use the build's own config or passes a
 * Setting that changes one key in a copy of it. Mail delivery is checked by searching the message
 * files written under the stubs smtp folder for text unique to the test.
 */
using System;
using System.IO;
using Xunit;
using static TelraVex.Tests.TelraVexRunner;

namespace TelraVex.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one, but the Lazy
        /// in StartStubs runs the start script only once per test process.
        /// </summary>
        public ConnectionTests() => StartStubs();

        [Fact]
        public void TestConnection_WithTheAccountKey_PrintsSuccess()
        {
            Assert.Equal("Success", Run(Path.GetTempPath(), null, "test-connection").Trim());
        }

        [Fact]
        public void TestConnection_WithAWrongKey_PrintsTheServerError()
        {
            Assert.Contains("The api key is not valid for this subdomain.", Run(Path.GetTempPath(), Setting("api_key", "wrong-key"), "test-connection"));
        }

        [Fact]
        public void TestConnection_WithoutApiKey_PrintsWhatIsMissing()
        {
            // Passing null to Setting removes the api_key entry entirely rather than leaving it
            // blank.
            Assert.Equal("The api_key has not been added, please check the config.", Run(Path.GetTempPath(), Setting("api_key", null), "test-connection").Trim());
        }

        [Fact]
        public void TestEmail_MailsEveryToAddress()
        {
            // The mail folder is shared across runs, so a fresh id in both addresses lets FileWith
            // find this test's message and nothing older.
            var id = Guid.NewGuid().ToString("N");
            var output = Run(Path.GetTempPath(), Setting("smtp_to_address", $"{id}-hr@example.com, {id}-it@example.com"), "test-email");

            Assert.Equal("Success", output.Trim());
            var mail = FileWith(Path.Combine(Stubs, "smtp", "mail", "new"), id);
            Assert.Contains($"To: {id}-hr@example.com, {id}-it@example.com", mail);
            Assert.Contains("Subject: [TelraVex] TEST", mail);
        }

        [Fact]
        public void TestEmail_WhenDisabled_SaysSo()
        {
            Assert.Equal("Email sending is not enabled, please check the config file.", Run(Path.GetTempPath(), Setting("smtp_enabled", "false"), "test-email").Trim());
        }
    }
}
