// Stands in for UnityEngine.AI's NavMeshAgent: destination, speed and path values held; the agent does not move by itself.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }
}
