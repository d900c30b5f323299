/*
 * An NPC that offers one randomly chosen ornament, only once. Awake picks one of four ornament
 * configs and shows its sprite, and entering or leaving the pickup range switches between looping
 * animations. Picking opens RepleceOrnamentUI with the ornament as a white-quality item. When that
 * window reports a replace, the NPC marks itself used, plays a one-shot animation and hides the
 * ornament.
 */
using Rebellion.Item;
using UnityEngine;
using Utils;
using Spine.Unity;
using Rebellion.AssetBundles;

namespace Rebellion {

	public class RepleceOrnamentNPC : MonoBehaviour {

		[SerializeField] private SpriteRenderer _ornament;
		[SerializeField] private SkeletonAnimation _animator;
		private Pickable pickable;
		/// <summary>
		/// Set only by OnOrnamentReplaced; afterwards range animations and picks are ignored.
		/// </summary>
		private bool _ornamentUsed;
		private OrnamentData _currentConfigData;

		/// <summary>
		/// 支持可更换饰品
		/// </summary>
		void Awake() {

			pickable = GetComponentInChildren<Pickable>();
			pickable.PickedUpEvent += OnPickedNPC;
			pickable.EnterRangeEvent += OnEnteredNPC;
			pickable.ExitRangeEvent += OnExitedNPC;
			var orIds = new int[] { 47, 48, 49, 50 };
			// Equal weights make each of the four ids equally likely.
			var random = RandomHelper.WeightedIndex(new float[] { 1, 1, 1, 1 });
			_currentConfigData = ConfigManager.Instance.GetOrnamentData(orIds[random]);
			_ornament.sprite = AssetBundleManager.LoadAsset<Sprite>(_currentConfigData.Texture);
		}

		private void OnEnteredNPC(UnitController arg1) {
			if (!_ornamentUsed) {
				_animator.state.SetAnimation(0, "3", true);
			}
		}

		private void OnExitedNPC(UnitController arg1) {
			if (!_ornamentUsed) {
				_animator.state.SetAnimation(0, "2", true);
			}
		}

		private void OnPickedNPC(UnitController ucmp) {
			// 已经更换过 或者 角色没有饰品  直接跳过 
			if (_ornamentUsed) {
				return;
			}
			var weaponCmp = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>();
			if (weaponCmp.GetEquipOrnamentsCount() == 0) {
				return;
			}
			var ornamentPrefab = Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceOrnamentUI, GameUI.Instance.WindowContainer, 0.8f);

			var repleceOrnamentUI = ornamentPrefab.GetComponent<RepleceOrnamentUI>();
			var itemInfo = new Item.Item(_currentConfigData, 1, ItemQuality.white, 0);
			itemInfo.LoadIntrinsicAbilities();
			// 饰品 UI 底部替换面板初始化
			repleceOrnamentUI.Init(itemInfo);
			// The subscription is made on each pick, once the window has been opened.
			repleceOrnamentUI.OnReplaced += OnOrnamentReplaced;
		}

		private void OnOrnamentReplaced() {
			_ornamentUsed = true;
			_animator.state.SetAnimation(0, "1", false);
			_ornament.gameObject.SetActive(false);
		}
	}
}
