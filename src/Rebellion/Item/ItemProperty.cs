namespace Rebellion.Item
{
    /// <summary>
    /// An upgrade handed to WeaponController.UpdateProperty, which takes no value from it yet.
    /// </summary>
    public class ItemProperty
    {
    }
}
