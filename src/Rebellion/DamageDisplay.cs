/*
 * Styles one floating damage number. Awake caches the Text and its Outline, the Icon child, and
 * the root Image and ContentSizeFitter, and the property setters restyle them. DamageType chooses
 * colour and font size from its flag bits, with Fire and Poison overriding the base colour, and it
 * leaves the outline disabled. Damage shows the absolute value, with a minus sign for hero units.
 * DamageType and Damage both read UnitData, so it should be assigned before them.
 */
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Outline = UnityEngine.UI.Outline;

namespace Rebellion
{
    public class DamageDisplay : MonoBehaviour
    {
        /// <summary>
        /// These back the properties below; IsMissed writes _shield and IsHidden writes _death.
        /// </summary>
        private DamageKind _damageType;
        private bool _shield;
        private bool _death;
        private int _showDamage;
        /// <summary>
        /// 보여줄 대미지의 타입
        /// </summary>
        public DamageKind DamageType
        {
            set
            {
                _damageType = value;

                // The flag test is bitwise, so Critical|Fire first takes the critical style at
                // size 35, and the Fire block then replaces its text and outline colour.
                if ((_damageType & DamageKind.Critical) != 0)
                {
                    _text.color = CriticalColor;
                    _text.fontSize = 35;
                    _gridLayout.enabled = true;
                    _backgroundImage.enabled = false;
                    _outline.effectColor = CriticalColor;
                }
                else
                {
                    // Only non-critical numbers check the unit. Hero units get HeroColor at size
                    // 32, others NormalColor at 25, and a null UnitData counts as non-hero.
                    if (UnitData != null && UnitData.Kind == UnitKind2.Hero)
                    {
                        _text.color = HeroColor;
                        _text.fontSize = 32;
                    }
                    else
                    {
                        _text.color = NormalColor;
                        _text.fontSize = 25;
                    }

                    _gridLayout.enabled = true;
                    // Critical alone never sets effectDistance, so it keeps whatever distance the
                    // Outline already had.
                    _outline.effectDistance = OutlineDistance;
                    _backgroundImage.enabled = false;
                    _outline.effectColor = NormalColor;
                }

                if ((_damageType & DamageKind.Fire) != 0)
                {
                    _text.color = FireColor;
                    _outline.effectDistance = OutlineDistance;
                    _outline.effectColor = FireColor;
                }

                // Poison is checked after Fire, so Fire|Poison ends with poison colours.
                if ((_damageType & DamageKind.Poison) != 0)
                {
                    _text.color = PoisonColor;
                    _outline.effectDistance = OutlineDistance;
                    _outline.effectColor = PoisonColor;
                }

                // This runs on every path, so the colours and distances set above only show if
                // something enables the outline later.
                _outline.enabled = false;
            }
            get => _damageType;
        }

        /// <summary>
        /// Any assignment hides the icon, whether true or false; true also disables the outline,
        /// while false leaves it as it was.
        /// </summary>
        public bool IsMissed
        {
            set
            {
                 _shield = value;
                _icon.gameObject.SetActive(false);
                if(_shield)
                    _outline.enabled = false;
            }
            get => _shield;
        }

        public bool IsHidden
        {
            set
            {
                _death = value;
                if(_death)
                    _outline.enabled = false;
            }
            get => _death;
        }

        public int Damage
        {
            set
            {
                // The absolute value is stored, so -12 and 12 both display "12", or "-12" when
                // UnitData is a hero.
                _showDamage = Mathf.Abs(value);
                if (UnitData != null && UnitData.Kind == UnitKind2.Hero)
                    _text.text = "-"+_showDamage;
                else
                    _text.text = _showDamage + "";
            }

            get => _showDamage;
        }
    
        /// <summary>
        /// Unit is only stored and returned here; styling reads UnitData instead.
        /// </summary>
        private UnitController _unitController = null;
        private Unit2 _unitData;
        /// <summary>
        /// 대미지를 보여주는 대상
        /// </summary>
        public UnitController Unit
        {
            set => _unitController = value;
            get => _unitController;
        }

        public Unit2 UnitData
        {
            set => _unitData = value;
            get => _unitData;
        }

        private Text _text = null;
        private Outline _outline = null;
        private Image _icon = null;
        
        private Image _backgroundImage = null;
        private ContentSizeFitter _gridLayout = null;

        private static Color CriticalColor = new Color(0.7372549f, 0.45882353f, 1f, 1f);
        private static Color NormalColor = new Color(0.9490196f, 0.8862745f, 0.6784314f, 1f);

        private static Color HeroColor = new Color(0.9490196f, 0, 0, 1f);
        private static Color FireColor = new Color(1f, 0.3764706f, 0.40392157f, 1f);


        private static Color PoisonColor = new Color(0.3882353f, 0.9372549f, 0.61960787f, 1f);
        private static Color BlueColor = new Color(0.38039216f, 0.7607843f, 0.9372549f, 1f);
        private static Vector2 WideOutlineDistance = new Vector2(3, -3);
        private static Vector2 OutlineDistance = new Vector2(1, -1);

        /// <summary>
        /// Setters used before Awake hit null fields, because all components are fetched here.
        /// </summary>
        private void Awake() {
            Transform transText = transform.Find("Text");
            _text   = transText.GetComponent<Text>();
            _outline    = transText.GetComponent<Outline>();
            _icon  = transform.Find("Icon").GetComponent<Image>();
            _backgroundImage = GetComponent<Image>();
            _gridLayout = GetComponent<ContentSizeFitter>();
        }

        /// <summary>
        /// _text의 alpha를 조정
        /// </summary>
        public void SetAlpha(float alpha)
        {
            // Color is a struct, so it is copied, its alpha changed, and then assigned back to
            // apply.
            var c = _text.color;
            c.a = alpha;
            _text.color = c;
        }

        /// <summary>
        /// _text의 alpha값을 배출
        /// </summary>
        public float GetAlpha()
        {
            return _text.color.a;
        }
    }
}
