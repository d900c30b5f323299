/*
 * Chooses its next plan at random by weight. Evaluate stores the index returned by
 * GeometryUtil.PickWeightedIndex for the weights and reports success unless that index is -1.
 * NextState reads states at the stored index, and Priority returns a fixed field.
 */
using System;
using UnityEngine;
using Geometry;
namespace Geometry
{
    [Serializable]
    public class PrabilityTransition : TransitionBase
    {
        public float[] prabilities;
        public AiPlan[] states;
        public int priority;
        public override AiPlan NextState
        {
            get
            {
                // This is valid only after Evaluate has returned true, because until then the
                // index is -1.
                return states[_decisionNext];
            }
        }
        int _decisionNext = -1;


        public override int Priority
        {
            get
            {
                return priority;
            }
        }

        public override bool Evaluate(Geometry.AiAgent agent, float deltaTime)
        {
            _decisionNext = GeometryUtil.PickWeightedIndex(prabilities);
            return _decisionNext != -1;
        }
    }
}
