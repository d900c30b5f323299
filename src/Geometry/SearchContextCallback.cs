/*
 * Declares a callback type that takes an AiAgent and returns nothing.
 */
namespace Geometry
{
    public delegate void SearchContextCallback(AiAgent agent);
}
