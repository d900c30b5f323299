/*
 * Animates one display Image that cycles through LuckyDrawTips.Items[0..4], showing each item's
 * sprite and its Text_Item caption with an x3 prefix. While running, each item slides toward Y 0
 * for the first 3 seconds of its stay. It then slides down to -70, wraps to +70 and moves on to
 * the next item. showRewardText stops the cycle and swaps the image for a message, and
 * showItemScroll starts the cycle again.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LuckyDrawScrollItem : MonoBehaviour
{
    public Image Image;

    public float Speed = 1000f;
    private int index;

    /// <summary>
    /// The Y at which an item leaves; its negation, +70, is the Y at which the next item enters.
    /// </summary>
    private readonly float itemLocalPositionEndY = -70f;

    private bool isRuning;
    public LuckyDrawTips LuckyDrawTips;
    public LuckyDrawUI LuckyDrawUI;
    public float StayTime;
    public Text Text;
    public Text RewardText;

    private bool isRunning
    {
        get => isRuning;
        set => isRuning = value;
    }

    // Start is called before the first frame update
    private void Start()
    {
        isRunning = true;
        // Needs Items[0] to have an Image and a child named Text_Item with a Text on it; the later
        // wraps need the same on Items[1..4].
        Image.sprite = LuckyDrawTips.Items[0].GetComponent<Image>().sprite;
        var t = LuckyDrawTips.Items[0].transform.Find("Text_Item");
        Text.text = "x3 " + t.gameObject.GetComponent<Text>().text;
        Debug.Log(Speed);

        // Speed is forced back to 1000 after it is logged, so an inspector value only shows in the
        // log.
        Speed = 1000f;
    }

    // Update is called once per frame
    private void Update()
    {
        var x = Image.gameObject.transform.localPosition.x;
        var y = Image.gameObject.transform.localPosition.y;
        var z = Image.gameObject.transform.localPosition.z;
        if (!isRunning)
        {
            return;
        }
        StayTime += Time.deltaTime;
        float distance = Speed * Time.deltaTime;
        // StayTime builds up per item; during the first 3 s the image eases toward Y 0 and the
        // frame ends here.
        if (StayTime < 3)
        {
            Image.gameObject.transform.localPosition = Vector3.MoveTowards(Image.gameObject.transform.localPosition,
                new Vector3(x, 0f, z), distance);
            return;
        }

        Image.gameObject.transform.localPosition = Vector3.MoveTowards(Image.gameObject.transform.localPosition,
            new Vector3(x, itemLocalPositionEndY, z), distance);
        // Within 1 unit of -70 the next item is loaded. For example, index 4 becomes (4+1)%5 = 0,
        // so only Items[0..4] are ever shown.
        if (Mathf.Abs(Image.gameObject.transform.localPosition.y - itemLocalPositionEndY) < 1)
        {
            StayTime = 0f;
            Image.gameObject.transform.localPosition = new Vector3(x, -itemLocalPositionEndY, z);
            index++;
            index = index % 5;
            Image.sprite = LuckyDrawTips.Items[index].GetComponent<Image>().sprite;
            var t = LuckyDrawTips.Items[index].transform.Find("Text_Item");
            Text.text = "x3" + t.gameObject.GetComponent<Text>().text;
        }
    }

    /// <summary>
    /// Freezes the display on Items[index] at Y 0 and stops the cycle. A negative index returns
    /// without any change.
    /// </summary>
    private void SetLuckyDrawItemByIndex(int index)
    {
        if (index < 0)
        {
            return;
        }

        isRunning = false;
        StayTime = 0f;
        Image.sprite = LuckyDrawTips.Items[index].GetComponent<Image>().sprite;
        var t = LuckyDrawTips.Items[index].transform.Find("Text_Item");
        Text.text = "x3" + t.gameObject.GetComponent<Text>().text;
        var x = Image.gameObject.transform.localPosition.x;
        var z = Image.gameObject.transform.localPosition.z;
        Image.gameObject.transform.localPosition = new Vector3(x, 0f, z);
    }

    /// <summary>
    /// Stops the cycle and resets StayTime, then hides the image so only the reward text is
    /// visible.
    /// </summary>
    public void showRewardText(string t)
    {
        RewardText.gameObject.SetActive(true);
        RewardText.text = t;
         
        isRunning = false;
        StayTime = 0f;
        Image.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resumes from the image's current position and item, because index and StayTime are left as
    /// they are.
    /// </summary>
    public void showItemScroll()
    {
        isRunning = true;
        Image.gameObject.SetActive(true);
        RewardText.gameObject.SetActive(false);
    }
}
