/*
 * Moves the camera to a fixed point in a given map room and completes right away. It clears any
 * follow target first so that target doesn't pull the camera back.
 */
using System.Globalization;
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class CameraMoveAction : GuideOperator
    {
        int mMapIndex;
        Vector2 mPosition;

        public CameraMoveAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["MapIndex"];
            mMapIndex = kv.GetInt();

            kv = keyValue["Position"];
            // Position is "x,y" parsed with the invariant culture, so "1.5,2" reads the same on
            // every locale.
            string[] pos = kv.Value.Split(',');
            mPosition = new Vector2(float.Parse(pos[0], CultureInfo.InvariantCulture), float.Parse(pos[1], CultureInfo.InvariantCulture));
        }


        public override void Execute()
        {
            // The offset is measured from the room's tilemap origin: a tilemap at (20,10) with
            // offset (1.5,2) gives (21.5,12).
            Vector2 position = (Vector2)MapSystem.Instance2.Maps.GetRoom(mMapIndex).Tilemap.transform.position + mPosition;
            CameraController cameraController = CameraController.Instance;
            cameraController.FollowTarget = null;
            cameraController.MoveToLookAt(position);
            Complete();
        }
    }
}
