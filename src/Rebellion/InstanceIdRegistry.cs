/*
 * Singleton that maps Unity instance IDs to MonoBehaviours, so code can find an object from a
 * stored ID, as BoomerangMove does for the firing weapon. AddItem keys each object by
 * GetInstanceID and RemoveItem drops it by that ID. The registry can be enumerated as ID and
 * object pairs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.Item;

namespace Rebellion
{
    public class InstanceIdRegistry : Singleton<InstanceIdRegistry>, IEnumerable<KeyValuePair<int, MonoBehaviour>>
    {
        private readonly Dictionary<int, MonoBehaviour> items = new Dictionary<int, MonoBehaviour>();
        public void AddItem(MonoBehaviour item)
        {
            try
            {
                // Adding an ID that is already registered makes Dictionary.Add throw; the error is
                // logged and the first entry stays.
                items.Add(item.GetInstanceID(), item);
            }
            catch(System.Exception)
            {
                Debug.LogError("InstanceIDMapping.AddItem failed " + item.name);
            }
            
        }

        public void RemoveItem(int instanceId)
        {
            items.Remove(instanceId);
        }

        public T GetItem<T>(int instanceId) where T : MonoBehaviour
        {
            MonoBehaviour item;
            if (items.TryGetValue(instanceId, out item))
            {
                // An object registered under another type makes this cast throw
                // InvalidCastException. Unknown IDs return null.
                return (T)item;
            }
            else
            {
                return default(T);
            }
        }

        public MonoBehaviour GetItem(int instanceId)
        {
            MonoBehaviour item;
            if (items.TryGetValue(instanceId, out item))
            {
                return item;
            }
            else
            {
                return null;
            }
        }

        public IEnumerator<KeyValuePair<int, MonoBehaviour>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
    
}
