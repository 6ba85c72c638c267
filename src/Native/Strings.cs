/*
 * Tells whether any flag in one comma-separated list also appears in another. findFlags is first
 * cut into non-empty slices without copying strings. dataFlags is then walked entry by entry, and
 * each trimmed entry is compared with every wanted flag, ignoring case. The first match returns
 * true.
 */
using System;
using System.Collections.Generic;

namespace WebServices.Native
{
    internal static class Strings
    {
        public static bool CheckFlagString(string dataFlags, string findFlags)
        {
            // A null or empty string on either side means no match.
            if (string.IsNullOrEmpty(dataFlags) || string.IsNullOrEmpty(findFlags))
            {
                return false;
            }

            var data = dataFlags.AsSpan().Trim();

            var flags = new List<ReadOnlyMemory<char>>();
            var find = findFlags.AsMemory();
            int idx;
            // For "a, b,c" this loop adds "a" and "b" and leaves "c" for the tail check below.
            while ((idx = find.Span.IndexOf(',')) >= 0)
            {
                var flag = find.Slice(0, idx);
                var trimmed = flag.Span.Trim();
                // The lengths differ only when the slice has surrounding whitespace. The start
                // offset is found by skipping leading whitespace, because trimming the Span gives
                // a span and not a slice of the Memory that the list stores.
                if (trimmed.Length != flag.Length)
                {
                    if (trimmed.Length > 0)
                    {
                        var start = 0;
                        var span = flag.Span;
                        while (start < span.Length && char.IsWhiteSpace(span[start]))
                        {
                            start++;
                        }

                        flags.Add(flag.Slice(start, trimmed.Length));
                    }
                }
                else
                {
                    if (flag.Length > 0)
                    {
                        flags.Add(flag);
                    }
                }

                find = find.Slice(idx + 1);
            }

            find = find.Trim();
            if (find.Length > 0)
            {
                flags.Add(find);
            }
            // Data entries are trimmed before comparing. An empty entry, as in "x,,y", matches
            // nothing, and the walk moves on.
            while (data.Length > 0)
            {
                idx = data.IndexOf(',');
                if (idx > -1)
                {
                    var flag = data.Slice(0, idx).Trim();
                    foreach (var f in flags)
                    {
                        if (flag.Equals(f.Span, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                    data = data.Slice(idx + 1);
                }
                else
                {
                    // This is the last entry after the final comma, and the loop ends here whether
                    // or not it matched.
                    var flag = data.Trim();
                    foreach (var f in flags)
                    {
                        if (flag.Equals(f.Span, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                    break;
                }
            }
            
            return false;
        }
    }
}
