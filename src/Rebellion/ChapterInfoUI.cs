/*
 * Plays one of three Spine overlays and hides itself when the played animation ends: a chapter
 * title intro, a dungeon title, or a clear effect. The overlays are a chapter title intro, a
 * dungeon title and a clear effect. Awake caches the three skeleton children and the text and
 * images under them, registers the singleton, and deactivates the object, so each Show method must
 * switch it back on. The Show methods read MapSystem.Instance2's RegionIndex and ChapterIndex and
 * choose which skeleton is active. They push flags to the UnityWeld-bound properties and attach
 * DOTween fades to the Spine animation events. A Complete callback, on the track itself or on an
 * appended empty animation, turns the object off again.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion {
	/// <summary>
	/// Each bound property raises PropertyChanged with its own name when set, so bound views
	/// refresh on every assignment, even when the value is unchanged.
	/// </summary>
	[Binding]
	public class ChapterInfoUI : NotifyPropertyBehavior {
		/// <summary>
		/// Looked up by child name in Awake ("Effect", "Effect2", "EffectClear"); each Show method
		/// leaves exactly one of the three active.
		/// </summary>
		private SkeletonGraphic SkeletonGraphicOpenWorld;
		private SkeletonGraphic SkeletonGraphicDungeon;
		private SkeletonGraphic SkeletonGraphicClear;

		#region ui support

		/// <summary>
		/// ShowChapterInfo empties this and then fills it only on the first animation event, so the
		/// bound title stays blank until then.
		/// </summary>
		private string _chapter;

		private bool _activeChapter;

		private bool _activeComplete;

		private bool _activeDefaultBg;

		private bool _activeDungeonBg;

		private bool _activeMenuBg;

		private bool _activeSchoolBg;

		/// <summary>
		/// These live under the OpenWorld skeleton (child "Text" and children c1 to c4) and are
		/// faded by ShowChapterInfo.
		/// </summary>
		private Text textChapterNamePanel;
		private Image bgDefaultPanel;

		private Image bgDungeonPanel;

		private Image bgSchoolPanel;

		private Image bgPlazaPanel;

		/// <summary>
		/// These live under the Dungeon skeleton and are shown or faded by ShowDungeonInfo.
		/// </summary>
		private Text textDisplayName;

		private GameObject panelDefaultImage;

		private GameObject panelDungeonImage;

		private GameObject panelSchoolImage;

		private GameObject panelPlazaImage;

		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so Instance is null before the object has woken
		/// and after it is destroyed.
		/// </summary>
		private static ChapterInfoUI _instance;


		[Binding]
		public string Chapter {
			get { return _chapter; }
			set {
				_chapter = value;
				RaisePropertyChanged("Chapter");
			}
		}

		[Binding]
		public bool ActiveChapter {
			get { return _activeChapter; }
			set {
				_activeChapter = value;
				RaisePropertyChanged("ActiveChapter");
			}
		}

		[Binding]
		public bool ActiveComplete {
			get { return _activeComplete; }
			set {
				_activeComplete = value;
				RaisePropertyChanged("ActiveComplete");
			}
		}

		/// <summary>
		/// Bindings use the names ActiveC1 to ActiveC4, the strings passed to RaisePropertyChanged,
		/// not the backing field names.
		/// </summary>
		[Binding]
		public bool ActiveC1 {
			get { return _activeDefaultBg; }
			set {
				_activeDefaultBg = value;
				RaisePropertyChanged("ActiveC1");
			}
		}

		[Binding]
		public bool ActiveC2 {
			get { return _activeDungeonBg; }
			set {
				_activeDungeonBg = value;
				RaisePropertyChanged("ActiveC2");
			}
		}

		[Binding]
		public bool ActiveC3 {
			get { return _activeMenuBg; }
			set {
				_activeMenuBg = value;
				RaisePropertyChanged("ActiveC3");
			}
		}

		[Binding]
		public bool ActiveC4 {
			get { return _activeSchoolBg; }
			set {
				_activeSchoolBg = value;
				RaisePropertyChanged("ActiveC4");
			}
		}

		#endregion

		public static ChapterInfoUI Instance {
			get { return _instance; }
		}

		/// <summary>
		/// Children are found by exact name, so renaming one in the hierarchy makes GetComponent
		/// run on a null Transform and Awake throws.
		/// </summary>
		private void Awake() {
			SkeletonGraphicOpenWorld = transform.Find("Effect").GetComponent<SkeletonGraphic>();
			SkeletonGraphicDungeon = transform.Find("Effect2").GetComponent<SkeletonGraphic>();
			_instance = this;
			
			SkeletonGraphicClear = transform.Find("EffectClear").GetComponent<SkeletonGraphic>();

			textChapterNamePanel = SkeletonGraphicOpenWorld.transform.Find("Text").GetComponent<Text>();
			bgDefaultPanel = SkeletonGraphicOpenWorld.transform.Find("c1").GetComponent<Image>();
			bgDungeonPanel = SkeletonGraphicOpenWorld.transform.Find("c2").GetComponent<Image>();
			bgSchoolPanel = SkeletonGraphicOpenWorld.transform.Find("c3").GetComponent<Image>();
			bgPlazaPanel = SkeletonGraphicOpenWorld.transform.Find("c4").GetComponent<Image>();

			textDisplayName = SkeletonGraphicDungeon.transform.Find("Text").GetComponent<Text>();
			panelDefaultImage = SkeletonGraphicDungeon.transform.Find("c1").gameObject;
			panelDungeonImage = SkeletonGraphicDungeon.transform.Find("c2").gameObject;
			panelSchoolImage = SkeletonGraphicDungeon.transform.Find("c3").gameObject;
			panelPlazaImage = SkeletonGraphicDungeon.transform.Find("c4").gameObject;

			// The object starts hidden; nothing shows until a Show method reactivates it.
			gameObject.SetActive(false);
		}

		private void OnDestroy() {
			_instance = null;
		}

		/// <summary>
		/// onComplete runs from the clear animation's events, not from its end, once per event
		/// emitted; the object hides only on the track's Complete.
		/// </summary>
		public void ShowMapComplete(Action onComplete = null) {
			gameObject.SetActive(true);

			ActiveChapter = false;
			ActiveComplete = true;
			SkeletonGraphicOpenWorld.gameObject.SetActive(false);
			SkeletonGraphicDungeon.gameObject.SetActive(false);
			SkeletonGraphicClear.gameObject.SetActive(true);

			var trackEntry = SkeletonGraphicClear.AnimationState.SetAnimation(0, "animation", false);
			trackEntry.Event += (entry, a) => { onComplete?.Invoke(); };
			trackEntry.Complete += entry => { gameObject.SetActive(false); };
		}
		
		/// <summary>
		/// OpenWorld에서 애니메이션 보여주기
		/// </summary>
		public void ShowChapterInfo() {
			// The event lambdas below read ChapterIndex when each event fires, not at call time.
			var mapSystem = MapSystem.Instance2;
			
			//Dunegon일때는 SkeletonGraphicDungeon을 켜줄 필요가 잇다.
			if (mapSystem.RegionIndex == 0) {
				ShowDungeonInfo();
				return;
			}
			
			gameObject.SetActive(true);
			SkeletonGraphicDungeon.gameObject.SetActive(false);
			SkeletonGraphicOpenWorld.gameObject.SetActive(true);

			ActiveChapter = true;
			ActiveComplete = false;
			SkeletonGraphicOpenWorld.gameObject.SetActive(true);
			SkeletonGraphicClear.gameObject.SetActive(false);

			// The "0" prefix is fixed. For example, RegionIndex 3 with title "Gate" gives "03
			// Gate", while RegionIndex 12 gives "012 Gate".
			var chapterString = "0" + mapSystem.RegionIndex + " " + mapSystem.CurrentHolder.Value.Title;

			// Cleared before the animation starts so the title and backgrounds stay hidden until
			// the first event.
			Chapter = "";
			ActiveC1 = false;
			ActiveC2 = false;
			ActiveC3 = false;
			
			var trackEntry = SkeletonGraphicOpenWorld.AnimationState.SetAnimation(0, "animation1", false);

			// cnt only increments in the first branch, so the first event fades in and every later
			// event takes the fade-out branch.
			int cnt = 0;
			float fadeTime = 0.5f;
			trackEntry.Event += (entry, a) => {
				if (cnt == 0) {
					Chapter = chapterString;
					ActiveC1 = mapSystem.ChapterIndex == 1;
					ActiveC2 = mapSystem.ChapterIndex == 2;
					ActiveC3 = mapSystem.ChapterIndex == 3;

					cnt++;
					// Alpha is forced to 0 before DOFade, so the fade starts transparent whatever
					// state a previous run left.
					textChapterNamePanel.color = new Color(textChapterNamePanel.color.r,
						textChapterNamePanel.color.g,
						textChapterNamePanel.color.b, 0f);

					textChapterNamePanel.DOFade(1f, fadeTime);

					// ChapterIndex 1, 2 or 3 selects the c1, c2 or c3 image; any other value, such
					// as 4 or 0, falls to c4.
					Image img = null;
					if (mapSystem.ChapterIndex == 1)
						img = bgDefaultPanel;
					else if (mapSystem.ChapterIndex == 2)
						img = bgDungeonPanel;
					else if (mapSystem.ChapterIndex == 3)
						img = bgSchoolPanel;
					else
						img = bgPlazaPanel;

					img.color = new Color(img.color.r, img.color.g, img.color.b, 0f);
					img.DOFade(1f, fadeTime);

				} else {
					textChapterNamePanel.DOFade(0, fadeTime);

					Image img = null;
					if (mapSystem.ChapterIndex == 1)
						img = bgDefaultPanel;
					else if (mapSystem.ChapterIndex == 2)
						img = bgDungeonPanel;
					else if (mapSystem.ChapterIndex == 3)
						img = bgSchoolPanel;
					else
						img = bgPlazaPanel;
					img.DOFade(0, fadeTime);
				}
			};
			
			// An empty animation is queued with zero mix and a delay equal to animation1's
			// duration, and the object is hidden when that entry completes rather than on
			// animation1's own Complete.
			SkeletonGraphicOpenWorld.AnimationState.AddEmptyAnimation(0, 0f,  trackEntry.Animation.Duration).Complete += entry => {
				gameObject.SetActive(false);
			}; 
		}

		/// <summary>
		/// Dungeon에서 애니메이션 보여주기
		/// </summary>
		private void ShowDungeonInfo() {
			var instance = MapSystem.Instance2;

			gameObject.SetActive(true);
			SkeletonGraphicOpenWorld.gameObject.SetActive(false);
			SkeletonGraphicDungeon.gameObject.SetActive(true);

			SkeletonGraphicClear.gameObject.SetActive(false);

			// All four panels are turned off first and only the chapter's panel is re-enabled. A
			// ChapterIndex outside 1 to 4 leaves chImage null and the text as it was.
			panelDefaultImage.SetActive(false);
			panelDungeonImage.SetActive(false);
			panelSchoolImage.SetActive(false);
			panelPlazaImage.SetActive(false);

			Image chImage = null;
			switch (instance.ChapterIndex) {
				case 1:
					textDisplayName.text = LocalizationManager.Translate("Chapter1");
					chImage = panelDefaultImage.GetComponent<Image>();
					break;
				case 2:
					textDisplayName.text = LocalizationManager.Translate("Chapter2");
					chImage = panelDungeonImage.GetComponent<Image>();
					break;
				case 3:
					textDisplayName.text = LocalizationManager.Translate("Chapter3");
					chImage = panelSchoolImage.GetComponent<Image>();
					break;
				case 4:
					textDisplayName.text = LocalizationManager.Translate("Chapter4");
					chImage = panelPlazaImage.GetComponent<Image>();
					break;
			}

			if (chImage != null) {
				chImage.gameObject.SetActive(true);

				// The panel is enabled but made fully transparent, so it stays invisible until the
				// second animation event.
				Color c = chImage.color;
				c.a = 0f;
				chImage.color = c;
			}

			Color textColor = textDisplayName.color;
			textColor.a = 0f;
			textDisplayName.color = textColor;
			// First event fades the name in over 0.5s, second fades the panel in, and the third
			// and later events fade both out over 1s.
			int cnt = 0;

			var trackEntry = SkeletonGraphicDungeon.AnimationState.SetAnimation(0, "animation", false);
			trackEntry.Event += (entry, a) => {
				if (cnt == 0) {
					cnt++;
					textDisplayName.DOFade(1f, 0.5f);
				} else if (cnt == 1) {
					cnt++;

					if (chImage != null) {
						chImage.DOFade(1f, 0.5f);
					}
				} else {
					textDisplayName.DOFade(0, 1f);
					if (chImage != null) {
						chImage.DOFade(0, 1f);
					}
				}
			};

			// Here the object hides on the animation's own Complete, with no empty animation
			// queued.
			trackEntry.Complete += entry => { gameObject.SetActive(false); };
		}

		/// <summary>
		/// 챕터 컴플릿일때 보여주기
		/// </summary>
		public void ShowChapterComplete() {
			gameObject.SetActive(true);

			// The intro skeleton is reused with "animation2"; the bound title flags and
			// backgrounds c1 to c3 are all cleared first.
			SkeletonGraphicOpenWorld.gameObject.SetActive(true);
			SkeletonGraphicDungeon.gameObject.SetActive(false);
			SkeletonGraphicClear.gameObject.SetActive(false);

			ActiveChapter = false;
			ActiveComplete = false;
			
			var mapData = MapSystem.Instance2;
			ActiveC1 = false;
			ActiveC2 = false;
			ActiveC3 = false;

			var trackEntry = SkeletonGraphicOpenWorld.AnimationState.SetAnimation(0, "animation2", false);
			// Uses the same empty-animation pattern as ShowChapterInfo; NandleCompleted hides the
			// object afterwards.
			SkeletonGraphicOpenWorld.AnimationState.AddEmptyAnimation(0, 0f,  trackEntry.Animation.Duration).Complete += NandleCompleted;
		}

		/// <summary>
		/// This coroutine waits the given seconds of scaled game time, then calls onDone, which
		/// must not be null.
		/// </summary>
		private IEnumerator WaitAndInvoke(float seconds, Action onDone) {
			yield return new WaitForSeconds(seconds);
			onDone();
		}

		/// <summary>
		/// The signature matches the TrackEntry Complete delegate so it can be attached directly.
		/// </summary>
		private void NandleCompleted(TrackEntry trackEntry) {
			gameObject.SetActive(false);
		}
	}
}
