/*
 * Shows boss health bars through a static instance assigned in Awake; each bar is an Image fill
 * paired with a "current/max" Text at the same array index. Updates are either immediate or
 * tweened linearly, and two extra bars can be shown or hidden, resizing the first bar to fit.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class BossMessageUI : MonoBehaviour
	{
		public static BossMessageUI Instance
		{
			get
			{
				return BossMessageUI.instance;
			}
		}

		private void Awake()
		{
			BossMessageUI.instance = this;
		}

		public void SetBossMessage(Health2 info, bool changeAnim = false, int index = 0)
		{
			this.SetBossMessage((float)info.Max, (float)info.Current, changeAnim, index);
		}

		public void SetBossMessage(float max, float health, bool changeAnim = false, int index = 0)
		{
			Image img = this.HealthImages[index];
			Text targetTxt = this.HealthTexts[index];
			if (changeAnim)
			{
				float targetFill = health / max;
				Vector2 endValue = new Vector2(health, max);
				// Duration grows with the size of the fill change: dividing by one third means a
				// drop from 1.0 to 0.5 takes 1.5 s, and a full bar takes 3 s.
				float duration = Mathf.Abs(targetFill - img.fillAmount) / cBossChangeTime;
				DOTween.To(() => img.fillAmount, delegate(float x)
				{
					img.fillAmount = x;
				}, targetFill, duration).SetEase(Ease.Linear);
				DOTween.To(delegate()
				{
					// Reads the starting numbers back from the label, so the text must already
					// hold two integers separated by '/'.
					string[] parts = targetTxt.text.Split(new char[]
					{
						'/'
					});
					return new Vector2((float)int.Parse(parts[0]), (float)int.Parse(parts[1]));
				}, delegate(Vector2 x)
				{
					targetTxt.text = ((int)x.x).ToString() + "/" + ((int)x.y).ToString();
				}, endValue, duration).SetEase(Ease.Linear);
			}
			else
			{
				targetTxt.text = health.ToString() + "/" + max.ToString();
				img.fillAmount = health / max;
			}
		}

		public void SetOtherBloodVisible(bool v)
		{
			this.HealthImages[1].transform.parent.gameObject.SetActive(v);
			this.HealthImages[2].transform.parent.gameObject.SetActive(v);
			// With the extra bars visible, the first bar narrows to 220 wide and its label shifts
			// left; when they are hidden, it spans 670 and the label returns to the centre.
			if (v)
			{
				this.HealthImages[0].rectTransform.sizeDelta = new Vector2(220f, 18f);
				this.HealthTexts[0].rectTransform.localPosition = new Vector3(-208f, 0f, 0f);
				return;
			}
			this.HealthImages[0].rectTransform.sizeDelta = new Vector2(670f, 18f);
			this.HealthTexts[0].rectTransform.localPosition = new Vector3(0f, 0f, 0f);
		}

		public Image[] HealthImages;

		public Text[] HealthTexts;

		private const float cBossChangeTime = 0.33333334f;

		private static BossMessageUI instance;
	}
}
