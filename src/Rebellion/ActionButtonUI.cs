/*
 * Drives an on-screen action button that works as a small joystick: pressing moves its background
 * under the finger, dragging moves the attack and pickup icons within a fixed radius, and
 * releasing snaps everything back. While GameController.customAttack is set, the drag offset feeds
 * GameController.shootDir and enableAttackDir, which this button also clears on each press. The
 * State property swaps which of two backgrounds is shown using a DOTween shrink-and-grow sequence.
 * Awake must run first, since every handler relies on the child references it finds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rebellion
{
	public sealed class ActionButtonUI : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
	{
		public HeroState State
		{
			get
			{
				return this.mState;
			}
			set
			{
				if (this.mState != value)
				{
					// Leaving the default state hides the attack background and shows pickup, and
					// any other previous state does the opposite. Each swap scales the old
					// background to zero, toggles the active flags midway, then scales the new one
					// up, taking 0.1 s per half.
					if (this.mState == default(HeroState))
					{
						DOTween.Sequence().Append(this.mAttackBackground.transform.DOScale(0f, 0.1f)).AppendCallback(delegate()
						{
							this.mAttackBackground.SetActive(false);
							this.mPickUpBackground.SetActive(true);
						}).Append(this.mPickUpBackground.transform.DOScale(1f, 0.1f));
					}
					else
					{
						DOTween.Sequence().Append(this.mPickUpBackground.transform.DOScale(0f, 0.1f)).AppendCallback(delegate()
						{
							this.mPickUpBackground.SetActive(false);
							this.mAttackBackground.SetActive(true);
						}).Append(this.mAttackBackground.transform.DOScale(1f, 0.1f));
					}
					// Setting the same value again starts no new sequence.
					this.mState = value;
				}
			}
		}

		private void Awake()
		{
			// Expects a child "Image" holding "Attack" and "Pickup" children; if Find gets no
			// match it returns null and the following lines throw.
			this.mBackgroundTrans = base.transform.Find("Image");
			this.mAttackBackground = this.mBackgroundTrans.Find("Attack").gameObject;
			this.mPickUpBackground = this.mBackgroundTrans.Find("Pickup").gameObject;
			this.mPickUpBackground.gameObject.SetActive(false);
			this.mAttackBackgroundImg = this.mAttackBackground.GetComponent<Image>();
			this.mPickUpBackgroundImg = this.mPickUpBackground.GetComponent<Image>();
			// Saved so ResetPos can return the background to where it sat in the layout.
			this.mStartPos = this.mBackgroundTrans.localPosition;
			this.mCanvasTrans = base.transform.GetComponent<RectTransform>();
			this.mBackgroundRTrans = this.mBackgroundTrans.GetComponent<RectTransform>();
			this.mAttackIconTrans = this.mBackgroundTrans.Find("Attack");
			this.mPickUpIconTrans = this.mBackgroundTrans.Find("Pickup");
		}

		/// <summary>
		/// Full white on press, against the translucent mDeactiveColor on release, marks the button
		/// as held.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			base.transform.DOScale(0.95f, 0.1f);
			this.mAttackBackgroundImg.color = Color.white;
			this.mPickUpBackgroundImg.color = Color.white;
			this.ChangeBackgroundPos(eventData);
			// Cleared so an aim from an earlier drag is not reused until this drag passes the
			// threshold again.
			GameController.enableAttackDir = false;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			base.transform.DOScale(1f, 0.1f);
			this.mAttackBackgroundImg.color = this.mDeactiveColor;
			this.mPickUpBackgroundImg.color = this.mDeactiveColor;
			this.ResetPos();
		}

		public void OnDrag(PointerEventData eventData)
		{
			this.ChangeIconPos(eventData);
		}

		private void ChangeBackgroundPos(PointerEventData eventData)
		{
			Vector2 localPoint;
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(this.mCanvasTrans, eventData.position, eventData.pressEventCamera, out localPoint))
			{
				// Keeps the background within x -650..0 and y 0..650 of the button's own rect, so
				// it stays up and to the left of that origin.
				localPoint.x = Mathf.Clamp(localPoint.x, -650f, 0f);
				localPoint.y = Mathf.Clamp(localPoint.y, 0f, 650f);
				this.mBackgroundRTrans.localPosition = localPoint;
			}
		}

		private void ChangeIconPos(PointerEventData eventData)
		{
			Vector2 dragOffset;
			// The offset is measured in the background's local space, so it is relative to where
			// the press placed the background.
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(this.mBackgroundRTrans, eventData.position, eventData.pressEventCamera, out dragOffset))
			{
				// Caps the offset at mMaxRadius while keeping its direction: (300, 0) becomes
				// (150, 0).
				if (dragOffset.magnitude > this.mMaxRadius)
				{
					float angle = Mathf.Atan2(dragOffset.y, dragOffset.x);
					dragOffset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * this.mMaxRadius;
				}
				this.mAttackIconTrans.localPosition = dragOffset;
				this.mPickUpIconTrans.localPosition = dragOffset;
				if (GameController.customAttack)
				{
					// Offsets of 100 units or less are a dead zone; for example, (80, 0) disables
					// the aim direction instead of setting it.
					if (dragOffset.magnitude > 100f)
					{
						GameController.shootDir = dragOffset;
						GameController.enableAttackDir = true;
					}
					else
					{
						GameController.enableAttackDir = false;
					}
				}
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			this.ResetPos();
		}

		private void ResetPos()
		{
			this.mBackgroundTrans.localPosition = this.mStartPos;
			this.mAttackIconTrans.localPosition = Vector3.zero;
			this.mPickUpIconTrans.localPosition = Vector3.zero;
		}

		private GameObject mAttackBackground;

		private GameObject mPickUpBackground;

		private HeroState mState;

		private Image mAttackBackgroundImg;

		private Image mPickUpBackgroundImg;

		private Transform mBackgroundTrans;

		private Vector3 mStartPos;

		private RectTransform mCanvasTrans;

		private RectTransform mBackgroundRTrans;

		private Transform mAttackIconTrans;

		private Transform mPickUpIconTrans;

		/// <summary>
		/// Translucent white applied to both backgrounds while the button is released.
		/// </summary>
		private Color mDeactiveColor = new Color(1f, 1f, 1f, 0.39215687f);

		private float mMaxRadius = 150f;
	}
}
