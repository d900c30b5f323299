/*
 * Pressing an ability item shows a Toast with its description above the item, and releasing it
 * closes that toast. mToast holds the open toast between the two calls.
 */
using UnityEngine;
using UnityWeld.Binding;
namespace Rebellion
{
    [Binding]
    public sealed class PauseUISelectAbilityItemController : NotifyPropertyBehavior 
    {
        public string description = "";
        private Toast mToast;
        public void OnClicked()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
            Canvas c = GetComponentInParent<Canvas>();
            Toast toast = Toast.Create(description, c.transform);
        
            Vector3[] worldCorners = new Vector3[4];
            (transform as RectTransform).GetWorldCorners(worldCorners);
            
            // Half the item width is divided by the canvas scale to get canvas units, then
            // converted back to world space. With lossyScale 2, a 200-wide item gives 50, which
            // becomes an offset of 100 right and 80 up from the top-left corner.
            Vector3 offset = new Vector3((worldCorners[3].x - worldCorners[0].x) * 0.5f / c.transform.lossyScale.x, 40, 0);
            offset = c.transform.localToWorldMatrix.MultiplyVector(offset);
            toast.SetPosition(worldCorners[1] + offset,
                new Vector2(0.5f, 0));
            mToast = toast;
        }

        public void OnReleased()
        {
            if (mToast)
            {
                mToast.Close();
                mToast = null;
            }
        }
    }
}
