namespace Rebellion
{
    /// <summary>
    /// A stat store that a unit holds, one instance per runtime type (see Unit2.FindComponent).
    /// </summary>
    public interface StatBase
    {
    }
}
