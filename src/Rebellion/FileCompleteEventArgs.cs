/*
 * Event arguments that carry the name of one file a worker reports as finished.
 */
using System;
using UnityEngine.Events;

namespace Rebellion
{
    public class FileCompleteEventArgs : EventArgs
    {
        public string FileName;
    }
}
