/*
 * Replaces itself with one randomly chosen statue. The statue is drawn from a TrashMan recycle bin
 * named after the prefab, and the bin is created if it is missing. The new object takes the
 * spawner's position, rotation and parent, and is activated. Its DeathComponent is marked as not
 * recycled, and then the spawner object is destroyed.
 */
using UnityEngine;

namespace Rebellion {
    public sealed class StatueSpawner : ObjectSpawner {
        public GameObject[] StatuePrefabs;

        private void OnValidate() {
        }
        public override GameObject Spawn() {
            // The integer Range excludes its upper bound, so any prefab can be picked.
            var prefab = StatuePrefabs[Random.Range(0, StatuePrefabs.Length)];
            var bin = TrashMan.recycleBinForGameObjectName(prefab.name);
            if (bin == null) {
                bin = new TrashManRecycleBin(prefab, prefab.name);
                TrashMan.manageRecycleBin(bin);
            }

            var go = bin.spawn();
            go.transform.SetPositionAndRotation(transform.position, transform.rotation);
            go.transform.SetParent(transform.parent);
            go.SetActive(true);


            var die = go.GetComponent<DeathComponent>();
            if (die) {
                die.Recycled = false;
            }
            // The spawner removes itself, so each spawner produces exactly one statue.
            Destroy(gameObject);
            return go;
        }

    }
}
