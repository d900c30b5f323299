/*
 * Replaces this object with a prefab loaded from AssetPath. Start calls Spawn when SpawnOnStart is
 * set, and Spawn places the copy at this object's position and rotation, under the same parent,
 * before destroying the spawner.
 */
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion
{
    public class ObjectSpawner : MonoBehaviour
    {
        public bool SpawnOnStart = true;
        public string AssetPath;

        private void OnValidate()
        {
        }

        private void Start()
        {
            if (SpawnOnStart)
            {
                Spawn();
            }
        }

        public virtual GameObject Spawn()
        {
            var asset = AssetBundleManager.LoadAsset<GameObject>(AssetPath);
            GameObject go = Instantiate(asset, transform.position, transform.rotation);
            go.transform.SetParent(transform.parent);

            var die = go.GetComponent<DeathComponent>();
            if (die)
            {
                die.Recycled = false;
            }

            // Unity carries out Destroy at the end of the frame, so returning go afterwards still
            // works.
            Destroy(gameObject);
            return go;
        }

    }
}
