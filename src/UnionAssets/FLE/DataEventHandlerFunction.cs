/*
 * Signature for listeners that receive a CEvent argument.
 */
namespace UnionAssets.FLE
{
    public delegate void DataEventHandlerFunction(CEvent e);
}
