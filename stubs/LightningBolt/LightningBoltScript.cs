// Stand-in for DigitalRuby.LightningBolt (draws a lightning line through key points); nothing is drawn, the points and state are held.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : MonoBehaviour
    {
        public List<Vector3> KeyPoints = new List<Vector3>();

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
