/*
 * Parses a page selection such as "1,3-5,last2-last" into inclusive page ranges, replacing "last"
 * with the page count and "lastN" with the page count minus N. CalculateTotalPages and InRange
 * then count or test pages against those ranges. Any bad token makes FromString return false with
 * ranges null, and makes CalculateTotalPages return 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
  public static class PageRangeWrapper
  {
    public static bool FromString(string input, int pages, out List<Tuple<int, int>> ranges)
    {
      ranges = null;
      if (pages < 1) return false;
      // Only the exact lowercase "all" takes this shortcut; any other input is lowercased below
      // before parsing.
      if (input == "all") {
        ranges = new List<Tuple<int, int>> { new Tuple<int, int>(1, int.MaxValue) };
        return true;
      }
      bool res = false;
      try {
        ranges = new List<Tuple<int, int>>();
        // Null input throws here, and the catch turns that into false. Empty input yields no
        // tokens and succeeds with an empty list.
        var l = input.ToLowerInvariant().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var s in l) {
          var r = s;
          for(; ;) {
            int k = r.IndexOf("last");
            if (k == -1)
              break;
            if (r.Length >= k + 5 && char.IsDigit(r[k + 4])) { // last1, last2...
              int offs = 0, len = 4;
              for (int i = k + 4; i < r.Length; i++) {
                if (!char.IsDigit(r[i]))
                  break;
                offs = offs * 10 + (r[i] - '0');
                len++;
              }
              if (offs > pages)
                return false;
              // Replaces this token only, and each pass removes one "last", so the loop ends.
              // With 10 pages, "last2" becomes "8".
              r = r.Substring(0, k) + (pages - offs) + r.Substring(k + len);
            }
            else // last
              r = r.Substring(0, k) + pages + r.Substring(k + 4);
          }
          // With 10 pages, "last-last3" has become "10-7" above, and the swap below stores (7,
          // 10). Any parts after a second dash are not read.
          if (r.Contains('-')) {
            var t = r.Split(new char[] { '-' });
            if (t.Length < 2 || 
                !int.TryParse(t[0], out int x) || x <= 0 ||
                !int.TryParse(t[1], out int y) || y <= 0)
              return false;
            if (x > y) Func.Swap(ref x, ref y);
            ranges.Add(new Tuple<int, int>(x, y));
          }
          else {
            if (!int.TryParse(r, out int x) || x <= 0)
              return false;
            ranges.Add(new Tuple<int, int>(x, x));
          }
        }
        res = true;
      }
      catch {
      }
      finally {
        if (!res)
          ranges = null;
      }
      return res;
    }

    public static int CalculateTotalPages(string input, int pages)
    {
      if (input == "all")
        return pages;
      if (FromString(input, pages, out var ranges)) {
        int n = 0;
        foreach (var x in ranges) {
          // Ranges are clipped to the page count: with 5 pages, 3-9 adds 3 and 7-9 adds nothing.
          // Overlapping ranges each add their own pages.
          if (x.Item1 <= pages && x.Item2 <= pages) {
            if (x.Item1 == x.Item2)
              n++;
            else
              n += x.Item2 - x.Item1 + 1;
          }
          else if (x.Item1 <= pages)
            n += pages - x.Item1 + 1;
        }
        return n;
      }
      return 0;
    }

    public static bool InRange(in List<Tuple<int, int>> ranges, int xpage)
    {
      foreach (var r in ranges)
        if (xpage >= r.Item1 && xpage <= r.Item2)
          return true;
      return false;
    }
  } // PageRangeWrapper
} // Utils
