// Stand-in for the NBidi library, which NuGet does not serve.
using System.Linq;
using System.Text.RegularExpressions;

namespace NBidi {
  public static class NBidi {
    // Each run of right-to-left letters (Hebrew, Arabic), with the spaces between them, is reversed
    // within its line; all else stays.
    public static string LogicalToVisual(string text) {
      return Regex.Replace(text, "[\u0590-\u08FF\uFB1D-\uFDFF\uFE70-\uFEFF]+( +[\u0590-\u08FF\uFB1D-\uFDFF\uFE70-\uFEFF]+)*", match => new string(match.Value.Reverse().ToArray()));
    }
  }
}
