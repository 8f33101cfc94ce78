/*
 * Runs the built program to check command handling: ‘about’ must print the name and version, while
 * an unrecognised command or no arguments at all must print the same list of supported commands.
 */
using System.IO;
using Xunit;
using static TelraVex.Tests.TelraVexRunner;

namespace TelraVex.Tests
{
    public class CommandTests
    {
        private const string UnknownCommand = "Unknown command.please use one of the following supported commands ‘test-connection’, ‘test-email’, ‘validate’, ‘upload’ or ‘about’.";

        [Fact]
        public void About_PrintsNameAndVersion()
        {
            Assert.Equal("TelraVex v1.0.2", Run(Path.GetTempPath(), null, "about").Trim());
        }

        [Theory]
        [InlineData("upload-all")]
        [InlineData]
        public void UnknownOrNoCommand_PrintsTheCommands(params string[] args)
        {
            Assert.Equal(UnknownCommand, Run(Path.GetTempPath(), null, args).Trim());
        }
    }
}
