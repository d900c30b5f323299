namespace Rebellion.Item
{
    /// <summary>
    /// Weapon family, from WeaponData.WeaponType; any kind other than Gun is built as a sword.
    /// Pistol and Rifle are the gun kind under the names the abilities use.
    /// </summary>
    public enum WeaponKind
    {
        Gun,
        Sword,
        Pistol = Gun,
        Rifle = Gun
    }
}
