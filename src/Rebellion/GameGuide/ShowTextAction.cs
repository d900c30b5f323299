/*
 * Shows a dialog text by id at a given position and completes without waiting for the text to be
 * dismissed.
 */
using System.Globalization;
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
    public class ShowTextAction : GuideOperator
    {
        string mTextId;
        Vector2 mPosition;

        public ShowTextAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["Text"];
            mTextId = kv.Value;

            kv = keyValue["Position"];
            // Position is "x,y" parsed with the invariant culture; both Text and Position are
            // required.
            string[] pos = kv.Value.Split(',');
            mPosition = new Vector2(float.Parse(pos[0], CultureInfo.InvariantCulture), float.Parse(pos[1], CultureInfo.InvariantCulture));
        }

        public override void Execute()
        {
            GameGuide.Instance.Dialog.ShowText(mTextId, mPosition);
            Complete();
        }
    }
}
