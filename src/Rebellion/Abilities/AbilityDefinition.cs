/*
 * Wraps one ability's KeyValue block for an item. ParseData keeps the "AbilitySpecial" child as
 * the argument table and the "Modifiers" child as the modifier table. AttachPassives builds an
 * ItemAbility for each modifier flagged Passive and adds it to the given item. RegisterPassives
 * removes modifiers flagged Passive or RORA from the stored item. The TryGet readers look up
 * AbilitySpecial values by key and evaluate any value containing "$" as an expression. The TryRead
 * readers take a KeyValue whose value, if it contains "%", names an AbilitySpecial key instead of
 * being a literal.
 */
using B83.ExpressionParser;
using KVLib;
using Rebellion.Item;
using Rebellion.Util;
using System;
using UnityEngine;

namespace Rebellion.Abilities
{
    public class AbilityDefinition
    {
        public string Name { get { return m_Name; } }

        /// <summary>
        /// 参数要定义的名字
        /// </summary>
        private string m_Name;

        /// <summary>
        /// 计算方式
        /// </summary>
        private ExpressionEvaluator m_Parser;

        private KeyValue m_Arguments;
        private KeyValue m_ModifierData;

        private Rebellion.Item.Item m_Item;

        public KeyValue Modifiers { get { return m_ModifierData; } }

        public AbilityDefinition(string name,KeyValue key,Rebellion.Item.Item irt)
        {
            m_Name = name;
            m_Item = irt;
            ParseData(key);
        }
        
        /// <summary>
        /// Unknown child keys are ignored, and a later child with the same key replaces an earlier
        /// one. A missing section leaves its field null, and the matching readers then return
        /// false.
        /// </summary>
        private void ParseData(KeyValue data)
        {
            foreach(var childData in data.Children)
            {
                switch (childData.Key)
                {
                    case "AbilitySpecial":
                        m_Arguments = childData;
                        break;
                    case "Modifiers":
                        m_ModifierData = childData;
                        break;
                }
            }
        }


        /// <summary>
        /// Adds to the item passed in, not to m_Item from the constructor. Passive is compared
        /// case-insensitively, so "True" counts. Any other value, or no Passive key, skips that
        /// modifier.
        /// </summary>
        public void AttachPassives(Rebellion.Item.Item irt)
        {
            if(m_ModifierData!= null)
            {
                foreach (var kv in m_ModifierData.Children)
                {
                    var tri= kv["Passive"];
                    if (tri != null)
                    {
                        bool isTrue = false;
                        if (string.Equals(tri.Value, "true", System.StringComparison.OrdinalIgnoreCase))
                        {
                            isTrue = true;
                        }
                        if (isTrue)
                        {
                            var trigger = ItemAbility.Create(irt, kv.Key, this, kv);
                            irt.AddModifier(trigger);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Only removes. Each modifier whose Passive or RORA value is a case-insensitive "true" is
        /// removed from m_Item by its key together with this definition. A modifier flagged both
        /// gets the removal call twice.
        /// </summary>
        public void RegisterPassives()
        {
            if (m_ModifierData != null)
            {
                foreach(var kv in m_ModifierData.Children)
                {

                    var tri = kv["Passive"];
                    if (tri != null)
                    {
                        bool isTrue = false;
                        if (string.Equals(tri.Value, "true", System.StringComparison.OrdinalIgnoreCase))
                        {
                            isTrue = true;
                        }
                        if (isTrue)
                        {
                            m_Item.RemoveModifiersByNameAndAbility(kv.Key, this);
                        }
                    }


                    var tem = kv["RORA"];
                    if (tem != null)
                    {
                        bool isTrue = false;
                        if (string.Equals(tem.Value, "true", System.StringComparison.OrdinalIgnoreCase))
                        {
                            isTrue = true;
                        }
                        if (isTrue)
                        {
                            m_Item.RemoveModifiersByNameAndAbility(kv.Key, this);
                        }
                        
                    }
                }
               
            }

        }
        /// <summary>
        /// The evaluator is created on first use and then reused. The whole string, including the
        /// "$", is passed to Evaluate, and its Value is converted to T with Convert.ChangeType.
        /// </summary>
        private T CalcParam<T>(string param)
        {
            if (m_Parser == null)
            {
                m_Parser = new ExpressionEvaluator();
            }
            return (T) Convert.ChangeType(m_Parser.Evaluate(param).Value, typeof(T));
        }

        /// <summary>
        /// Returns true as soon as the key exists; value stays 0 on a miss. A plain value such as
        /// "5" goes through int.Parse, which throws on malformed text instead of returning false.
        /// Any value containing "$" is evaluated as an expression.
        /// </summary>
        public bool TryGetInt(string key, out int value)
        {
            value = 0;
            if (m_Arguments != null)
            {
                var val = m_Arguments[key];
                if (val != null)
                {
                    var v = val.Value;
                    if (v.Contains("$"))
                    {
                        value = CalcParam<int>(v);
                    }
                    else
                    {
                        value = int.Parse(v);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as TryGetInt, but with float.Parse for literals and the expression result
        /// converted to float.
        /// </summary>
        public bool TryGetFloat(string key, out float value)
        {
            value = 0;
            if (m_Arguments != null)
            {
                var val = m_Arguments[key];
                if(val != null)
                {
                    var v = val.Value;
                    if (v.Contains("$"))
                    {
                        value = CalcParam<float>(v);
                    }
                    else
                    {
                        value= float.Parse(v);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only presence is checked, so any text other than a case-insensitive "true" still returns
        /// true with value false.
        /// </summary>
        public bool TryGetBool(string key, out bool value)
        {
            value = false;
            if(m_Arguments != null)
            {
                var val = m_Arguments[key];
                if(val != null)
                {
                    value= string.Equals(val.Value, "true", StringComparison.OrdinalIgnoreCase);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the raw text with no "$" evaluation.
        /// </summary>
        public bool TryGetString(string key, out string value)
        {
            value = null;
            if (m_Arguments != null)
            {
                var val = m_Arguments[key];
                if (val != null)
                {
                    value = val.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A value containing "%" drops its first character and reads the rest from AbilitySpecial.
        /// For example, "%damage" reads key "damage", with any "$" expression there evaluated.
        /// Other values are parsed by KeyValue.TryGet.
        /// </summary>
        public bool TryReadInt(KeyValue key, out int value)
        {
            value = 0;
            if (key != null)
            {
                var v = key.Value;
                if (v.Contains("%"))
                {
                    return TryGetInt(v.Substring(1), out value);
                }
                
                return key.TryGet(out value);
            }
            return false;
        }


        /// <summary>
        /// Same "%" indirection as TryReadInt, resolved through TryGetFloat.
        /// </summary>
        public bool TryReadFloat(KeyValue key, out float value)
        {
            value = 0;
            if (key != null)
            {
                var v = key.Value;
                if (v.Contains("%"))
                {
                    return TryGetFloat(v.Substring(1), out value);
                }
                return key.TryGet(out value);
            }
            return false;
        }

        /// <summary>
        /// Same "%" indirection, resolved through TryGetBool.
        /// </summary>
        public bool TryReadBool(KeyValue key, out bool value)
        {
            value = false;
            if(key != null)
            {
                var v = key.Value;
                if (v.Contains("%"))
                {
                    return TryGetBool(v.Substring(1), out value);
                }
                return key.TryGet(out value);
            }
            return false;
        }

        /// <summary>
        /// Unlike the other readers, this returns true for any non-null key. That holds even when a
        /// "%" reference names a missing AbilitySpecial entry, in which case value is left null.
        /// </summary>
        public bool TryReadString(KeyValue key, out string value)
        {
            value = null;
            if(key != null)
            {
                var v = key.Value;
                if (v.Contains("%"))
                {
                    TryGetString(v.Substring(1), out value);
                }
                else
                {
                    value = key.Value;
                }

                return true;
            }
            return false;
        }


    }
}
