using System.Collections.Generic;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  /// <summary>
  /// A utility class provide convenient methods for xaml views.
  /// </summary>
  internal sealed class DialogUtility
  {
    /// <summary>
    /// Check whether a string is duplicated with existing strings.
    /// </summary>
    /// <param name="str">The string to check.</param>
    /// <param name="existingStrings">The existing strings.</param>
    /// <returns>True if the string is duplicated, false if not.</returns>
    public static bool IsStringDuplicated(string str, List<string> existingStrings)
    {
      // A null or empty name, or a missing list, counts as a duplicate, so callers reject a blank
      // name instead of accepting it.
      if (string.IsNullOrEmpty(str) || existingStrings == null)
        return true;

      // Both sides are trimmed and lower-cased before comparing, so " Set A" and "set a" collide.
      var strToCompare = TrimAndLowerString(str);
      foreach (var existingStr in existingStrings)
      {
        var existingStringToCompare = TrimAndLowerString(existingStr);
        if (existingStringToCompare == strToCompare)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Return a string which was trimmed and turned to lower case.
    /// </summary>
    /// <param name="str">The original string.</param>
    /// <returns>The string which was trimmed and turned to lower case.</returns>
    public static string TrimAndLowerString(string str)
    {
      // Null or empty gives an empty string, so comparing a null existing entry never throws.
      if (string.IsNullOrEmpty(str))
        return string.Empty;

      return str.Trim().ToLower();
    }
  }
}
