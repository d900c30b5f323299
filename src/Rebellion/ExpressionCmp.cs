/*
 * Shows two indicator effects above a unit's Spine body: a find-enemy effect and an attention
 * marker that has an intro and an outro animation. Each object is fetched from the asset bundle
 * pool on first use, cached in a field and reused, placed from the body bounds, and attached
 * through ModelSpineCmp.AttachEffect.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Rebellion
{
    public class ExpressionCmp : UnitComponent
    {

        private ModelSpineCmp msc;
        private SkeletonAnimation attentionSkeletonAnimation;
        private BaseEffect findenemyEffect;

        protected override void Awake()
        {
            msc = GetComponent<ModelSpineCmp>();
        }

        public void ShowFindEnemyEffect()
        {
            if (!findenemyEffect)
            {
                // Loaded once; later calls reuse the cached effect, re-enable it and replay it for
                // 2 seconds.
                var go = Rebellion.AssetBundles.AssetBundleManager.GetRecycledGameObject("common/FindEnemy", false);
                findenemyEffect = go.GetComponent<BaseEffect>();
            }
            findenemyEffect.gameObject.SetActive(true);
            findenemyEffect.Play(false,2.0f);
            // Centred horizontally, 0.2 units above the top of the body bounds.
            findenemyEffect.transform.position = msc.BodyBounds.center + new Vector3(0, msc.BodyBounds.extents.y + 0.2f, 0);
            msc.AttachEffect(findenemyEffect.gameObject);


        }

        public void ShowAttentionEffect()
        {
            if (!attentionSkeletonAnimation)
            {
                var go = Rebellion.AssetBundles.AssetBundleManager.GetRecycledGameObject("common/Attention", false);
                attentionSkeletonAnimation = go.GetComponent<SkeletonAnimation>();
            }
            attentionSkeletonAnimation.gameObject.SetActive(true);
            attentionSkeletonAnimation.state.SetAnimation(0, "animation", false);
            // Offset 0.3 units right and 0.3 units above the top of the body bounds.
            attentionSkeletonAnimation.transform.position = msc.BodyBounds.center + new Vector3(0.3f, msc.BodyBounds.extents.y + 0.3f, 0);
            msc.AttachEffect(attentionSkeletonAnimation.gameObject);
        }
        public void HideAttentionEffect()
        {
            if (!attentionSkeletonAnimation)
            {
                return;
            }
            if (attentionSkeletonAnimation.state == null)
            {
                return;
            }
            var tEntry = attentionSkeletonAnimation.state.GetCurrent(0);
            if (tEntry == null)
            {
                return;
            }
            // If the outro animation2 is already playing, a further call does nothing, so no
            // duplicate Complete handler is added.
            if (tEntry.Animation.Name == "animation2")
            {
                return;
            }
            tEntry = attentionSkeletonAnimation.state.SetAnimation(0, "animation2", false);
            tEntry.Complete += TEntry_Complete;
        }

        private void TEntry_Complete(TrackEntry trackEntry)
        {
            // Hides the marker only if the outro is still the current track; a ShowAttentionEffect
            // in between replaces the entry and keeps the marker visible.
            if (attentionSkeletonAnimation.state.GetCurrent(0) == trackEntry)
            {
                attentionSkeletonAnimation.gameObject.SetActive(false);
            }
        }
    }
}
