/*
 * Signature for listeners taking no arguments and returning nothing.
 */
namespace UnionAssets.FLE
{
    public delegate void EventHandlerFunction();
}
