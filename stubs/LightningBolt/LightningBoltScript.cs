// Stand-in for DigitalRuby.LightningBolt (draws a lightning line through key points); nothing is drawn, the points and state are held.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : MonoBehaviour
    {
        public List<Vector3> KeyPoints = new List<Vector3>();

        /// <summary>The bolt's sprite sheet: seconds per row, rows, the row its loop restarts at, and the fade-out time.</summary>
        public float Duration = 0.05f;
        public int Rows = 1;
        public int LoopStartRow;
        public float TrailTime;

        public bool Running { get; private set; }

        public LineRenderer LineRend
        {
            get { return GetComponent<LineRenderer>(); }
        }

        public void Startup()
        {
            Running = true;
        }

        public void Stop()
        {
            Running = false;
        }
    }
}
