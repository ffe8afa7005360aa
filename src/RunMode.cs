/*
 * Two run modes: building a patch or deploying one.
 */
namespace MideVia
{
    enum RunMode
    {
        buildPatch,
        deployPatch
    }
}
