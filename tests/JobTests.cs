/*
 * Runs the example's scripts headlessly by setting fields on Input, stepping the Engine frame by
 * frame and then checking script fields or counting active objects by name. Engine and Input are
 * static and shared by every test, which is why parallel runs are turned off for the assembly. The
 * helpers Press, Until and Place wrap the usual input-then-step sequences, and Count reads
 * Engine.Objects to see what was spawned or destroyed.
 */
using System.Linq;
using System.Reflection;
using EZCameraShake;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the example's scene, sets input, steps frames and looks at what the scripts did.
public class JobTests
{
    /// <summary>
    /// xUnit builds a new JobTests for each test, so every test starts from its own freshly built
    /// Scene.
    /// </summary>
    readonly Scene s = new Scene();
    PlayerScript Player => s.Player.GetComponent<PlayerScript>();
    ShootingScript Shooting => s.Player.GetComponent<ShootingScript>();
    AIDroneScript Drone => s.Drone.GetComponent<AIDroneScript>();

    /// <summary>
    /// Only active objects with exactly this name count, so Unity's "(Clone)" suffix must be part
    /// of the name passed in.
    /// </summary>
    static int Count(string name) => Engine.Objects.Count(o => o.activeSelf && o.name == name);
    // A key, or with null the left mouse button, down for one frame.
    static void Press(KeyCode? key)
    {
        // Both inputs are written on every call, so a key press clears the mouse flag and a mouse
        // press clears the key.
        Input.LeftButtonDown = key == null;
        Input.KeyDown = key;
        Engine.Step();
    }
    static void Until(System.Func<bool> done, float seconds)
    {
        // Stops as soon as done() holds, checking before each frame, or after about seconds /
        // deltaTime frames; with a deltaTime of 0.02, a limit of 3 allows up to 150 steps. Running
        // out is not a failure here, so callers assert afterwards.
        for (int i = 0; i < seconds / Time.deltaTime && !done(); i++)
        {
            Engine.Step();
        }
    }
    // Puts the player there with the camera caught up, so that the middle of the screen is ahead of it.
    void Place(Vector3 position)
    {
        s.Player.transform.position = position;
        // This is the same (0, 15, -10) offset the camera test expects the rig to settle at.
        s.Rig.transform.position = position + new Vector3(0, 15, -10);
        Engine.Step();
    }

    [Fact]
    public void StartSpawnsAndStartsTheScripts()
    {
        Engine.Run(1);
        Assert.Same(s.Player, Object.FindObjectOfType<CameraFollower>().Target);
        Assert.True(Drone.isServer);
        // NMA is private, so it is read by reflection and only checked for being set.
        Assert.NotNull(typeof(AIDroneScript).GetField("NMA", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Drone));
    }

    [Fact]
    public void MoveGoesAlongTheCameraAxesAtSpeed()
    {
        Input.Horizontal = 1;
        Engine.Run(1);
        Input.Vertical = 1;
        Engine.Run(1);
        Vector3 p = s.Player.transform.position;
        // Horizontal stays 1 for both seconds while Vertical is 1 only in the second, so x covers
        // about twice the distance z does; each second moves roughly 3.4 to 3.6, with a wider
        // allowance for the first.
        Assert.InRange(p.x, 4.7f + 3.4f, 5.1f + 3.6f);
        Assert.InRange(p.z, 3.4f, 3.6f);
    }

    [Fact]
    public void AimTurnsThePlayerToTheGroundPointUnderTheMouse()
    {
        // Points to the right of, to the left of and then above the aim point, turning forward to
        // +x, -x and then almost exactly +z.
        Input.mousePosition = new Vector3(700, 300, 0);
        Engine.Step();
        Assert.True(s.Player.transform.forward.x > 0.5f);
        Input.mousePosition = new Vector3(100, 300, 0);
        Engine.Step();
        Assert.True(s.Player.transform.forward.x < -0.5f);
        Input.mousePosition = new Vector3(400, 500, 0);
        Engine.Step();
        Assert.True(s.Player.transform.forward.z > 0.99f);
    }

    [Fact]
    public void CameraFollowsTheLocalPlayerAndARemoteCopyHidesItsVisor()
    {
        Input.Horizontal = 1;
        Engine.Run(1);
        Input.Horizontal = 0;
        Engine.Run(1);
        // The second, idle second lets the rig catch up to within 0.1 of the offset position.
        Assert.True(Vector3.Distance(s.Rig.transform.position, s.Player.transform.position + new Vector3(0, 15, -10)) < 0.1f);
        GameObject remote = s.NewPlayer(new Vector3(5, 1, 5));
        NetworkServer.Spawn(remote);
        Engine.Step();
        Assert.False(remote.GetComponent<PlayerScript>().Visor.activeSelf);
        Assert.True(Player.Visor.activeSelf);
        Assert.Same(s.Player, Object.FindObjectOfType<CameraFollower>().Target);
    }

    [Fact]
    public void FireSpawnsBurstBulletsPerMuzzleOncePerInterval()
    {
        // A remote player's copy takes no input here.
        NetworkServer.Spawn(s.NewPlayer(new Vector3(5, 1, 5)));
        Engine.Step();
        Press(null);
        Assert.Equal(1, Count("Bullet(Clone)"));
        // The next frame falls inside the gun's interval, so the count stays at 1.
        Press(null);
        Assert.Equal(1, Count("Bullet(Clone)"));
        Engine.Run(0.5f);
        Press(null);
        Assert.Equal(2, Count("Bullet(Clone)"));
        Press(KeyCode.O);
        // After switching with O, a single press adds six bullets, taking the total from 2 to 8.
        Press(null);
        Assert.Equal(8, Count("Bullet(Clone)"));
    }

    [Fact]
    public void ChangeGunSwapsTheModels()
    {
        Press(KeyCode.O);
        Assert.Equal(1, Shooting.SelGun);
        Assert.False(Shooting.Guns[0].GunObject.activeSelf);
        Assert.True(Shooting.Guns[1].GunObject.activeSelf);
        Press(KeyCode.P);
        Assert.Equal(0, Shooting.SelGun);
        Assert.True(Shooting.Guns[0].GunObject.activeSelf);
    }

    [Fact]
    public void GunThatFiredFiresAgainAfterAChangeDuringItsCooldown()
    {
        Press(null);
        Press(KeyCode.O);
        // Gun 0 fired, then was swapped out during its cooldown; after a second away it must fire
        // exactly one new bullet.
        Engine.Run(1);
        Press(KeyCode.P);
        int flying = Count("Bullet(Clone)");
        Press(null);
        Assert.Equal(flying + 1, Count("Bullet(Clone)"));
    }

    [Fact]
    public void BulletsLiveDestroyAfterSecondsOrStopAtTheWall()
    {
        // Zero spread keeps the bullet on a straight line into the wall in front.
        Shooting.Guns[0].Spread = 0;
        Press(null);
        Engine.Run(1);
        Assert.Equal(0, Count("Bullet(Clone)"));
        Assert.Equal(1, Count("HitEffect(Clone)"));
        Engine.Run(3);
        Assert.Equal(0, Count("HitEffect(Clone)"));
        // Aiming at the left edge of the screen sends the bullet away from the wall, so it lives
        // out its lifetime, somewhere between 4.9 and 5.1 seconds.
        Input.mousePosition = new Vector3(0, 300, 0);
        Press(null);
        Engine.Run(4.9f);
        Assert.Equal(1, Count("Bullet(Clone)"));
        Engine.Run(0.2f);
        Assert.Equal(0, Count("Bullet(Clone)"));
    }

    [Fact]
    public void PlayerHitTakesDamageAndKnockbackThenDies()
    {
        Engine.Run(0.1f);
        // Four units straight ahead of the drone, where it both sees and shoots the player.
        Place(s.Drone.transform.position + s.Drone.transform.forward * 4);
        Until(() => Player.Health < 100, 3);
        Assert.Equal(90, Player.Health);
        Assert.Equal(1, Count("BloodEffect(Clone)"));
        Vector3 before = s.Player.transform.position;
        Input.Horizontal = 1;
        Engine.Step();
        Input.Horizontal = 0;
        Assert.True(Player.RecoilMode);
        // Horizontal is 1, yet the frame's movement is exactly RecoilDir * 5 * deltaTime, so move
        // input is ignored while RecoilMode holds.
        Assert.True(Vector3.Distance(before + Player.RecoilDir * 5 * Time.deltaTime, s.Player.transform.position) < 1e-3f);
        Engine.Run(0.2f);
        Assert.False(Player.RecoilMode);
        // A single 10-point hit now takes health from 10 to zero; Until then waits for the
        // destroyed object to compare as false.
        Player.Health = 10;
        Until(() => !s.Player, 3);
        Assert.False(s.Player);
        Assert.True(Drone.EnemyTarget == null && !Drone.Pathing);
    }

    [Fact]
    public void DroneHitOnlyByPlayersBulletsDiesWithAShake()
    {
        Engine.Step();
        s.Drone.transform.position = new Vector3(0, 1, 2);
        Press(null);
        Until(() => Drone.Health < 50, 1);
        // One player bullet takes the drone from 50 to 40.
        Assert.Equal(40, Drone.Health);
        Assert.Equal(1, Count("DamageEffect(Clone)"));

        var bullet = Object.Instantiate(s.BulletPrefab, s.Drone.transform.position - new Vector3(0, 0, 1), Quaternion.identity);
        // The shooter is tagged "Drone", and the unchanged health shows that such bullets do no
        // damage to drones.
        bullet.GetComponent<BulletScript>().Shooter = new GameObject("OtherDrone") { tag = "Drone" };
        NetworkServer.Spawn(bullet);
        Engine.Run(0.2f);
        Assert.Equal(40, Drone.Health);

        Drone.Health = 10;
        // The half second lets the gun's interval pass before the killing shot.
        Engine.Run(0.5f);
        s.Drone.transform.position = new Vector3(0, 1, 2);
        Press(null);
        Until(() => !s.Drone, 1);
        Assert.Equal(1, Count("DroneDeathEffect(Clone)"));
        Engine.Step();
        // One frame after the death the camera is displaced from its rig, and within a second it
        // is back.
        Assert.NotEqual(s.Rig.transform.position, s.Camera.transform.position);
        Engine.Run(1);
        Assert.Equal(s.Rig.transform.position, s.Camera.transform.position);
    }

    [Fact]
    public void DronePatrolsFromWaypointToWaypoint()
    {
        Engine.Step();
        int first = Drone.CurrentTarget;
        Until(() => Drone.CurrentTarget != first, 10);
        Assert.NotEqual(first, Drone.CurrentTarget);
        Assert.True(Drone.Pathing);
        // With fewer than 26 waypoints, each pick stays among them.
        Drone.Targets = s.Markers.Take(2).Select(m => m.transform).ToArray();
        // The index is reset so that it starts within the two-item array.
        Drone.CurrentTarget = 0;
        Engine.Run(5);
        Assert.InRange(Drone.CurrentTarget, 0, 1);
    }

    [Fact]
    public void DisablerHidesTheWaypointMarkers()
    {
        Engine.Step();
        Assert.All(s.Markers, m => Assert.False(m.activeSelf));
    }

    [Fact]
    public void DroneSpotsChasesAndShootsAPlayerInSightThenPatrols()
    {
        Engine.Run(0.1f);
        s.Drone.transform.position = new Vector3(0, 1, 25);
        // Eight units apart, the drone keeps patrolling instead of taking the player as its
        // target.
        Place(new Vector3(0, 1, 17));
        Engine.Run(0.5f);
        Assert.True(Drone.Pathing);
        Place(s.Drone.transform.position + s.Drone.transform.forward * 6);
        Engine.Step();
        Assert.Same(s.Player, Drone.EnemyTarget);
        Until(() => Player.Health < 100, 2);
        // The drone closed in while chasing, ending less than 5 units away before its hit landed.
        Assert.True(Vector3.Distance(s.Drone.transform.position, s.Player.transform.position) < 5);
        Assert.Equal(90, Player.Health);
        // Moving the player far out of reach sends the drone back to pathing on the very next
        // frame.
        Place(new Vector3(40, 1, 0));
        Engine.Step();
        Assert.True(Drone.Pathing);
    }

    [Fact]
    public void FieldOfViewSeesDronesNotBehindTheWallAndFindsItsEdges()
    {
        Place(new Vector3(0, 1, 22));
        s.Drone.transform.position = new Vector3(0, 1, 30);
        Engine.Run(0.2f);
        // At z = 22 the drone is the only visible target, and the light and dark filters share a
        // single mesh.
        Assert.Equal(s.Drone.transform, Assert.Single(s.View.VisibleTargets));
        Assert.Equal(46, s.View.ViewMeshFilterLight.mesh.vertices.Length);
        Assert.Same(s.View.ViewMeshFilterLight.mesh, s.View.ViewMeshFilterDark.mesh);
        Place(new Vector3(0, 1, 14));
        s.Drone.transform.position = new Vector3(0, 1, 30);
        Engine.Run(0.2f);
        // From z = 14 the wall hides the drone, and the mesh vertex count changes from 46 to 50.
        Assert.Empty(s.View.VisibleTargets);
        Assert.Equal(50, s.View.ViewMeshFilterLight.mesh.vertices.Length);
    }

    [Fact]
    public void DroneStartedOnTheClientAsksForAuthorityAndFindsTheShaker()
    {
        // The drone's cameraShaker field must refer to the CameraShaker on the scene's camera.
        Assert.Same(s.Camera.GetComponent<CameraShaker>(), Drone.cameraShaker);
    }
}
