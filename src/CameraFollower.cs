/*
 * Eases the camera toward Target plus Offset each physics step; Speed 5 at a 0.02 s step closes
 * 10% of the gap.
 */
using UnityEngine;
using Mirror;

public class CameraFollower : MonoBehaviour
{
    public GameObject Target;
    public Vector3 Offset;
    public float Speed;
    
    void Start()
    {
        
    }

    void FixedUpdate()
    {
        if(Target)
        {
            transform.position = Vector3.Lerp(transform.position, Target.transform.position + Offset, Speed * Time.deltaTime);
        }
        
    }
}
