/*
 * On Start, picks the CanvasScaler's match mode by comparing the screen's aspect ratio with the
 * reference resolution's.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class CanvasAdjust: MonoBehaviour
    {
        CanvasScaler cs;

        // Use this for initialization
        void Start()
        {
            cs = GetComponent<CanvasScaler>();

            float screen_width = Screen.width;
            float screen_height = Screen.height;

            float refernce_width = cs.referenceResolution.x;
            float refernce_height = cs.referenceResolution.y;
            float refeference_w_h = refernce_width / refernce_height;

            // A screen narrower than the reference matches width (0); any other, including an
            // equal ratio, matches height (1). For example, 1080x2340 against 1080x1920 gives 0.46
            // < 0.5625, so width.
            if ((float)screen_width / screen_height < refeference_w_h)
            {
                this.cs.matchWidthOrHeight = 0;
            }
            else
            {
                this.cs.matchWidthOrHeight = 1;
            }
        }
    }
}
