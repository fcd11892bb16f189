// Stand-in for the Unity engine's navigation agent. There is no navmesh: the agent goes in a straight
// line toward its destination on its own height, faces the way it goes and stops at stoppingDistance.
// The bare UnityEngine.UI namespace is all that the scripts' using directive needs.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed;
        public float stoppingDistance;
        Vector3? destination;

        public void SetDestination(Vector3 target) => destination = target;

        void Update()
        {
            if (destination is not Vector3 target)
            {
                return;
            }
            Vector3 position = transform.position;
            target.y = position.y;
            float remaining = Vector3.Distance(position, target) - stoppingDistance;
            if (remaining > 0)
            {
                transform.LookAt(target);
                transform.position = position + (target - position).normalized * System.Math.Min(speed * Time.deltaTime, remaining);
            }
        }
    }
}

namespace UnityEngine.UI { }
