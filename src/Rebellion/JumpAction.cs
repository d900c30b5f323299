/*
 * Declares an AI action that adds no behaviour beyond AiAction's defaults.
 */
using Geometry;
using UnityEngine;

namespace Rebellion
{
    public class JumpAction : AiAction
    {
    }
}
