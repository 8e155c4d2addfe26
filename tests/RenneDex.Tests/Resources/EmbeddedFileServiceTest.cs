/*
 * Checks that EmbeddedFileService finds a graphics file by its short name, and that a name
 * matching no resource yields empty text instead of throwing.
 */
using System.Threading.Tasks;
using RenneDex.Services;
using Xunit;

namespace RenneDex.Tests.Resources
{
    // The games draw marks from SVG path text embedded under RenneDex.Graphics.
    public class EmbeddedFileServiceTest
    {
        [Fact]
        public async Task LoadsAnEmbeddedGraphicsFile()
        {
            var text = await new EmbeddedFileService().LoadTextFile("X-mark-svgpath.txt");

            // SVG path data opens with a moveto command.
            Assert.StartsWith("M", text);
        }

        [Fact]
        public async Task AMissingFileGivesEmptyText()
        {
            Assert.Equal(string.Empty, await new EmbeddedFileService().LoadTextFile("none.txt"));
        }
    }
}
