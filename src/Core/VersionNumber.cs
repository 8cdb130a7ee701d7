namespace Lorrerio.Launcher.Core;

/// <summary>Orders dotted version numbers such as "1.10.0".</summary>
public static class VersionNumber
{
    /// <summary>
    /// Compares the numeric parts left to right, so "1.10.0" is newer than "1.9.0". A missing part
    /// counts as 0, so "1.2" equals "1.2.0". Negative, zero or positive like any Compare.
    /// </summary>
    public static int Compare(string a, string b)
    {
        var left = a.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var right = b.Split('.', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < Math.Max(left.Length, right.Length); i++)
        {
            var order = (i < left.Length ? int.Parse(left[i]) : 0).CompareTo(i < right.Length ? int.Parse(right[i]) : 0);
            if (order != 0)
            {
                return order;
            }
        }

        return 0;
    }
}
