/*
 * Server-driven projectile that flies at constant speed along its forward axis and removes itself
 * after destroyAfter seconds. On a server trigger hit it damages a player or drone through their
 * client RPCs, or bursts on any other collider, and is then destroyed on all clients.
 */
using UnityEngine;
using Mirror;
using EZCameraShake;

public class BulletScript : NetworkBehaviour
{
    public Rigidbody rigidBody;
    public float destroyAfter = 5;
    public float force = 1000;
    public string TargetTag;

    public GameObject Shooter;
    public int DamageAmount;
    public GameObject HitEffect;

    public float RecoilPower;
    public float RecoilTime;

    private CameraShaker CS;
    public override void OnStartServer()
    {
        Invoke(nameof(DestroySelf), destroyAfter);
        CS = FindObjectOfType<CameraShaker>();
    }
    void Start()
    {
        

    }

    void Update()
    {
        // Resetting velocity every frame keeps speed fixed at force and cancels gravity or
        // collision deflection.
        rigidBody.velocity = transform.forward * force;
    }

    [Server]
    void DestroySelf()
    {
        NetworkServer.Destroy(gameObject);
    }


    public bool CanDamage = true;

    [ServerCallback]
    void OnTriggerEnter(Collider co)
    {
        if (co.gameObject.tag == "Player")
        {
            if (co.gameObject != Shooter && CanDamage)
            {
                // Cleared before destruction so a second trigger in the same physics step cannot
                // apply damage twice; the shooter itself is skipped.
                CanDamage = false;
                //Player DAMAGE
                co.gameObject.GetComponent<PlayerScript>().RpcGetDamaged(DamageAmount, transform.forward, RecoilPower, RecoilTime);
                Destroy(Instantiate(HitEffect, transform.position + (Vector3.up * 5), Quaternion.identity), 3);
                NetworkServer.Destroy(gameObject);
            }
        }
        else if(co.gameObject.tag == "Drone")
        {
            // Drone bullets touching a drone do nothing.
            if(Shooter.tag!="Drone")
            {
                if (co.gameObject != Shooter && CanDamage)
                {
                    CanDamage = false;
                    co.gameObject.GetComponent<AIDroneScript>().RpcGetDamaged(DamageAmount);
                    NetworkServer.Destroy(gameObject);
                }
            }
            
        }
        else
        {
            if(co.gameObject != gameObject)
            {
                Destroy(Instantiate(HitEffect, transform.position, Quaternion.identity), 3);
                NetworkServer.Destroy(gameObject);
            }
        }
    }
}
