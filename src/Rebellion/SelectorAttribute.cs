/*
 * Property attribute for a serialized field that carries a Direction2 value in Kind for a property
 * drawer to read; it allows one per field and is inherited.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class SelectorAttribute : PropertyAttribute
    {
        public Direction2 Kind;

        public SelectorAttribute(Direction2 kind)
        {
            Kind = kind;
        }
    }
}
