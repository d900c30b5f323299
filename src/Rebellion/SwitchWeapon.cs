/*
 * Equips a unit with the weapon for a WeaponItem and returns its initialized WeaponController. An
 * Intrinsic unit keeps the controller already among its children and only re-initializes it.
 * Otherwise Switch clears the chosen hand, shows only that hand, and spawns the item's prefab,
 * loaded from asset bundles, under it.
 */
using Rebellion.Item;
using UnityEngine;

namespace Rebellion
{
    public class SwitchWeapon : UnitComponent
    {
        public bool Intrinsic;

        private Transform rightHand;
        private Transform leftHand;
        private WeaponAttacher weaponAttacher;
        private WeaponController currentWeapon;

        protected override void Awake()
        {
            base.Awake();
            if (Intrinsic)
            {
                // In Intrinsic mode the hand transforms and the attacher are never looked up, so
                // Switch must stay on its Intrinsic branch.
                currentWeapon = GetComponentInChildren<WeaponController>();
                return;
            }

            rightHand = transform.Find("Right").transform;
            leftHand = transform.Find("Left").transform;
            weaponAttacher = GetComponent<WeaponAttacher>();
        }

        public WeaponController Switch(WeaponItem weaponItem, Unit2 owner)
        {
            if (Intrinsic)
            {
                currentWeapon.Init(weaponItem, owner);
                return currentWeapon;
            }

            GameObject weaponObject;
            // AttachedHand 1 selects the left hand. Any other value uses the right hand, and only
            // that branch calls the WeaponAttacher.
            if (weaponItem.WeaponData.AttachedHand == 1)
            {
                foreach (Transform trans in leftHand)
                {
                    // Unity defers Destroy to the end of the frame, so the old weapon objects stay
                    // beside the new one until then.
                    Destroy(trans.gameObject);
                }

                rightHand.gameObject.SetActive(false);
                leftHand.gameObject.SetActive(true);
                weaponObject =
                    Instantiate(LoadPrefab(weaponItem.Prefab), leftHand);
            }
            else
            {
                foreach (Transform trans in rightHand)
                {
                    Destroy(trans.gameObject);
                }

                weaponAttacher.AttachWeapon(weaponItem.WeaponData);

                rightHand.gameObject.SetActive(true);
                leftHand.gameObject.SetActive(false);
                weaponObject =
                    Instantiate(LoadPrefab(weaponItem.Prefab), rightHand);
            }

            var controller =
                weaponObject.GetComponent<WeaponController>();
            controller.Init(weaponItem, owner);
            currentWeapon = controller;
            return controller;
        }

        private GameObject LoadPrefab(string path)
        {
            return AssetBundles.AssetBundleManager.LoadAsset<GameObject>(path);
        }
    }
}
