/*
 * Computes what a viewer can see within viewRadius and viewAngle and draws it as a fan mesh. A
 * coroutine refreshes VisibleTargets every 0.2 s from targets inside the cone with no obstacle in
 * between. LateUpdate rebuilds the mesh from rays cast across the angle, and FindEdge refines each
 * boundary between rays by bisection. Both mesh filters share the same Mesh, so one rebuild
 * updates both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.ParticleSystem;

public class FieldOfView : MonoBehaviour
{
    public float viewRadius;
    [Range(0, 400)]
    public float viewAngle;
    public int EdgeResolveItterations;
    public LayerMask TargetMask;
    public LayerMask ObstacleMask;
    public float meshResolution;
    public float offset;
    public float EdgeDistanceThreshold;
    public float maskCutAwayDst = .1f;

    public MeshFilter ViewMeshFilterLight;
    public MeshFilter ViewMeshFilterDark;

    Mesh ViewMesh;

    public List<Transform> VisibleTargets = new List<Transform>();

    void Start()
    {
        //Generate Mesh
        ViewMesh = new Mesh();
        ViewMesh.name = "ViewMesh";
        ViewMeshFilterLight.mesh = ViewMesh;
        ViewMeshFilterDark.mesh = ViewMesh;
        StartCoroutine("FindTargetWithDelay", .2f);
    }


    IEnumerator FindTargetWithDelay(float delay)
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);
            FindVisibleTargets();
        }
    }

    private void LateUpdate()
    {
        DrawFieldOfView();
    }
    public void FindVisibleTargets()
    {
        VisibleTargets.Clear();
        Collider[] targetsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, TargetMask);

        for (int i = 0; i < targetsInViewRadius.Length; i++)
        {
            Transform target = targetsInViewRadius[i].transform;
            Vector3 dirToTarget = (target.position - transform.position).normalized;
            // Half the angle lies on each side of forward; a 90 degree view accepts targets within
            // 45 degrees.
            if (Vector3.Angle(transform.forward, dirToTarget) < viewAngle / 2)
            {
                float dstToTarget = Vector3.Distance(transform.position, target.transform.position);
                // Only ObstacleMask layers block, and only up to the target's distance.
                if (!Physics.Raycast(transform.position, dirToTarget, dstToTarget, ObstacleMask))
                {
                    VisibleTargets.Add(target);
                }
            }
        }
    }

    public void DrawFieldOfView()
    {
        // E.g. viewAngle 90 and meshResolution 0.5 give 45 rays 2 degrees apart, starting half the
        // angle to the left of the current yaw.
        int stepCount = Mathf.RoundToInt(viewAngle * meshResolution);
        float stepAngleSize = viewAngle / stepCount;

        List<Vector3> viewPoints = new List<Vector3>();
        ViewCastInfo oldviewCast = new ViewCastInfo();

        for (int i = 0; i < stepCount; i++)
        {
            float angle = transform.eulerAngles.y - viewAngle / 2 + stepAngleSize * i;
            ViewCastInfo newViewCast = viewCast(angle);

            if(i>0)
            {
                bool edgeDistanceThresholdExceeded = Mathf.Abs(oldviewCast.dst - newViewCast.dst) > EdgeDistanceThreshold;

                // An edge lies between two rays when one hits and the other does not, or when both
                // hit at distances differing by more than EdgeDistanceThreshold. The refined
                // points are inserted before the current ray's point.
                if(oldviewCast.hit!=newViewCast.hit || (oldviewCast.hit && newViewCast.hit && edgeDistanceThresholdExceeded))
                {
                    EdgeInfo edge = FindEdge(oldviewCast, newViewCast);
                    // A zero vector is taken to mean no point.
                    if(edge.PointA!=Vector3.zero)
                    {
                        viewPoints.Add(edge.PointA);
                    }
                    if (edge.PointB != Vector3.zero)
                    {
                        viewPoints.Add(edge.PointB);
                    }
                }
            }

            viewPoints.Add(newViewCast.point);
            oldviewCast = newViewCast;
        }


        int vertexCount = viewPoints.Count + 1;
        Vector3[] vertices = new Vector3[vertexCount];
        int[] triangles = new int[(vertexCount - 1) * 3];

        // Vertex 0 is the viewer's origin, and the rest are ray ends in local space pushed forward
        // by maskCutAwayDst. Triangles fan out as (0, i+1, i+2), so n points give n - 1 triangles.
        vertices[0] = Vector3.zero;
        for (int i = 0; i < vertexCount - 1; i++)
        {
            vertices[i + 1] = transform.InverseTransformPoint(viewPoints[i]) + Vector3.forward * maskCutAwayDst;
            if (i<vertexCount-2)
            {
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                triangles[i * 3 + 2] = i + 2;
            }
        }

        ViewMesh.Clear();

        ViewMesh.vertices = vertices;
        ViewMesh.triangles = triangles;
        ViewMesh.RecalculateNormals();
    }

    EdgeInfo FindEdge(ViewCastInfo min, ViewCastInfo max)
    {
        float minAngle = min.angle;
        float maxAngle = max.angle;
        Vector3 minPoint = min.point;
        Vector3 maxPoint = max.point;

        // Each pass halves the angular gap, keeping the side that still matches min; 4 passes
        // shrink a 2 degree gap to 0.125. Distances are compared with the original min ray, not
        // the moved one.
        for (int i = 0; i < EdgeResolveItterations; i++)
        {
            float angle = (minAngle + maxAngle) / 2;
            ViewCastInfo newViewCast = viewCast(angle);

            bool edgeDistanceThresholdExceeded = Mathf.Abs(min.dst - newViewCast.dst) > EdgeDistanceThreshold;

            if(newViewCast.hit==min.hit && !edgeDistanceThresholdExceeded)
            {
                minAngle = angle;
                minPoint = newViewCast.point;
            }
            else
            {
                maxAngle = angle;
                maxPoint = newViewCast.point;
            }
        }
        return new EdgeInfo(minPoint, maxPoint);
    }

    ViewCastInfo viewCast(float globalAngle)
    {
        Vector3 dir = DirFromAngle(globalAngle, true);
        RaycastHit hit;
        // Rays start offset above the pivot; a miss yields a point at full viewRadius.
        if (Physics.Raycast(transform.position + new Vector3(0, offset, 0), dir, out hit, viewRadius, ObstacleMask))
        {
            return new ViewCastInfo(true, hit.point, hit.distance, globalAngle);
        }
        else
        {
            return new ViewCastInfo(false, transform.position + new Vector3(0, offset, 0) + dir * viewRadius, viewRadius, globalAngle);
        }
    }

    public Vector3 DirFromAngle(float angleInDegrees, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            angleInDegrees += transform.eulerAngles.y;
        }
        // Angles run clockwise from +Z around Y: 0 gives (0,0,1) and 90 gives (1,0,0). Local
        // angles first add the object's own yaw.
        return new Vector3(Mathf.Sin(angleInDegrees * Mathf.Deg2Rad), 0, Mathf.Cos(angleInDegrees * Mathf.Deg2Rad));
    }

    public struct ViewCastInfo
    {
        public bool hit;
        public Vector3 point;
        public float dst;
        public float angle;

        public ViewCastInfo(bool _hit, Vector3 _point, float _dst, float _angle)
        {
            hit = _hit;
            point = _point;
            dst = _dst;
            angle = _angle;
        }


    }
    public struct EdgeInfo
    {
        public Vector3 PointA;
        public Vector3 PointB;

        public EdgeInfo(Vector3 _PointA, Vector3 _PointB)
        {
            PointA = _PointA;
            PointB = _PointB;
        }
    }
}
