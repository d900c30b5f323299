/*
 * Field attribute holding a display label string; deriving from PropertyAttribute lets Unity
 * inspector drawers read it.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class LabelAttribute : PropertyAttribute
    {
        public string Label;

        public LabelAttribute(string newLabel)
        {
            Label = newLabel;
        }
    }
}
