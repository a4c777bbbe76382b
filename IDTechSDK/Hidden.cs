using System;

// Stand-ins for the tables that 002 and 009 hide their own numbers and strings in. The tables
// are not part of this repository and are not rebuilt: each lookup refuses.
namespace A
{
    public static class G
    {
        public static int S(int offset) { throw new NotSupportedException("hidden table A.G.S is not available"); }
    }

    public static class H
    {
        public static string K(int offset) { throw new NotSupportedException("hidden table H.K is not available"); }
    }

    public static class KM
    {
        public static int F(int offset) { throw new NotSupportedException("hidden table A.KM.F is not available"); }
    }

    public static class NM
    {
        public static string M(int offset) { throw new NotSupportedException("hidden table A.NM.M is not available"); }
    }
}
