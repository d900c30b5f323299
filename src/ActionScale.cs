/*
 * Makes a GameObject pulse gently. It moves its X and Y scale between 0.95 and 1.05 at 0.2 per
 * second and keeps its current Z scale.
 */
using UnityEngine;

public class ActionScale : MonoBehaviour
{
    private float currentScale;

    private float speed = 0.2f;

    private float minScale = 0.95f;

    private float maxScale = 1.05f;

    private float direction = 1.0f;

    private void Start()
    {
        this.currentScale = this.minScale;
    }

    private void Update()
    {
        float step = this.speed * Time.deltaTime;
        // The direction flips only after a bound has been passed, so the scale can overshoot by up
        // to one frame's step.
        if (this.currentScale > this.maxScale)
        {
            this.direction = -1f;
        }
        else if (this.currentScale < this.minScale)
        {
            this.direction = 1f;
        }
        this.currentScale += this.direction * step;
        Vector3 localScale = base.gameObject.transform.localScale;
        base.gameObject.transform.localScale = Vector3.Scale(Vector3.one, new Vector3(this.currentScale, this.currentScale, localScale.z));
    }
}
