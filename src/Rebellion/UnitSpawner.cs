/*
 * Creates unit GameObjects by asset name, either from a recycle pool or by fresh instantiation of
 * an AssetBundleManager asset. Each object is placed at a position, activated, and given its id
 * and group. SpawnUnit builds one unit. SpawnUnits builds several, creating and registering a
 * TrashMan recycle bin for the name when none exists. Both record on DeathComponent which path was
 * used and return the UnitController components.
 */
using UnityEngine;
using Rebellion.AssetBundles;

namespace Rebellion
{
    /// <summary>
    /// 單位管理者
    /// </summary>
    public sealed class UnitSpawner : Singleton<UnitSpawner>
    {
        /// <summary>
        /// 建立單位
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="group"></param>
        /// <param name="pos"></param>
        /// <param name="recycled"></param>
        /// <returns></returns>
        public UnitController SpawnUnit(string name, int id, UnitKind group, Vector3 pos, bool recycled = true)
        {
            GameObject go;
            // The pooled path reuses an object from AssetBundleManager's recycled set. Otherwise
            // the prefab is loaded and a new copy is instantiated.
            if (recycled)
            {
                go = AssetBundleManager.GetRecycledGameObject(name, false);
            }
            else
            {
                var tmpGo = AssetBundleManager.LoadAsset<GameObject>(name);
                if (tmpGo == null)
                {
                    Debug.LogError("asset is null:" + name);
                }
                go = GameObject.Instantiate(tmpGo);
            }

            // Position is set before SetActive, so code that runs on activation already sees the
            // spawn position.
            go.transform.position = pos;
            go.SetActive(true);
            var unit = go.GetComponent<IBulletTarget>();
            // IBulletTarget is optional; units without it get no id or group.
            if (unit != null)
            {
                unit.SetUnit(id, group);
            }

            var ctrl = go.GetComponent<UnitController>();
            // The spawn position is kept on the controller as bornPos.
            ctrl.bornPos = pos;

            DeathComponent ds = go.GetComponent<DeathComponent>();
            // Unity's bool conversion skips a missing component. Recycled records which creation
            // path was taken.
            if (ds)
            {
                ds.Recycled = recycled;
            }
            return ctrl;
        }

        /// <summary>
        /// 建立單位
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="group"></param>
        /// <param name="pos"></param>
        /// <param name="recycled"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public UnitController[] SpawnUnits(string name, int id, UnitKind group, Vector3 pos, bool recycled = true, int count = 1)
        {
            // Sized up front: a count of 0 gives an empty array, and a negative count throws
            // OverflowException.
            UnitController[] ctrls = new UnitController[count];
            if (recycled)
            {
                // Looks up TrashMan's bin for this name. If there is none, one is built from the
                // loaded asset and registered so later calls reuse it.
                TrashManRecycleBin recycleBin = TrashMan.recycleBinForGameObjectName(name);
                if (recycleBin == null)
                {
                    GameObject asset = AssetBundleManager.LoadAsset<GameObject>(name);
                    if (!asset)
                    {
                        // A missing asset returns null instead of an array, so callers on the
                        // pooled path can get null.
                        return null;
                    }
                    recycleBin = new TrashManRecycleBin(asset, name);
                    TrashMan.manageRecycleBin(recycleBin);
                }

                for (int i = 0; i < count; i++)
                {
                    // Each spawn draws one object from the bin; all units in the batch share the
                    // same position.
                    var go = recycleBin.spawn();
                    go.transform.position = pos;
                    go.SetActive(true);
                    var unit = go.GetComponent<IBulletTarget>();
                    if (unit != null)
                    {
                        unit.SetUnit(id, group);
                    }
                    var ctrl = go.GetComponent<UnitController>();
                    ctrl.bornPos = pos;
                    DeathComponent ds = go.GetComponent<DeathComponent>();
                    if (ds)
                    {
                        ds.Recycled = recycled;
                    }
                    ctrls[i] = ctrl;
                }
            }
            else
            {
                // Loaded once and instantiated count times, with no recycle bin involved.
                var asset = AssetBundleManager.LoadAsset<GameObject>(name);
                for (int i = 0; i < count; i++)
                {
                    var go = GameObject.Instantiate(asset);
                    go.transform.position = pos;
                    go.SetActive(true);
                    var unit = go.GetComponent<IBulletTarget>();
                    if (unit != null)
                    {
                        unit.SetUnit(id, group);
                    }
                    var ctrl = go.GetComponent<UnitController>();
                    ctrl.bornPos = pos;
                    DeathComponent ds = go.GetComponent<DeathComponent>();
                    if (ds)
                    {
                        ds.Recycled = recycled;
                    }
                    ctrls[i] = ctrl;
                }
            }

            return ctrls;
        }
    }
}
