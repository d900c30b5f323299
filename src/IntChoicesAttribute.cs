/*
 * A property attribute, for fields only, that stores the integer list given to its constructor in
 * the order it was passed.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class IntChoicesAttribute:PropertyAttribute
{
   public int[] Choices;
   public IntChoicesAttribute(params int[] choices)
              {             
                  Choices=choices;
              }
}
