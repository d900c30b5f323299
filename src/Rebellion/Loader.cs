/*
 * Component that keeps a GameManager prefab reference, assignable in the inspector, and checks
 * GameManager.Instance when it wakes.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Rebellion
{

    public class Loader : MonoBehaviour
    {
        public GameObject GameManagerPrefab;
        // Use this for initialization
        void Awake()
        {
            if (GameManager.Instance == null)
            {
            }
        }
    }
}
