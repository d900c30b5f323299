/*
 * Each time the object is enabled, starts a DOTween position shake, and completes it when the
 * object is disabled. Meanwhile, Update moves the object right at one unit per second.
 */
using UnityEngine;
using DG.Tweening;

public class TestShake : MonoBehaviour
{
    public float duration;
    public float strength;
    public int vibrato;
    public float randomness;


	// Use this for initialization
	void Start()
    {
    }


	void OnEnable()
	{
        transform.DOShakePosition(duration, strength, vibrato, randomness, false, true);
	}

    void OnDisable()
    {
        transform.DOComplete();
    }

    // Update is called once per frame
    void Update()
    {
        transform.position += Vector3.right * 1 * Time.deltaTime;
    }
}
