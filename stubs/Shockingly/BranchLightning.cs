// Stand-in for Shockingly's BranchLightning (one animated lightning branch); nothing is drawn, the branch keeps its ends, colour and remaining life.
using UnityEngine;

namespace Shockingly
{
    public class BranchLightning : MonoBehaviour
    {
        public Vector3 From;
        public Vector3 To;
        public Color Color;
        public float Life;
        public float MinWidth;

        public void Initialize(Vector3 start, Vector3 end, Color color, float life)
        {
            From = start;
            To = end;
            Color = color;
            Life = life;
        }

        /// <summary>Counts the branch's life down by deltaTime.</summary>
        public void UpdateBranch(float deltaTime)
        {
            Life = Mathf.Max(0f, Life - deltaTime);
        }

        public void Draw()
        {
        }
    }
}
