/*
 * Networked player. Only the local player reads input, aiming at the mouse ray's hit point and
 * moving relative to the camera. A client RPC applies damage and pushes the player along the hit
 * direction for the recoil time. Non-local copies hide their Visor.
 */
using UnityEngine;
using Mirror;

public class PlayerScript : NetworkBehaviour
{
    public float Speed;
    public Rigidbody rb;
    public LayerMask HitLayer;

    [HideInInspector]
    public Vector3 LookPos;

    public float damping;

    [HideInInspector]
    public bool RecoilMode;
    [HideInInspector]
    public Vector3 RecoilDir;
    [HideInInspector]
    public float RecoilPower;

    public GameObject BloodEffect;
    public GameObject DeathEffect;

    public int Health = 100;

    public Transform CamPos;

    public GameObject Visor;

    public NetworkIdentity NI;

    void Start()
    {
        if (!isLocalPlayer)
        {
            Visor.SetActive(false);
            return;
        }
        FindObjectOfType<CameraFollower>().Target = gameObject;
    }
    void Update()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        // These two calls have no Mirror attribute, so they run only on this client.
        RpcTargetSetSystem();
        CmdLookSystem(LookPos);
        
        if (!RecoilMode)
        {
            MovementSystem();
        }
        else
        {
            // During recoil the knockback velocity replaces input movement.
            rb.velocity = RecoilDir * RecoilPower;
        }
        
    }

    public void MovementSystem()
    {
        //normal movement
        Vector3 forward = Camera.main.transform.TransformDirection(Vector3.forward);
        forward.y = 0;
        forward = forward.normalized;
        // Forward rotated 90 degrees clockwise about Y: forward (0,0,1) gives right (1,0,0).
        Vector3 right = new Vector3(forward.z, 0, -forward.x);

        float vertical = Input.GetAxisRaw("Horizontal");
        float horizontal = Input.GetAxisRaw("Vertical");
        // Normalizing keeps diagonals at Speed rather than 1.41 times it; no input stays zero.
        Vector3 direction = (right * vertical + forward * horizontal).normalized;
        direction *= Speed;


        rb.velocity = direction;
    }

    public void CmdLookSystem(Vector3 PosToLook)
    {
        // Keeping its own height makes the player turn only around Y.
        Vector3 lookPos = new Vector3(PosToLook.x, transform.position.y, PosToLook.z);
        transform.LookAt(lookPos);
    }

    public void RpcTargetSetSystem()
    {
        Vector3 mousePos = Input.mousePosition;

        if(Physics.Raycast(Camera.main.ScreenPointToRay(mousePos), out RaycastHit hit, Mathf.Infinity, HitLayer))
        {
            LookPos = hit.point + (Vector3.up*2.5f);
        }
    }
    
    [ClientRpc]
    public void RpcGetDamaged(int Value, Vector3 dir, float power, float RecoilTime)
    {
        print(Value);
        Health -= Value;
        Destroy(Instantiate(BloodEffect, transform.position, Quaternion.identity), 5);
        RecoilMode = true;
        RecoilDir = dir;
        RecoilPower = power;
        // Recoil ends after RecoilTime on each client separately.
        Invoke(nameof(RpcEndRecoil), RecoilTime);
        if (Health <= 0)
        {
            Death();
        }
    }

    public void Death()
    {
        Destroy(Instantiate(DeathEffect, transform.position, Quaternion.identity), 10);
        Destroy(gameObject);
    }

    public void RpcEndRecoil()
    {
        RecoilMode = false;
    }
    
}
