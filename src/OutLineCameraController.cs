using UnityEngine;

/// <summary>
/// Start and Update are empty, so this has no runtime effect.
/// </summary>
public class OutLineCameraController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
