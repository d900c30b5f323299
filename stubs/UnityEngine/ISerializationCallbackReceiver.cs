// Stand-in for UnityEngine.ISerializationCallbackReceiver: an object told after its serialized fields were loaded (Resources calls it for prefab files).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
