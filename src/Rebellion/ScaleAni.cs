/*
 * Pulses the object's scale: each frame adds perRadian to an angle and sets every axis to the base
 * scale plus cos(angle) times radius, swinging up to radius either side.
 */
using UnityEngine;

namespace Rebellion
{
    public class ScaleAni : MonoBehaviour
    {
        public float perRadian = 0.03f;
        public float radius = 0.8f;

        float m_Radian = 0;
        Vector3 m_BaseScale;

        public Vector3 BaseScale
        {
            set { m_BaseScale = value; }
        }

        // Use this for initialization
        void Start()
        {
            m_BaseScale = transform.localScale;
        }

        // Update is called once per frame
        void Update()
        {
            m_Radian += perRadian;
            float dis = Mathf.Cos(m_Radian) * radius;
            transform.localScale = m_BaseScale + new Vector3(dis, dis, dis);
        }
    }
}
