/*
 * Checks the internal string resources through reflection under both English and Simplified
 * Chinese. Every string property must be non-empty and must format with as many arguments as its
 * name has distinct digits. A Chinese message and the logo icon are spot-checked. The original
 * culture is put back in finally, so later code sees it unchanged.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Triton160.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryTextResolvesInBothCulturesAndFormatsWithItsCallSiteArguments()
        {
            // Resources is internal: read it through reflection.
            var type = Assembly.Load("Triton160.RT").GetType("Torrozo.RT.Properties.Resources", true);
            const BindingFlags all = BindingFlags.Static | BindingFlags.NonPublic;
            var culture = type.GetProperty("Culture", all);
            var old = culture.GetValue(null);
            try
            {
                foreach (var name in new[] { "en-US", "zh-CN" })
                {
                    culture.SetValue(null, new CultureInfo(name));
                    foreach (var p in type.GetProperties(all).Where(p => p.PropertyType == typeof(string)))
                    {
                        var text = (string)p.GetValue(null);
                        Assert.False(string.IsNullOrEmpty(text), name + " " + p.Name);
                        // Call sites pass one argument per digit of the key ("10" in WaitFor10Seconds is text);
                        // more placeholders than that would throw.
                        int args = p.Name.Replace("10", "").Where(char.IsDigit).Distinct().Count();
                        // The array holds nulls, which format as empty; a placeholder index at or
                        // beyond args throws FormatException and fails the test.
                        string.Format(text, new object[args]);
                    }
                }
                Assert.Equal("工艺运行中，当前第3步暂停", string.Format(
                    (string)type.GetProperty("Process_PauseRecipe_工艺运行中当前第0步暂停", all).GetValue(null), 3));
                Assert.True(((Icon)type.GetProperty("logo", all).GetValue(null)).Width > 0);
            }
            finally
            {
                culture.SetValue(null, old);
            }
        }
    }
}
