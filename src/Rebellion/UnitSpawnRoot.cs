/*
 * Singleton that spawns units through the unit spawner and parents them under one shared root
 * transform. That shared root is also where it looks to kill the bullets of a given team. SetRoot
 * must be called before spawning or killing, since the other methods use _root.
 */
namespace Rebellion
{
    using UnityEngine;
    using System.Collections.Generic;
    using Dralavo;
	using Bear.Logger;

    public class UnitSpawnRoot:Singleton<UnitSpawnRoot>
    {
        private Transform _root;
	    public UnitSpawnRoot() { }

        #region Drop Node Function
        public void SetRoot(Transform root)
        {
            _root = root;
        }


        public Transform GetRoot()
        {
            return _root;
        }

        public UnitController SpawnUnit(string unitName, int level,
            UnitKind kind, Vector3 position)
        {
            var instance = Singleton<UnitSpawner>.Instance.SpawnUnit(unitName, level, kind, position, true);
            // Passing true keeps the unit's world position when it is reparented under the root.
            instance.transform.SetParent(_root, true);
            return instance;
        }

        public UnitController[] SpawnUnits(string unitName, int level,
            UnitKind kind, Vector3 position, int count)
        {
            var instances = Singleton<UnitSpawner>.Instance.SpawnUnits(unitName, level, kind, position, true, count);
            foreach (var instance in instances)
            {
                instance.transform.SetParent(_root, true);
            }
            return instances;
        }

        public void KillBulletsOfType(UnitKind kind)
        {
            var list = new List<BulletDieCmp>();
            // Only direct children of the root are checked, and only those with a bullet component
            // whose owner's team equals the given kind.
            foreach (Transform child in _root)
            {
                var bullet = child.GetComponent<BulletCmp>();
                if (bullet && bullet.Controller.Data.Team == kind)
                {
                    list.Add(bullet.GetComponent<BulletDieCmp>());
                }
            }


            // Bullets are collected first and killed afterwards, so killing, which may change the
            // root's children, happens outside the enumeration over them.
            for (int i = list.Count - 1; i > -1; i--)
            {
                var b = list[i];
                b.Die(null, null, true);
            }
        }
        #endregion
    }

}
