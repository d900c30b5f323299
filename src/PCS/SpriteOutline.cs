/*
 * Draws an outline around a child sprite by placing eight solid-color copies of it behind it,
 * offset in the eight compass directions. Awake and every property setter call ChangeMaterial. It
 * checks the target, creates the "Outline" root and the clones if they are missing, copies the
 * sprite, transform and sorting onto each clone, sets their offsets and then applies the Outline
 * flag. The root and clones are serialized and hidden, so they are reused across reloads. Toggling
 * Outline only switches the clones on or off unless some are missing.
 */
using UnityEngine;

namespace PCS
{
    /// <summary>
    /// A component can add outline to Sprite.
    /// </summary>
    public class SpriteOutline : MonoBehaviour
    {
        [SerializeField, InspectorLabel("SpriteTarget")] 
        private GameObject _spriteTarget;
        /// <summary>
        /// Target to add outline.
        /// </summary>
        public GameObject SpriteTarget
        {
            get { return _spriteTarget; }
            set
            {
                _spriteTarget = value;
                ChangeMaterial();
            }
        }
        [SerializeField, InspectorLabel("OutlineWidth")] 
        private int _outlineWidth = 1;
        /// <summary>
        /// The outline width in pixel.
        /// </summary>
        public int OutlineWidth
        {
            get { return _outlineWidth; }
            set
            {
                _outlineWidth = value;
                ChangeMaterial();
            }
        }
        [SerializeField, InspectorLabel("OutlineColor")]
        private Color _outlineColor = Color.white;
        /// <summary>
        /// The outline color.
        /// </summary>
        public Color OutlineColor
        {
            get { return _outlineColor; }
            set
            {
                _outlineColor = value;
                ChangeMaterial();
            }
        }
        [SerializeField, InspectorLabel("Outline")]
        private bool _outline = true;
        /// <summary>
        /// Outline false or true.
        /// </summary>
        public bool Outline
        {
            get { return _outline; }
            set
            {
                _outline = value;
                // SetActive returns false when a clone has not been built yet. In that case,
                // turning the outline on runs a full build, which calls SetActive itself at the
                // end.
                if (!SetActive() && _outline)
                {
                    ChangeMaterial();
                }
            }
        }
        /// <summary>
        /// Holds the eight clones in a fixed order that the offset assignments below rely on. Empty
        /// slots are filled on the next ChangeMaterial.
        /// </summary>
        [HideInInspector, SerializeField]
        private GameObject[] _outlines = new GameObject[8];
        [HideInInspector, SerializeField]
        private GameObject _outlineRoot;
        private void Awake()
        {
            ChangeMaterial();
        }

        /// <summary>
        /// Change the outline of the sprite.
        /// </summary>
        private void ChangeMaterial()
        {
            // Each of these checks logs a message and returns before anything is created or
            // changed.
            if (!_spriteTarget)
            {
                Debug.Log("没有目标sprite");
                return;
            }
            // The target must be a direct child of this object. A deeper descendant is rejected
            // too.
            if (_spriteTarget.transform.parent != transform)
            {
                Debug.LogError("目标不是自己的子节点");
                return;
            }
            SpriteRenderer spriteRenderer = _spriteTarget.GetComponent<SpriteRenderer>();
            // Uses the world-space renderer bounds, so scale counts. A sprite 10 by 6 units (area
            // 60) is rejected, while 7 by 7 (area 49) passes.
            if (IsSpriteSheetOutOfRenge(spriteRenderer.bounds.size))
            {
                Debug.LogError("sprite 分辨率过高！");
                return;
            }
            if (!_outlineRoot)
            {
                _outlineRoot = new GameObject();
                _outlineRoot.transform.parent = transform;
                _outlineRoot.name = "Outline";
            }

            // clone child objects
            for (int i = 0; i < 8; i++)
            {
                SpriteRenderer renderer;
                PureColorSprite pureColorSprite;
                if (!_outlines[i])
                {
                    _outlines[i] = new GameObject();
                    _outlines[i].transform.SetParent(_outlineRoot.transform);
                    renderer = _outlines[i].AddComponent<SpriteRenderer>();
                    pureColorSprite = _outlines[i].AddComponent<PureColorSprite>();
                }
                else
                {
                    renderer = _outlines[i].GetComponent<SpriteRenderer>();
                    pureColorSprite = _outlines[i].GetComponent<PureColorSprite>();
                }
                // Only local scale and rotation are copied. Position comes from the shared root
                // plus each clone's offset.
                _outlines[i].transform.localScale = _spriteTarget.transform.localScale;
                _outlines[i].transform.localRotation = _spriteTarget.transform.localRotation;
                renderer.sprite = spriteRenderer.sprite;
                renderer.sortingLayerName = spriteRenderer.sortingLayerName;
                // One below the target's order in the same layer, so the clones draw behind the
                // target and only their edges show.
                renderer.sortingOrder = spriteRenderer.sortingOrder - 1;
                // PureColorSprite.SetColor first makes sure the clone uses the Custom/PureColor
                // material, then sets its _Color, so each clone shows the sprite's shape in the
                // outline color.
                pureColorSprite.SetColor(_outlineColor);
            }
            _outlineRoot.transform.position = _spriteTarget.transform.position;
            // change outline width
            float ratio = _outlineWidth/100f;
            _outlines[0].transform.localPosition = new Vector2(-ratio, -ratio);
            _outlines[1].transform.localPosition = new Vector2(ratio, ratio);
            _outlines[2].transform.localPosition = new Vector2(-ratio, ratio);
            _outlines[3].transform.localPosition = new Vector2(ratio, -ratio);
            _outlines[4].transform.localPosition = new Vector2(-ratio, 0);
            _outlines[5].transform.localPosition = new Vector2(ratio, 0);
            _outlines[6].transform.localPosition = new Vector2(0, -ratio);
            _outlines[7].transform.localPosition = new Vector2(0, ratio);
            SetActive();
        }
        /// <summary>
        /// The outline doesn't support large sprites.
        /// </summary>
        private bool IsSpriteSheetOutOfRenge(Vector3 size)
        {
            // Compares the bounds area (x times y) with 50. The z size is ignored.
            return size.x * size.y > 50 ? true : false;
        }
        /// <summary>
        /// Set outline active.
        /// </summary>
        private bool SetActive()
        {
            for (int i = 0; i < 8; i++)
            {
                // Stops at the first missing clone and returns false. Clones before it have
                // already been switched.
                if (_outlines[i])
                {
                    _outlines[i].SetActive(_outline);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }

}
