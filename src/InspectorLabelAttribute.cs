/// <summary>
/// Inspector label for a field, shown with its label.
/// </summary>
public class InspectorLabelAttribute : FieldLabelAttribute
{
    public InspectorLabelAttribute(string label) : base(label, true)
    {
    }
}
