/*
 * Patrol-and-attack drone run by the server. While Pathing is true it steers a NavMeshAgent to
 * randomly chosen Targets and scans for enemies in line of sight. Once it sees one, it chases and
 * shoots it until it leaves DetectRange, and then patrolling resumes. GoAggro and GoPathing switch
 * modes through Pathing and EnemyTarget. Damage arrives as a client RPC that lowers Health and
 * plays effects on each client.
 */
using UnityEngine;
using UnityEngine.AI;
using Mirror;
using UnityEngine.UI;
using EZCameraShake;

public class AIDroneScript : NetworkBehaviour
{
    public float Speed;
    public Transform[] Targets;
    public int CurrentTarget;
    NavMeshAgent NMA;
    public bool Pathing;
    public float ReachDistance;
    public float DetectRange;
    public LayerMask TargetMask;
    public GameObject EnemyTarget;
    public float Interval;
    float LastShot;
    public GameObject Muzzle;
    public Gun Gun;
    public NetworkIdentity NI;
    public float Health;
    public GameObject DeathEffect;
    public GameObject DamageEffect;

    public CameraShaker cameraShaker;

    /// <summary>
    /// Each client asks the server for authority over the drone and caches the camera shaker that
    /// Death uses.
    /// </summary>
    public override void OnStartClient() 
    {
        //AssignAuthority to dis client
        CmdAssignAuthority(netId);
        cameraShaker = FindObjectOfType<CameraShaker>();
    }

    [Command]
    void CmdAssignAuthority(uint netID)
    {
        NI.AssignClientAuthority(connectionToClient);
    }

    void Start()
    {
        if(!isServer)
        {
            return;
        }
        // Integer Random.Range excludes its upper bound, so 0 to 25 is added; past the end, a
        // fresh index 0..Length-1 is drawn, e.g. 3 + 12 with 10 targets becomes a random 0..9.
        // Targets must not be empty.
        CurrentTarget += Random.Range(0, 26);
        if(CurrentTarget >= Targets.Length)
        {
            CurrentTarget = 0;
            CurrentTarget += Random.Range(0, Targets.Length);
        }
        NMA = GetComponent<NavMeshAgent>();

        //Remove Y values

        for (int i = 0; i < Targets.Length; i++)
        {
            // Moves the shared target objects themselves onto y = 0; repeating this for another
            // drone changes nothing.
            Targets[i].position = Vector3.Scale(Targets[i].position, new Vector3(1, 0, 1));
        }
    }

    void Update()
    {
        if(!isServer)
        {
            return;
        }
        if(Pathing)
        {
            PathingMovement();
            FindTarget();
        }
        else
        {
            AggroHandle();
        }
    }
    
    public void PathingMovement()
    {
        // On arrival the next waypoint is picked the same way as in Start; the destination is
        // reapplied every frame.
        if (Vector3.Distance(transform.position, Targets[CurrentTarget].position) < ReachDistance)
        {
            CurrentTarget += Random.Range(0, 26);
            if (CurrentTarget >= Targets.Length)
            {
                CurrentTarget = 0;
                CurrentTarget += Random.Range(0, Targets.Length);
            }
        }
        NMA.SetDestination(Targets[CurrentTarget].position);
    }

    public void FindTarget()
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, DetectRange, TargetMask);
        for (int i = 0; i < cols.Length; i++)
        {
            Vector3 dir = cols[i].transform.position - Muzzle.transform.position;
            // The ray has no layer mask, so an enemy counts only if it is the first collider hit
            // from the muzzle; with several visible, the last one in the loop becomes EnemyTarget.
            if(Physics.Raycast(Muzzle.transform.position, dir, out RaycastHit hit, DetectRange))
            {
                if(hit.collider.gameObject == cols[i].gameObject)
                {
                    GoAggro(hit.collider.gameObject);
                }
            }
        }
    }

    public void GoAggro(GameObject enemy)
    {
        Pathing = false;
        EnemyTarget = enemy;
    }

    public void GoPathing()
    {
        Pathing = true;
    }

    public void AggroHandle()
    {
        if(EnemyTarget == null)
        {
            return;
        }
        if (Vector3.Distance(transform.position, EnemyTarget.transform.position) < DetectRange)
        {
            NMA.SetDestination(EnemyTarget.transform.position);
            Shoot();
        }
        else
        {
            GoPathing();
        }
    }

    public void Shoot()
    {
        // Uses the gun's Interval, not the drone's own Interval field; LastShot starts at 0, so
        // the first shot waits until Time.time passes one interval.
        if (Time.time - LastShot > Gun.Interval)
        {
            LastShot = Time.time;
            Fire();
        }
    }

    void Fire()
    {
        // Spawns Muzzle.Length times Burst bullets; Burst is a float, so 2.5 runs three inner
        // passes. Each bullet is tilted by up to Spread degrees before being spawned on all
        // clients.
        for (int i = 0; i < Gun.Muzzle.Length; i++)
        {

            for (int l = 0; l < Gun.Burst; l++)
            {
                var bullet = Instantiate(
                    Gun.Bullet,
                    Gun.Muzzle[i].transform.position,
                    Gun.Muzzle[i].transform.rotation);
                BulletScript bulletScript = bullet.GetComponent<BulletScript>();
                bulletScript.Shooter = gameObject;
                bulletScript.DamageAmount = Gun.Damage;
                bulletScript.force = Gun.BulletSpeed;

                var differenceX = Random.Range(-Gun.Spread, Gun.Spread);
                var differenceY = Random.Range(0, Gun.Spread);
                var differenceZ = Random.Range(-Gun.Spread, Gun.Spread);

                bullet.transform.Rotate(differenceX, differenceY, differenceZ);

                NetworkServer.Spawn(bullet);
            }
        }

    }

    [ClientRpc]
    public void RpcGetDamaged(int Value)
    {
        print(Value);
        // Each client applies the damage to its own copy, so 30 health ends in Death after three
        // hits of 10.
        Health -= Value;
        Destroy(Instantiate(DamageEffect, transform.position, Quaternion.identity), 5);
        if (Health <= 0)
        {
            Death();
        }
    }

    public void Death()
    {
        cameraShaker.ShakeOnce(4f, 4f, .5f, .5f);
        Destroy(Instantiate(DeathEffect, transform.position, Quaternion.identity), 10);
        Destroy(gameObject);
    }
}
