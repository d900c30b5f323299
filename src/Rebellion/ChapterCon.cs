/*
 * Shows a chapter number as "Upper-Lower" and steps it forward through MapSystem.ChapterNext each
 * time the required Pickable is picked up. On enable it starts from the pair that ChapterNext
 * returns for 0-0 in the current game mode, and each pick-up feeds the current pair back in to get
 * the next one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebellion
{
    [RequireComponent(typeof(Pickable))]
    public class ChapterCon : MonoBehaviour
    {
        [HideInInspector]
        public int Upper;

        [HideInInspector]
        public int Lower;

        public TextMesh Text;

        private Pickable pickable;

        private void Awake()
        {
           
            pickable = GetComponent<Pickable>();
            pickable.PickedUpEvent += OnColiderUnitPlayer;
        }

        // Use this for initialization
        void OnEnable()
        {
           
            int upper = 0;
            int lower = 0;
            

            MapSystem.Instance2.ChapterNext(upper, lower, GameController.Instance.GameMode, out Upper, out Lower);

            Text.text = Upper + "-" + Lower;
        }

        private void OnColiderUnitPlayer(UnitController obj)
        {
           
            // The current values are copied first because Upper and Lower are also the out targets
            // of the same call.
            int upper = Upper;
            int lower = Lower;

            MapSystem.Instance2.ChapterNext(upper, lower, GameController.Instance.GameMode, out Upper, out Lower);

            Text.text = Upper + "-" + Lower;
        }

    }
}
