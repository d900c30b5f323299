/*
 * Shows a reward popup that lists the granted items, with each record filling one slot in the
 * scroll view's content. Existing children are reused, and the first child is cloned as a template
 * for any extra slots. After filling, the content pops in from zero scale. A null or empty list
 * closes the window instead.
 */
using DG.Tweening;
using Rebellion.AssetBundles;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
public sealed class GetItemUI : WindowBase
{
    Transform content;
    GameObject itemTemplate;
    void Start()
    {
        InitReferences();
    }

    private void InitReferences()
    {
        content=transform.Find("Scroll View/Viewport/Content");
        itemTemplate=content.GetChild(0).gameObject;
    }
    public void SetItems(List<HeroRecord> items)
    {
        // SetItems can run before Start, so the references are found here on first use.
        if (itemTemplate==null)
        {
            InitReferences();
        }
        if (items==null||items.Count==0)
        {
            CloseWindow();
            return;
        }
        // childCount is read once, so clones added during the loop are not reused; for example, 3
        // children and 5 items reuse slots 0 to 2 and clone two more. Children past the item count
        // are left as they are.
        for (int i=0,childCount=content.childCount,count=items.Count;i<count;i++)
        {
            GameObject item = null;
            if (i<childCount)
            {
                item=content.GetChild(i).gameObject;
            }else
            {
                item=Instantiate(itemTemplate);
                item.transform.SetParent(content);
                item.transform.localScale=Vector3.one;
            }
            SetupItem(item,items[i]);
        }
        content.localScale=Vector3.zero;
        content.DOScale(1,0.5f).SetEase(Ease.OutExpo);
    }
    private  void SetupItem(GameObject itemObject,HeroRecord record)
    {
        if (itemObject==null)
        {
            return;
        }
        Image icon= itemObject.GetComponent<Image>();
        Text amountText= itemObject.transform.Find("Amount").GetComponent<Text>();
        // RewardType values not listed here keep the slot's previous sprite, and the amount text
        // always shows record.Level.
        switch (record.Hero)
        {
            case RewardType.gold:
                icon.sprite=AssetBundleManager.LoadAsset<Sprite>("coin_icon","jinbi");
                break;
            case RewardType.diamond:
                icon.sprite=AssetBundleManager.LoadAsset<Sprite>("coin_icon","zuanshi");
                break;
            case RewardType.weapon:
                icon.sprite=AssetBundleManager.LoadAsset<Sprite>("coin_icon","weapon");
                break;
            case RewardType.component:
                icon.sprite=AssetBundleManager.LoadAsset<Sprite>("coin_icon","lingjian");
                break;
            case RewardType.ornament:
                icon.sprite=AssetBundleManager.LoadAsset<Sprite>("coin_icon","ornament");
                break;
            case RewardType.hero:
                icon.sprite=AssetBundleManager.LoadAsset<Sprite>("hero_icon","head_"+ record.HeroId);
                break;
        }
        amountText.text=record.Level.ToString();
    }

}
}
