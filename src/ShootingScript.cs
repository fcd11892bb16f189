/*
 * Gun holds one weapon's prefab, muzzles and firing settings. ShootingScript turns the local
 * player's mouse and key input into commands. The server spawns bullets for the selected gun and
 * blocks that gun for its Interval. Gun changes are validated on the server and sent to every
 * client to swap the visible model.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

[System.Serializable]
public class Gun
{
    public GameObject GunObject;
    public GameObject[] Muzzle;
    public GameObject Bullet;
    public float Interval;
    public int Damage;
    public float BulletSpeed;
    public float Spread;
    /// <summary>
    /// A float: the burst loops run while the counter is below it, so 1.5 fires two.
    /// </summary>
    public float Burst;

    public bool CanShoot = true;
}

public class ShootingScript : NetworkBehaviour
{
    public Gun[] Guns;
    public int SelGun;
    void Start()
    {
        
    }

    void Update()
    {
        if(!isLocalPlayer)
        {
            return;
        }
        if(Input.GetMouseButtonDown(0))
        {
            CmdFire();
        }
        if (Input.GetKeyDown(KeyCode.O))
        {
            // O selects gun 1, P gun 0.
            CmdChangeGun(1);
        }
        if (Input.GetKeyDown(KeyCode.P))
        {
            CmdChangeGun(0);
        }
    }



    [Command]
    void CmdFire()
    {
        // CanShoot lives on the server's copy and is kept per gun, so switching guns does not
        // clear another gun's wait.
        if (Guns[SelGun].CanShoot)
        {
            
            for (int i = 0; i < Guns[SelGun].Muzzle.Length; i++)
            {

                // Fires Muzzle.Length times Burst bullets, each given this player as Shooter so it
                // cannot hit itself.
                for (int l = 0; l < Guns[SelGun].Burst; l++)
                {
                    var bullet = Instantiate(
                    Guns[SelGun].Bullet,
                    Guns[SelGun].Muzzle[i].transform.position,
                    Guns[SelGun].Muzzle[i].transform.rotation);
                    BulletScript bulletScript = bullet.GetComponent<BulletScript>();
                    bulletScript.Shooter = gameObject;
                    bulletScript.DamageAmount = Guns[SelGun].Damage;
                    bulletScript.force = Guns[SelGun].BulletSpeed;

                    var differenceX = Random.Range(-Guns[SelGun].Spread, Guns[SelGun].Spread);
                    var differenceY = Random.Range(0, Guns[SelGun].Spread);
                    var differenceZ = Random.Range(-Guns[SelGun].Spread, Guns[SelGun].Spread);

                    bullet.transform.Rotate(differenceX, differenceY, differenceZ);

                    NetworkServer.Spawn(bullet);
                }
            }
            StartCoroutine(FireRate(SelGun));
            RpcOnFire();
        }
    }

    
    [Command]
    void CmdChangeGun(int gun)
    {
        if (gun < 0 || gun >= Guns.Length)
        {
            return;
        }
        // A server with no local client runs no client RPC, so it selects the gun here.
        if (isServerOnly)
        {
            SelGun = gun;
        }
        RpcChangeGun(gun);
    }

    [ClientRpc]
    void RpcChangeGun(int gun)
    {
        // Hides the previously selected model before showing the new one.
        Guns[SelGun].GunObject.SetActive(false);
        SelGun = gun;
        Guns[SelGun].GunObject.SetActive(true);
    }

    IEnumerator FireRate(int gun)
    {
        Guns[gun].CanShoot = false;
        yield return new WaitForSeconds(Guns[gun].Interval);
        Guns[gun].CanShoot = true;
    }

    [ClientRpc]
    void RpcOnFire()
    {

    }
}
