// Stand-in of the host's string helpers.
using System;
using System.Linq;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string value, params string[] candidates) =>
            candidates.Any(candidate => string.Equals(value, candidate, StringComparison.OrdinalIgnoreCase));
    }
}
