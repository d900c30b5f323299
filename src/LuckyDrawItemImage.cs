/*
 * At Start, copies six sprites assigned in the inspector into ImageItems in a fixed order: coin,
 * soul, weapon, best weapon, more soul, hero. LuckyDrawUI reads this array by reel index.
 */
using UnityEngine;

/// <summary>
///     拉霸物品图片Image，当然也可以理解为滚动表
/// </summary>
public sealed class LuckyDrawItemImage : MonoBehaviour
{
    public Sprite ImageBestWeapon;

    public Sprite ImageCoin;
    public Sprite ImageHero;
    public Sprite[] ImageItems;

    public Sprite ImageMoreSoul;

    public Sprite ImageSoul;

    public Sprite ImageWeapon;

    // Start is called before the first frame update
    private void Start()
    {
        // Start replaces any array set in the inspector, so the order of indexes below is the only
        // one that readers see.
        ImageItems = new Sprite[6];
        ImageItems[0] = ImageCoin;
        ImageItems[1] = ImageSoul;
        ImageItems[2] = ImageWeapon;
        ImageItems[3] = ImageBestWeapon;
        ImageItems[4] = ImageMoreSoul;
        ImageItems[5] = ImageHero;
    }
}
