// Stand-in for Firebase Dynamic Links: the long link is built from its components; the short link's
// path is a code computed from it, from a task that completes off the caller's thread.
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Firebase.DynamicLinks {
  public class IOSParameters(string bundleId) { public string BundleId => bundleId; public string MinimumVersion { get; set; } }
  public class AndroidParameters(string packageName) { public string PackageName => packageName; public int MinimumVersion { get; set; } }
  public class SocialMetaTagParameters { public string Title { get; set; } public string Description { get; set; } public Uri ImageUrl { get; set; } }
  public enum DynamicLinkPathLength { Short, Unguessable }
  public class DynamicLinkOptions { public DynamicLinkPathLength PathLength { get; set; } }
  public class ShortDynamicLink { public Uri Url { get; set; } public IEnumerable<string> Warnings { get; set; } }

  public class DynamicLinkComponents(Uri link, string domainUriPrefix) {
    public string DomainUriPrefix => domainUriPrefix;
    public IOSParameters IOSParameters { get; set; }
    public AndroidParameters AndroidParameters { get; set; }
    public SocialMetaTagParameters SocialMetaTagParameters { get; set; }

    public Uri LongDynamicLink {
      get {
        var values = new (string, object)[] {
          ("link", link.AbsoluteUri), ("ibi", IOSParameters?.BundleId), ("imv", IOSParameters?.MinimumVersion),
          ("apn", AndroidParameters?.PackageName), ("amv", AndroidParameters?.MinimumVersion),
          ("st", SocialMetaTagParameters?.Title), ("sd", SocialMetaTagParameters?.Description), ("si", SocialMetaTagParameters?.ImageUrl),
        };
        return new Uri("https://" + domainUriPrefix + "/?" + string.Join("&", values.Where(v => v.Item2 != null).Select(v => v.Item1 + "=" + Uri.EscapeDataString(v.Item2.ToString()))));
      }
    }
  }

  public static class DynamicLinks {
    public static Task<ShortDynamicLink> GetShortLinkAsync(DynamicLinkComponents components, DynamicLinkOptions options) => Task.Run(() => {
      var hash = SHA256.HashData(Encoding.UTF8.GetBytes(components.LongDynamicLink.AbsoluteUri));
      var code = Base64Url.EncodeToString(hash).Substring(0, options.PathLength == DynamicLinkPathLength.Unguessable ? 17 : 4);
      // Warnings is always an empty list here and no request leaves the process, whereas the
      // Firebase service can return warnings about the link it shortens.
      return new ShortDynamicLink { Url = new Uri("https://" + components.DomainUriPrefix + "/" + code), Warnings = new List<string>() };
    });
  }
}
