/*
 * Start screen: on Start it adds one save cell to the scroll panel's content and resizes the
 * content to fit. StartGame loads the "Game" scene by name.
 */
using UnityEngine;
using Rebellion;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Rebellion
{
    public class GameStart: MonoBehaviour
    {
        public ScrollRect SaverPanel;
        public GameObject SaverCellObject;

        // Use this for initialization
        void Start()
        {
            initSaver();
        }

        // Update is called once per frame
        void Update()
        {

        }

        void initSaver()
        {
            RectTransform panelContent = SaverPanel.content;
            GameObject saver = Instantiate(SaverCellObject);
            saver.transform.SetParent(panelContent, false);
            // Content height is the spacing times the gaps between children, plus each child's
            // height. For example, two 100-high children with spacing 10 give 10 + 200 = 210. The
            // layout group's padding is not added.
            float height = panelContent.GetComponent<VerticalLayoutGroup>().spacing * (panelContent.childCount - 1);
            for (int i = 0; i < panelContent.childCount; i++)
            {
                height += (panelContent.GetChild(i) as RectTransform).rect.height;
            }
            panelContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        public void StartGame()
        {
            SceneManager.LoadScene("Game");
        }
    }
}
