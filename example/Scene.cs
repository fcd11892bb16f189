// The host's part: builds in code the scene that the Unity editor would hold, and spawns the local
// player and the drone as Mirror's network manager would, before the first frame.
using EZCameraShake;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class Scene
{
    /// <summary>
    /// Layer numbers. Masks are built from them as 1 &lt;&lt; layer, for example 1 &lt;&lt;
    /// DroneLayer = 2048, and Physics checks bit `layer` of a mask.
    /// </summary>
    public const int Ground = 8, Obstacle = 9, PlayerLayer = 10, DroneLayer = 11;

    public readonly GameObject Rig, Camera, BulletPrefab, Player, Drone;
    public readonly FieldOfView View;
    /// <summary>
    /// One waypoint for each slot, placed on a circle around the drone's start by NewDrone.
    /// </summary>
    public readonly GameObject[] Markers = new GameObject[26];

    public Scene()
    {
        // Clears the engine's object list, routines, contacts and clock first, so a new Scene
        // starts at t = 0. Every GameObject made below registers itself in Engine.Objects.
        Engine.Reset();
        // The ground's top face is at y = 0 (centre -0.5, height 1), and it spans -50 to 50 in x
        // and z.
        Box("Ground", Ground, new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        // Spans z 19.5 to 20.5, between the player at z = 0 and the drone at z = 30. It is on the
        // Obstacle layer, which is the FieldOfView's ObstacleMask.
        Box("Wall", Obstacle, new Vector3(0, 1.5f, 20), new Vector3(6, 3, 1));

        Rig = new GameObject("CameraRig");
        CameraFollower follower = Rig.AddComponent<CameraFollower>();
        follower.Offset = new Vector3(0, 15, -10);
        follower.Speed = 5;
        // Starts at (0, 16, -10), the player's start plus the offset, so the rig begins where it
        // would follow from.
        Rig.transform.position = new Vector3(0, 1, 0) + follower.Offset;
        Camera = Child(Rig, "Camera", Vector3.zero);
        // Camera.main finds a camera only by this tag.
        Camera.tag = "MainCamera";
        // Tilts the view down 55 degrees. From 15 up and 10 back, the player lies about atan(15 /
        // 10) ≈ 56 degrees below level.
        Camera.transform.rotation = Quaternion.Euler(55, 0, 0);
        Camera.AddComponent<Camera>();
        Camera.AddComponent<CameraShaker>();

        BulletPrefab = Prefab("Bullet");
        // A trigger sphere, because Physics.Simulate reports only pairs with one trigger and one
        // solid collider, so it meets the players' and the drone's solid spheres.
        SphereCollider bulletCollider = BulletPrefab.AddComponent<SphereCollider>();
        bulletCollider.radius = 0.1f;
        bulletCollider.isTrigger = true;
        BulletPrefab.AddComponent<NetworkIdentity>();
        BulletScript bullet = BulletPrefab.AddComponent<BulletScript>();
        // Points at the prefab's Rigidbody. Instantiate rewires this field to the copy's own
        // Rigidbody.
        bullet.rigidBody = BulletPrefab.AddComponent<Rigidbody>();
        bullet.HitEffect = Prefab("HitEffect");
        bullet.RecoilPower = 5;
        bullet.RecoilTime = 0.2f;

        // The player must exist before the search below, because its FieldOfView is the only one
        // in the scene and FindObjectOfType returns the first active match.
        Player = NewPlayer(new Vector3(0, 1, 0));
        View = Object.FindObjectOfType<FieldOfView>();
        Drone = NewDrone(new Vector3(0, 1, 30));

        // With a connection, the player gets isLocalPlayer and netId 1. The drone is spawned
        // without an owner, so it gets netId 2 and isLocalPlayer false. Each then runs
        // OnStartServer and then OnStartClient.
        NetworkServer.AddPlayerForConnection(new NetworkConnectionToClient(), Player);
        NetworkServer.Spawn(Drone);
        // The screen centre, where the stub camera's ray runs straight along the camera's forward.
        Input.mousePosition = new Vector3(400, 300, 0);
    }

    // A player with its two guns and its field of view, not yet spawned.
    public GameObject NewPlayer(Vector3 position)
    {
        GameObject player = Body("Player", PlayerLayer, position);
        PlayerScript script = player.AddComponent<PlayerScript>();
        script.Speed = 5;
        script.rb = player.AddComponent<Rigidbody>();
        // 1 << 8 = 256, so this mask holds only the ground.
        script.HitLayer = 1 << Ground;
        // The player is not yet rotated, so the local offset is also the world offset: (0, 1.3,
        // 0.3).
        script.Visor = Child(player, "Visor", new Vector3(0, 0.3f, 0.3f));
        script.BloodEffect = Prefab("BloodEffect");
        script.DeathEffect = Prefab("PlayerDeathEffect");
        // The NetworkIdentity that Body added.
        script.NI = player.GetComponent<NetworkIdentity>();

        ShootingScript shooting = player.AddComponent<ShootingScript>();
        // Arguments are damage, interval, burst and then one muzzle offset per muzzle. The Pistol
        // has one muzzle and the Shotgun has two, at x = -0.3 and x = 0.3.
        shooting.Guns = new[]
        {
            NewGun(player, "Pistol", 10, 0.5f, 1, new Vector3(0, 0, 0.8f)),
            NewGun(player, "Shotgun", 5, 1, 3, new Vector3(-0.3f, 0, 0.8f), new Vector3(0.3f, 0, 0.8f)),
        };
        // The Shotgun's object starts hidden, and the Pistol's object, at index 0, stays active.
        shooting.Guns[1].GunObject.SetActive(false);

        GameObject view = Child(player, "FieldOfView", Vector3.zero);
        FieldOfView fov = view.AddComponent<FieldOfView>();
        fov.viewRadius = 20;
        fov.viewAngle = 90;
        fov.meshResolution = 0.5f;
        fov.EdgeResolveItterations = 4;
        fov.EdgeDistanceThreshold = 0.5f;
        // Only the drone is a target, and only the Obstacle layer blocks sight, so the ground and
        // the player never block it.
        fov.TargetMask = 1 << DroneLayer;
        fov.ObstacleMask = 1 << Obstacle;
        // The light and dark filters start with no mesh, so the status line shows 0 points until
        // one is assigned.
        fov.ViewMeshFilterLight = Child(view, "Light", Vector3.zero).AddComponent<MeshFilter>();
        fov.ViewMeshFilterDark = Child(view, "Dark", Vector3.zero).AddComponent<MeshFilter>();
        return player;
    }

    GameObject NewDrone(Vector3 position)
    {
        GameObject drone = Body("Drone", DroneLayer, position);
        NavMeshAgent agent = drone.AddComponent<NavMeshAgent>();
        // Moves 3 units per second, which is 0.06 per 0.02 s frame, and stops 2 short of its
        // destination.
        agent.speed = 3;
        agent.stoppingDistance = 2;
        AIDroneScript script = drone.AddComponent<AIDroneScript>();
        script.Pathing = true;
        script.ReachDistance = 3.1f;
        script.DetectRange = 10;
        script.TargetMask = 1 << PlayerLayer;
        script.Muzzle = Child(drone, "Muzzle", new Vector3(0, 0, 0.6f));
        script.Gun = NewGun(drone, "DroneGun", 10, 1, 1, new Vector3(0, 0, 0.8f));
        script.NI = drone.GetComponent<NetworkIdentity>();
        script.Health = 50;
        script.DeathEffect = Prefab("DroneDeathEffect");
        script.DamageEffect = Prefab("DamageEffect");
        // One Target for each marker, in the same order.
        script.Targets = new Transform[Markers.Length];
        for (int i = 0; i < Markers.Length; i++)
        {
            // Steps of 360 / 26 ≈ 13.8 degrees. i = 0 gives (0, 0, 35) and i = 13 gives 180
            // degrees, which is (0, 0, 25).
            float angle = 360f / Markers.Length * i * Mathf.Deg2Rad;
            Markers[i] = new GameObject("Waypoint" + i);
            // A circle of radius 5 around the drone's start (0, 30) in x and z, at ground height y
            // = 0.
            Markers[i].transform.position = new Vector3(5 * Mathf.Sin(angle), 0, 30 + 5 * Mathf.Cos(angle));
            Markers[i].AddComponent<Disabler>();
            script.Targets[i] = Markers[i].transform;
        }
        return drone;
    }

    Gun NewGun(GameObject owner, string name, int damage, float interval, float burst, params Vector3[] muzzles)
    {
        // BulletSpeed 20 and Spread 2 are the same for every gun. Only damage, interval, burst and
        // the muzzles vary.
        var gun = new Gun { GunObject = Child(owner, name, new Vector3(0, 0, 0.4f)), Bullet = BulletPrefab, Interval = interval,
            Damage = damage, BulletSpeed = 20, Spread = 2, Burst = burst, Muzzle = new GameObject[muzzles.Length] };
        for (int i = 0; i < muzzles.Length; i++)
        {
            // Muzzles are children of the owner, not of GunObject, so hiding a gun's object does
            // not deactivate its muzzles.
            gun.Muzzle[i] = Child(owner, name + "Muzzle" + i, muzzles[i]);
        }
        return gun;
    }

    static GameObject Body(string tag, int layer, Vector3 position)
    {
        // The name and the tag are both the given word, for example "Player" or "Drone".
        var body = new GameObject(tag) { tag = tag, layer = layer };
        body.transform.position = position;
        // A solid sphere of the default radius 0.5, which bullets and ray casts meet.
        body.AddComponent<SphereCollider>();
        // Required, because NetworkServer.Start and the scripts' NI fields read this component.
        body.AddComponent<NetworkIdentity>();
        return body;
    }

    static GameObject Box(string name, int layer, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name) { layer = layer };
        box.transform.position = position;
        // A static box with no Rigidbody and no NetworkIdentity, so it is never moved or spawned.
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        // Attaching first lets the next line's world position be stored relative to the parent.
        child.transform.parent = parent.transform;
        // The offset is turned by the parent's rotation. For a parent at (0, 1, 0) with no
        // rotation, the offset (0, 0.3, 0.3) gives (0, 1.3, 0.3).
        child.transform.position = parent.transform.position + parent.transform.rotation * localPosition;
        return child;
    }

    // An inactive object kept out of play; the effects are empty placeholders, as there is no art.
    static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        // Inactive, so Engine.Active skips it: it gets no Start or Update, no contacts, and is not
        // counted in the status line.
        prefab.SetActive(false);
        return prefab;
    }
}
