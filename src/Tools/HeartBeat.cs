/*
 * Offers a static doBeat method that takes one object argument and has an empty body.
 */
using CommonTools;

namespace DorraBex.Tools
{
    class HeartBeat
    {
        public static void doBeat(object arg)
        {
        }
    }
}
