using System.Linq;
using Xunit;

namespace RenneDex.Tests.Controls
{
    // App.LoadStyles merges one of three style dictionaries by screen size; the pages look their
    // styles up by key whichever one it is.
    public class StyleDictionariesTest
    {
        [Fact]
        public void EveryScreenSizeHoldsTheSameStyles()
        {
            var general = new GeneralDeviceStyleDictionary().Keys.OrderBy(k => k).ToList();

            Assert.Contains("PrimaryButtonN9", general);
            Assert.Equal(general, new SmallDeviceStylesDictionary().Keys.OrderBy(k => k));
            Assert.Equal(general, new HDDeviceStyleDictionary().Keys.OrderBy(k => k));
        }
    }
}
