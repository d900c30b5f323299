/*
 * Shows a speech bubble two units above the NPC each time its Pickable is picked up. The first
 * pick-up shows the configured first line if its index is valid. Later pick-ups pick a line at
 * random, weighted by each entry's prop value, and never repeat the line shown just before unless
 * only one line exists.
 */
namespace Rebellion
{
    using UnityEngine;
    using System.Collections.Generic;
    using Utils;

    public class TalkNPC : MonoBehaviour
    {
        public PropTalk[] talk;
        public int firstTalkIndex;
        float[] _weights;

        int _lastTalkIndex = -1;
        Pickable _pickable;
        List<int> _candidates = new List<int>();
        void Start()
        {
            _pickable = GetComponent<Pickable>();
            _pickable.PickedUpEvent += OnPickedUp;


            if (talk.Length != 0)
            {
                _weights = new float[talk.Length - 1];
            }
        }

        void OnPickedUp(UnitController picker)
        {
            if (talk.Length != 0)
            {
                if (firstTalkIndex >= 0 && firstTalkIndex < talk.Length)
                {
                    ShowDialog(talk[firstTalkIndex].talk, transform.position + Vector3.up * 2);
                    _lastTalkIndex = firstTalkIndex;
                    // Setting firstTalkIndex to -1 sends every later pick-up to the weighted
                    // choice.
                    firstTalkIndex = -1;
                }
                else
                {

                    _candidates.Clear();
                    // With a single line there is nothing else to choose, so the no-repeat rule is
                    // dropped.
                    if (talk.Length == 1)
                        _lastTalkIndex = -1;
                    int size = (_lastTalkIndex >= 0 && _lastTalkIndex < talk.Length) ? talk.Length - 1 : talk.Length;
                    if (_weights.Length != size)
                        _weights = new float[size];
                    int idx = 0;
                    for (int i = 0; i < talk.Length; i++)
                    {
                        if (i != _lastTalkIndex)
                        {
                            _candidates.Add(i);
                            _weights[idx] = talk[i].prop;
                            idx++;
                        }
                    }

                    int newTalk = RandomHelper.WeightedIndex(_weights);
                    newTalk = _candidates[newTalk];
                    ShowDialog(talk[newTalk].talk, transform.position + Vector3.up * 2);
                    _lastTalkIndex = newTalk;
                }
            }
        }

        void ShowDialog(string text, Vector2 position)
        {
            Singleton<DialogManager>.Instance.
                Find<GameDialogBoxUI>(null).
                PopDialogAutoHide(text, position, 0.5f);
        }
    }
}
