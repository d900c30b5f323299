/*
 * Empty PropertyAttribute for marking single fields; it holds no data.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false),]
    public class ParameterHintAttribute : PropertyAttribute
    {
    }
}
