/*
 * A property attribute that carries a label string and a show-label flag. The parameterless
 * constructor leaves Label null and sets ShowLabel to true.
 */
using UnityEngine;

public class FieldLabelAttribute:PropertyAttribute
{
    public string Label;
    public bool   ShowLabel;
    public FieldLabelAttribute()
              {             
                  ShowLabel = true;
              }
    public FieldLabelAttribute(string  label, bool showLabel)
          {
              Label=label;
              ShowLabel=showLabel;
          }
}
