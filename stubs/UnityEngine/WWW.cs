// Stands in for Unity's WWW: requests fail as when offline.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public override bool keepWaiting => false;

        public void Dispose()
        {
        }
    }
}
