/*
 * Finds objects by name anywhere below a parent and reads a link's query into a dictionary.
 * FindDeepChild returns the first entry of the depth-first list that FindDeepChildren builds, or
 * null when nothing matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public static class GameUtils {
  // The first descendant of that name at any depth, active or not
  public static Transform FindDeepChild(Transform parent, string name) {
    return FindDeepChildren(parent, name).FirstOrDefault();
  }


  public static GameObject FindDeepChild(GameObject parent, string name) {
    return FindDeepChild(parent.transform, name)?.gameObject;
  }


  public static List<Transform> FindDeepChildren(Transform parent, string name) {
    var found = new List<Transform>();
    // A child is added before its own descendants, and those come before its next sibling, so the
    // list is in depth-first order.
    foreach (Transform child in parent) {
      if (child.name == name) {
        found.Add(child);
      }
      found.AddRange(FindDeepChildren(child, name));
    }
    return found;
  }


  public static string StringifyList(List<string> list) {
    return "[" + string.Join(", ", list) + "]";
  }


  // '+' stays '+': EscapeDataString writes a space as %20
  public static Dictionary<string, string> GetUriQueryParams(Uri uri) {
    var result = new Dictionary<string, string>();
    foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) {
      var keyValue = pair.Split('=', 2);
      // A repeated key keeps its last value, and a pair without '=' maps to an empty string; for
      // example, l=Blue%20%2B%20gold gives "Blue + gold".
      result[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : string.Empty;
    }
    return result;
  }
}
