/*
 * Hides a bullet by disabling its collider and every sword object, and undoes both on disable, so
 * a reused object starts visible and collidable.
 */
using UnityEngine;

namespace Rebellion
{
public class HideBullet : MonoBehaviour
{

	public GameObject[] swords;

    private new Collider2D collider;

    void Start () {
	}

	void OnDisable () {
        if (collider == null) collider = GetComponent<Collider2D>();
        collider.enabled = true;
        for (int i = 0; i < swords.Length; i++)
			 swords[i].SetActive(true);
	}
	
	public void Hide() {
        if (collider == null) collider = GetComponent<Collider2D>();
        collider.enabled = false;
        for (int i = 0; i < swords.Length; i++)
			 swords[i].SetActive(false);
	}
}
}
