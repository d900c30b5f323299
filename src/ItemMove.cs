/*
 * Moves its object's local Y toward EndY at Speed units per second while RunEnable is set. Callers
 * start each pass by setting RunEnable, EndY and Speed.
 */
using UnityEngine;

public sealed class ItemMove : MonoBehaviour
{
    public float EndY = -200f;
    public bool RunEnable;
    public float Speed = 1000f;
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        var x = gameObject.transform.localPosition.x;
        var y = gameObject.transform.localPosition.y;
        var z = gameObject.transform.localPosition.z;
        if (!RunEnable)
        {
            return;
        }
        float distance = Speed * Time.deltaTime;
        gameObject.transform.localPosition = Vector3.MoveTowards(gameObject.transform.localPosition,
            new Vector3(x, EndY, z), distance);
        // The stop test compares against -200 rather than EndY, so a pass toward any other EndY
        // stays at that Y with RunEnable still true. Once Y is within 1 of -200, the object jumps
        // back to Y 200 and clears RunEnable so a new pass can start.
        if (Mathf.Abs(gameObject.transform.localPosition.y - -200) < 1)
        {
            RunEnable = false;
            gameObject.transform.localPosition = new Vector3(x, 200, z);
        }
    }
}
