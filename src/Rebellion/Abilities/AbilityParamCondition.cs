/*
 * Branches an ability on whether a named special parameter of the owner is positive. The
 * constructor reads the parameter name, builds child lists from the optional OnTrue and OnFalse
 * blocks and chooses int or float handling from "ValueType". On each Execute the current value is
 * read from the owner and compared with zero, and the matching list runs with the unit that was
 * passed in. Initialize forwards to the children of both lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using KVLib;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// AbilityParamBT0
    /// 技能参数大于0
    /// </summary>
    public sealed class AbilityParamCondition : AbilityAction2
    {
        private List<AbilityAction2> onTrueActions = null;
        private List<AbilityAction2> onFalseActions = null;
        private string paramName;
        private ValueKind valueKind;
        private float floatValue;
        private int intValue;
        /// <summary>
        /// The enum's first member, INT, is also the field's default value.
        /// </summary>
        private enum ValueKind
        {
            INT,
            FLOAT,
        }

        // 构造
        public AbilityParamCondition(string type, KeyValue keyValue, AbilityBase ability)
            : base(type, keyValue, ability)
        {
            paramName = keyValue["paramName"].Value;

            KeyValue onTrue = keyValue["OnTrue"];
            if (onTrue != null)
            {
                onTrueActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onTrue, onTrueActions, context);
            }

            KeyValue onFalse = keyValue["OnFalse"];
            if (onFalse != null)
            {
                onFalseActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFalse, onFalseActions, context);
            }

            // Only the exact strings "INT" and "FLOAT" are recognised; any other value, or a
            // differently cased one, leaves valueKind at its default, INT, so the parameter is
            // then tested as an int.
            string kind = keyValue["ValueType"].Value;
            switch (kind)
            {
                case "INT":
                    valueKind = ValueKind.INT;
                    owner.TryGetInt(keyValue["Value"], ref intValue);
                    break;
                case "FLOAT":
                    valueKind = ValueKind.FLOAT;
                    owner.TryGetFloat(keyValue["Value"], ref floatValue);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The test is the parameter's live value compared with zero, read fresh on every call.
        /// </summary>
        public override void Execute(Unit2 unit = null)
        {
            bool test = false;

            switch (valueKind)
            {
                case ValueKind.INT:
                    // The value starts at 0 before the lookup, so a parameter that the lookup
                    // leaves untouched tests as false.
                    int currentValue = 0;
                    owner.TryGetSpecialInt(paramName, ref currentValue);
                    // Strictly greater than zero: 3 gives true, while 0 and -1 both give false and
                    // so run OnFalse.
                    test = currentValue > 0 ? true : false;
                    break;
                case ValueKind.FLOAT:
                    float value = 0f;
                    owner.TryGetSpecialFloat(paramName, ref value);
                    // Values such as 0.01 give true, and 0.0 or anything negative gives false.
                    test = value > 0f ? true : false;
                    break;
                default:
                    break;
            }

            if (test)
            {
                if (onTrueActions != null)
                {
                    foreach (var action in onTrueActions)
                    {
                        action.Execute(unit);
                    }
                }
            }
            else
            {
                if (onFalseActions != null)
                {
                    foreach (var action in onFalseActions)
                    {
                        action.Execute(unit);
                    }
                }
            }
        }

        public override void Initialize()
        {
            if (onTrueActions != null)
            {
                foreach (var action in onTrueActions)
                {
                    action.Initialize();
                }
            }

            if (onFalseActions != null)
            {
                foreach (var action in onFalseActions)
                {
                    action.Initialize();
                }
            }
        }
    }
}
