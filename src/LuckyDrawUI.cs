/*
 * A slot-machine window. A handle click checks Gold against ServerSettings.DefaultCapacity and
 * passes ShowLuckyDrawRunResult to PlayerData.Gamble; that callback turns the HeroRecord into
 * three reel indexes and starts the spin. Each frame, Update restarts every idle reel's ItemMove
 * pass with a random sprite until the reel has started 20 passes. It then sends the reel to Y 0
 * with its final sprite and sets that reel's bit in mhasChangeLuckyDrawConunt. Once all three bits
 * are set the spin ends, and three equal indexes show a win text and open the OpenBox window with
 * the stored record.
 */
using System.Collections;
using System.Collections.Generic;
using Rebellion;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public sealed class LuckyDrawUI : WindowBase
{
    public const int MaxCount = 5;
    public SkeletonGraphic SkeletonGraphicHandle;
    public SkeletonGraphic SkeletonGraphicLight;
    public SkeletonGraphic SkeletonGraphicWinLight;
    public GameObject GameObject1;
    public GameObject GameObject2;
    public GameObject GameObject3;
    public LuckyDrawScrollItem LuckyDrawScrollItem;
    public GameObject LuckyDrawRewardUI;
    private LuckyDrawItemImage ItemImage;
    /// <summary>
    /// Final reel indexes, one per reel, from CalLuckyDrawArray. The field is null until the first
    /// result arrives.
    /// </summary>
    private int[] LuckyDrawNumber;

    private bool LuckyDrawIsRuning;
    /// <summary>
    /// Counts of random passes started on reels 1, 2 and 3. At LuckyDrawCountMax (20), a reel
    /// switches to its final pass.
    /// </summary>
    private int lucyDrawCountGameObject;
    private int lucyDrawCountGameObject1;
    private int lucyDrawCountGameObject2;

    private readonly int LuckyDrawCountMax = 20;
    /// <summary>
    /// One bit per reel. All three together (value 7) mean every reel's final pass has been
    /// started.
    /// </summary>
    private readonly int lucyDrawCountIndex1 = 1 << 0;
    private readonly int lucyDrawCountIndex2 = 1 << 1;
    private readonly int lucyDrawCountIndex3 = 1 << 2;

    private int mhasChangeLuckyDrawConunt;
    private UnitController paramgHeroUnitController;
    private HeroRecord rewardItem;

    public UnitController ControlledUnit
    {
        set => paramgHeroUnitController = value;
    }

    // Start is called before the first frame update
    private void Start()
    {
        ItemImage = gameObject.GetComponent<LuckyDrawItemImage>();
        LuckyDrawIsRuning = false;
        SkeletonGraphicLight.AnimationState.SetAnimation(0, "2", true);
        SkeletonGraphicHandle.AnimationState.SetAnimation(0, "5", false);
        // Shows the price per draw, the same value that OnLuckyDrawHandleClicked checks against
        // Gold.
        transform.Find("Button/TextGem").GetComponent<Text>().text =  ServerSettings.DefaultCapacity.ToString();
        
    }

    /// <summary>
    /// Stops sound effects before closing, which includes the looping sound 5002 started by
    /// ShowLuckyDrawRunResult.
    /// </summary>
    public override void CloseWindow()
    {
        Singleton<SoundManager>.Instance.StopSfx();
        base.CloseWindow();
    }

    // Called once per frame
    private void Update()
    {
        if (LuckyDrawIsRuning)
        {
            // Bits are set when a final pass starts, not when it lands. The spin therefore ends
            // while the slower reels may still be sliding to Y 0.
            if (mhasChangeLuckyDrawConunt == (lucyDrawCountIndex1 | lucyDrawCountIndex2 | lucyDrawCountIndex3))
            {
                Singleton<SoundManager>.Instance.StopSfx();
               
                SkeletonGraphicLight.AnimationState.SetAnimation(0, "2", true);


                LuckyDrawIsRuning = false;


                // Only an all-equal result wins. A non-null HeroRecord gives three copies of one
                // type, so that case always lands here.
                if (LuckyDrawNumber[0] == LuckyDrawNumber[1] && LuckyDrawNumber[1] == LuckyDrawNumber[2])
                {
                    Debug.Log("中奖");
                    GetSuccessLuckyDrawItem(LuckyDrawNumber[0]);
                    LuckyDrawScrollItem.showRewardText("中奖了！！！");
                    
                    SkeletonGraphicWinLight.AnimationState.SetAnimation(0, "4", true);
                    ChangeCanvas();
                }
                

                return;
            }

            // Reel 1, at 4000 units/s. Below 20 passes, each finished pass is restarted toward
            // -200 with a random sprite. At 20, one final pass goes to Y 0 with LuckyDrawNumber[0]
            // and sets the reel's bit.
            if (lucyDrawCountGameObject >= LuckyDrawCountMax)
            {
                if ((mhasChangeLuckyDrawConunt & lucyDrawCountIndex1) == 0)
                    if (RunLuckyDrawByCall(GameObject1, 0, LuckyDrawNumber[0], 4000))
                        mhasChangeLuckyDrawConunt |= lucyDrawCountIndex1;
            }
            else
            {
                if (RunLuckyDrawByCall(GameObject1, -200, GetRandomLuckyDrawNumber(), 4000)) lucyDrawCountGameObject++;
            }

            // Reel 2 follows the same pattern at 3500 units/s, and reel 3 below it at 3000
            // units/s, so the reels reach their final passes at different times.
            if (lucyDrawCountGameObject1 >= LuckyDrawCountMax)
            {
                if ((mhasChangeLuckyDrawConunt & lucyDrawCountIndex2) == 0)
                    if (RunLuckyDrawByCall(GameObject2, 0, LuckyDrawNumber[1], 3500))
                        mhasChangeLuckyDrawConunt |= lucyDrawCountIndex2;
            }
            else
            {
                if (RunLuckyDrawByCall(GameObject2, -200, GetRandomLuckyDrawNumber(), 3500))
                    lucyDrawCountGameObject1++;
            }

            if (lucyDrawCountGameObject2 >= LuckyDrawCountMax)
            {
                if ((mhasChangeLuckyDrawConunt & lucyDrawCountIndex3) == 0)
                    if (RunLuckyDrawByCall(GameObject3, 0, LuckyDrawNumber[2], 3000))
                        mhasChangeLuckyDrawConunt |= lucyDrawCountIndex3;
            }
            else
            {
                if (RunLuckyDrawByCall(GameObject3, -200, GetRandomLuckyDrawNumber(), 3000))
                    lucyDrawCountGameObject2++;
            }
        }
    }

    private int GetRandomLuckyDrawNumber()
    {
        // The integer Range excludes its upper bound, so results are 0..4, which are the first
        // five ImageItems entries.
        return Random.Range(0, 5);
    }

    /// <summary>
    /// Starts a pass only if the reel is idle: it sets the target Y, speed and sprite, then returns
    /// true. While a pass is still running it returns false, so callers count only passes that
    /// actually started.
    /// </summary>
    private bool RunLuckyDrawByCall(GameObject target, float toY, int index, float tSpeed = 3000f)
    {
        var scroll = target.GetComponent<ItemMove>();
        if (!scroll.RunEnable)
        {
            scroll.RunEnable = true;
            scroll.EndY = toY;
            scroll.Speed = tSpeed;
            target.GetComponent<Image>().sprite = ItemImage.ImageItems[index];

           

            return true;
        }

        return false;
    }


    private void ChangeCanvas()
    {
        StartCoroutine(ShowOpenBoxWindow());
    }

    private IEnumerator ShowOpenBoxWindow()
    {
        // Waits 0.2 s, then opens the OpenBox window in BasementController's window container and
        // hands it rewardItem.
        yield return new WaitForSeconds(0.2f);
        Singleton<WindowManager>.Instance.OpenWindow(WindowId.OpenBox, BasementController.Instance.WindowContainer, 0.8f).GetComponent<OpenBoxUI>().SetItem(rewardItem);
        yield break;
    }

    /// <summary>
    /// Does nothing while a spin is running. With too little gold, it plays sound 9008 and shows a
    /// popup. Otherwise it loops win-light animation "3" and calls Gamble with
    /// ShowLuckyDrawRunResult as the callback.
    /// </summary>
    public void OnLuckyDrawHandleClicked()
    {
        Debug.Log("OnLuckyDrawHandleClicked");
        if (LuckyDrawIsRuning)
        {
            Debug.Log("Runing LuckyDraw");
            return;
        }

        var itemList = ModuleLocator.Get<PlayerData>();
        if (itemList.Gold < ServerSettings.DefaultCapacity)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Popup.Create(LocalizationManager.Translate("tips_insufficient_gold"), null)
                .AddAction(LocalizationManager.Translate("button_ok"));
            return;
        }

        
        SkeletonGraphicWinLight.AnimationState.SetAnimation(0, "3", true);
       

        itemList.Gamble(ShowLuckyDrawRunResult);
    }

    /// <summary>
    /// Stores the result and starts the handle and light animations before computing the reel
    /// indexes. If any index is negative, the method returns before LuckyDrawIsRuning is set, so
    /// the handle remains usable.
    /// </summary>
    private void ShowLuckyDrawRunResult(HeroRecord itm)
    {

        rewardItem = itm;
        
        SkeletonGraphicHandle.AnimationState.SetAnimation(0, "1", false);
        SkeletonGraphicLight.AnimationState.AddAnimation(0, "3", true, 0f);

        Singleton<SoundManager>.Instance.PlaySound(5001, false);
        LuckyDrawNumber = CalLuckyDrawArray(itm);
        if (LuckyDrawNumber[0] < 0 || LuckyDrawNumber[1] < 0 || LuckyDrawNumber[2] < 0)
        {
            Debug.LogError("LuckyDraw: call error");
            return;
        }

        LuckyDrawIsRuning = true;

        
        // Resets the pass counters and landed bits so Update begins a fresh spin.
        mhasChangeLuckyDrawConunt = 0;
        lucyDrawCountGameObject = 0;
        lucyDrawCountGameObject1 = 0;
        lucyDrawCountGameObject2 = 0;


        // Makes every reel idle so the next Update can start its first pass. A reel left at Y 0 by
        // a final pass never clears RunEnable by itself.
        GameObject1.GetComponent<ItemMove>().RunEnable = false;
        GameObject2.GetComponent<ItemMove>().RunEnable = false;
        GameObject3.GetComponent<ItemMove>().RunEnable = false;


        LuckyDrawScrollItem.showItemScroll();

        // The loop flag keeps this sound playing until Update or CloseWindow calls StopSfx.
        Singleton<SoundManager>.Instance.PlaySound(5002, true);

    }


    // RandArray
    public static int[] RandArray(int[] array)
    {
        // Builds a random permutation by taking a random element from the first n remaining and
        // shifting later ones left to close the gap, so the input array is overwritten. For
        // example, with [2,2,4], picking index 0 first gives tempArray[0] = 2 and leaves the array
        // as [2,4,4] with n = 2.
        var tempArray = new int[array.Length];
        var n = array.Length;
        var random = new System.Random();
        for (var i = 0; i < array.Length; i++)
        {
            //随机数
            var mIndex = random.Next(0, n);
            tempArray[i] = array[mIndex];
            for (var j = (int)mIndex; j < array.Length - 1; j++) array[j] = array[j + 1];
            n--;
        }

        return tempArray;
    }

    /// <summary>
    /// Maps a reward type to a reel index: gold 0, diamond 1, hero 2, weapon, component and
    /// ornament 3, daily challenge ticket 4. Any other type stays at 0, the same as gold.
    /// </summary>
    private int GetConfigType(RewardType type)
    {
        var configType = 0;
        switch (type)
        {
            case RewardType.gold:
                configType = 0;
                break;

            case RewardType.diamond:
                configType = 1;
                break;

            case RewardType.hero:
                configType = 2;
                break;

            case RewardType.weapon:
            case RewardType.component:
            case RewardType.ornament:
                configType = 3;
                break;
            case RewardType.DailyChallengeTicket:
                configType = 4;
                break;
        }

        return configType;
    }

    public int[] CalLuckyDrawArray(HeroRecord item)
    {
        var ints = new[] { -1, -1, -1 };

        if (item != null)
        {
            var type = GetConfigType(item.Hero);
            // All three reels get the same index, which makes Update report a win.
            for (var i = 0; i < 3; ++i) ints[i] = type;
        }
        else
        {
            // About 30% of misses show a near-miss pair. For example, r = 3 and r_ = 3 makes r_ 4,
            // giving [3,3,4], which RandArray then reorders; r = r_ = 4 wraps r_ to 0.
            if (UnityEngine.Random.value < 0.3f)
            {
                var r = GetRandomLuckyDrawNumber();
                var r_ = GetRandomLuckyDrawNumber();
                if (r == r_)
                   r_ = (r_ + 1) % 5;

                ints[0]=r;
                ints[1]=r;
                ints[2]=r_;
                ints = RandArray(ints);
            }
            else
            {

                // The other misses take the first three entries of a shuffled 0..4.
                var N = new int[5] { 0, 1, 2, 3, 4 };
                RandomHelper.Shuffle(N);
                for (var i = 0; i < 3; ++i)
                    ints[i] = N[i];
            }
        }

        Debug.Log(ints[0] + ", " + ints[1] + ", " + ints[2]);

        return ints;
    }

    private void GetSuccessLuckyDrawItem(int index)
    {
        
    }

    /// <summary>
    /// Has ConfigManager turn a chest result for the current chapter into a reward, and gives it to
    /// the controlled hero to pick up at its position. ControlledUnit must be set first.
    /// </summary>
    private void OpenChest(ChestResult data)
    {
        ChestReward reward = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex,data);

        paramgHeroUnitController.GetComponent<HeroCmp>().PickUpItem(reward, paramgHeroUnitController.transform
            .position);
    }

    /// <summary>
    /// Its signature matches LuckyDrawRewardShow.Closed. It starts the display cycle again, loops
    /// light animation "2" and plays win-light animation "5" once.
    /// </summary>
    private void RewardBackClick(MonoBehaviour m)
    {
        this.LuckyDrawScrollItem.showItemScroll();
        SkeletonGraphicLight.AnimationState.SetAnimation(0, "2", true);
        SkeletonGraphicWinLight.AnimationState.SetAnimation(0, "5", false);
    }
}
