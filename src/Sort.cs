/*
 * Renders one sort descriptor as a Dynamic LINQ ordering clause; only a Dir of "desc", in any
 * case, sorts descending.
 */
using System;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    public class Sort
    {
        public string Field { get; set; }
        public string Dir { get; set; } = "asc";

        public string ToExpression()
            => Field + " " + (((Dir ?? "asc").Trim().ToLowerInvariant()) == "desc" ? "descending" : "ascending");
    }
}
