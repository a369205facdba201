/*
 * Names the two formats, MegaZarf and NetZarf, numbered zero and one.
 */
namespace Cyletec.MegaZarf.v1
{
    public enum MegaZarfFormat
    {
        MegaZarf = 0,
        NetZarf = 1
    }
}
