/*
 * Drives a cloak chain on the unit. The chain is initialised in Awake, held above the unit's
 * height every frame, and has its nodes' rest directions mirrored horizontally when the spine
 * model flips.
 */
namespace Rebellion
{
    using UnityEngine;

    public class CloakCmp : UnitComponent
    {
        public CloakRoot CloakRoot;

        protected override void Awake()
        {
            var spine = GetComponent<ModelSpineCmp>();
            if (spine)
            {
                spine.FlipChanged += OnFlipChanged;
            }

            if (CloakRoot)
            {
                CloakRoot.Init();
            }
        }

        void Update()
        {
            CloakRoot.SetGround(transform.position.y);
        }

        /// <summary>
        /// Mirroring starts from the stored initial direction, not the current one, so repeated
        /// flips never build up: (1,-1) becomes (-1,-1) when flipped and (1,-1) again when
        /// unflipped.
        /// </summary>
        void OnFlipChanged(bool flipX)
        {
            CloakRoot.TraverseNode(node =>
            {
                var dir = node.InitStableDirect;
                node.CurrentDirection = flipX ? new Vector2(-dir.x, dir.y) : dir;
            });
        }
    }
}
