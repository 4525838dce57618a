/*
 * Declares the callback through which each SDK request reports its OrangeResult, and the enums
 * that Init and Login take.
 */
using CaldaNix;

namespace Talvovik
{
    public delegate void OrangeDelegate(OrangeResult result);

    public enum LoginType
    {
        GUEST,
        FACEBOOK,
        HANGAME
    }

    public enum Platform
    {
        None,
        Standalone
    }

    public enum MarketType
    {
        None
    }

    public enum ServiceZone
    {
        Real
    }
}
