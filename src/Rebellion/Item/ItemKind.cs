namespace Rebellion.Item
{
    /// <summary>
    /// Kind of an item; ItemDataBase.Type holds its int value. Gun is the weapon kind under
    /// another name.
    /// </summary>
    public enum ItemKind
    {
        Weapon,
        Ammo,
        Coin,
        LifeFlask,
        Ornament,
        Blueprint,
        Ability,
        SoulPiece,
        CoinBag,
        TempArmor,
        MaxArmor,
        MaxLife,
        Potion,
        Gun = Weapon
    }
}
