/*
 * Exposes the most recently awakened BulletManager through a static Instance property.
 */
using UnityEngine;

public class BulletManager : MonoBehaviour
{
    public static BulletManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    static BulletManager instance;
}
