/*
 * A networked player controller: the owning client reads input, drives its rigidbody, aims, throws
 * cupcakes, and picks up and uses bonuses, while the copies on other clients mainly mirror sounds,
 * animation state and spawns sent by RPC. Per-frame control runs through two delegates that Update
 * and FixedUpdate call only on the owner; ActivatePlayer swaps them between EmptyVoid and the real
 * handlers. Most actions run locally first and are then sent through a ServerRpc that fans out to
 * a ClientRpc. Saturation rises on server-detected cupcake hits and decays over time, and reaching
 * 100 puffs the player up. Public state methods called from outside the class then move the player
 * through the puff, deflate and flatten states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public partial class PlayerCtrl : NetworkBehaviour
{
    /// <summary>
    /// Signature shared by the per-frame handlers, so a handler can be swapped by assignment
    /// instead of being checked against a flag every frame.
    /// </summary>
    private delegate void PlayerControl();
    /// <summary>
    /// Aiming handler; RotationAndThrow ignores the returned vector and relies only on the rotation
    /// each handler sets.
    /// </summary>
    private delegate Vector3 TargetingBy();

    /// <summary>
    /// Clop, Roll and Slide are switched on and off through mute rather than Play/Stop, so they are
    /// only heard if they are already playing.
    /// </summary>
    [SerializeField]
    private AudioSource Clop, Roll, Slide, Throw, ItemPicked, PanPicked, BlowingUp, DeflateDown, Hited, Flatten, Music;
    /// <summary>
    /// ChibiFull and PuffedFull are the two bodies swapped by the puff and deflate methods;
    /// Flickering blinks ChibiFull.
    /// </summary>
    [SerializeField]
    private GameObject Cupcake, ChibiFull, PuffedFull;
    /// <summary>
    /// Indexed by (int)Bonus in ThrowItem, so element 0 must be the CupcakePan projectile and
    /// element 1 the Carrot; only those two are ever thrown.
    /// </summary>
    [SerializeField]
    private List<GameObject> Bonuses = new List<GameObject>();

    /// <summary>
    /// MoveSpeed is the force added each physics step; ReducingSpeed scales it and is reset to 1 in
    /// Deflated.
    /// </summary>
    private float MoveSpeed = 130f, ReducingSpeed = 1f;
    /// <summary>
    /// Only the owning client may write this, which is why server-side hits reach it through
    /// SaturationChangeClientRpc sent to the owner.
    /// </summary>
    private NetworkVariable<int> Saturation = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Ammo count, kept only on the owner; it starts at 30, is reset to 30 on deactivation, and
    /// CupcakesChange caps it at 100.
    /// </summary>
    private int Cupcakes = 30;
    private bool isPuffed, isInvincible;

    /// <summary>
    /// Values 0 to 7 double as the UI slot passed to SetBonusActive and, for Pillows through
    /// Parasprite, as the obstacle ID sent to ObstacleManager; None (-1) marks an empty slot.
    /// </summary>
    public enum Bonus
    {
        None = -1,
        CupcakePan,
        Carrot,
        Pillows,
        SneezingPowder,
        Soap,
        Turret,
        Portal,
        Parasprite
    }

    /// <summary>
    /// Stays 0 until registration assigns it; it is written into thrown cupcake names so hits can
    /// be credited to the thrower.
    /// </summary>
    private int PlayerID;
    /// <summary>
    /// A single slot; picking up a different bonus overwrites whatever was held.
    /// </summary>
    private Bonus TakenBonus = Bonus.None;

    private CakePartyManager cakePartyManager;
    private ObstacleManager obstacleManager;
    private UICtrl PlayerUI;

    private Rigidbody rig;
    /// <summary>
    /// The camera sits 25 units up and 25 behind the player; CameraFollowing shortens this when
    /// scenery is in the way.
    /// </summary>
    private Vector3 CameraOffset = new Vector3(0, 25, -25);
    private Animator anim;
    /// <summary>
    /// ReadyToThrow is cleared for 0.2 s by CoolDownToThrow. BonusPicked is set when a bonus is
    /// grabbed with the right button held, so releasing that same press does not fire it at once.
    /// </summary>
    private bool ReadyToThrow = true, BonusPicked;
    private NetworkObject net;
    private Transform CameraTransform;

    /// <summary>
    /// Synced so that every copy can choose footstep sounds, and so other players' trigger checks
    /// can tell whether this player is rolling.
    /// </summary>
    private NetworkVariable<bool> isMoving = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private bool hasHat;

    /// <summary>
    /// Chosen each frame by SwitchControllers, depending on whether the stick or the mouse moved
    /// last.
    /// </summary>
    private TargetingBy Targeting;
    private PlayerControl PlayerControlMovement, PlayerControlRotationAndThrow;

    #region Gamemode functions
    public override void OnNetworkSpawn()
    {
        PreparePlayer();
    }
    /// <summary>
    /// Every copy caches its components and managers, but only the owner gets the Animator, UI,
    /// camera and input delegates; code that touches anim, PlayerUI or CameraTransform must
    /// therefore run only on the owning client.
    /// </summary>
    private void PreparePlayer()
    {
        net = GetComponent<NetworkObject>();
        rig = GetComponent<Rigidbody>();

        cakePartyManager = FindObjectOfType<CakePartyManager>();
        obstacleManager = FindObjectOfType<ObstacleManager>();

        if (IsOwner)
        {
            // On the owner the sphere collider is made solid, while copies of this player on other
            // clients keep it as set on the prefab.
            GetComponent<SphereCollider>().isTrigger = false;
            cakePartyManager.SetPlayerOwner(this);

            CameraTransform = Camera.main.transform;

            PlayerUI = FindObjectOfType<UICtrl>();
            anim = GetComponent<Animator>();
            // Only the owner simulates this body; on other clients the rigidbody stays as the
            // prefab configures it.
            rig.isKinematic = false;

            // Both control delegates stay as no-ops until ActivatePlayer runs, so the player
            // cannot act before the round starts.
            Targeting = TargetingByMouse;
            PlayerControlMovement = EmptyVoid;
            PlayerControlRotationAndThrow = EmptyVoid;



            // The name passed to registration is read from the first child of the NetworkManager
            // object.
            string RandomName = NetworkManager.Singleton.transform.GetChild(0).name;
            RegistPlayerServerRpc(net, RandomName);
        }
    }
    /// <summary>
    /// The owner applies movement first; then every copy picks its footstep sound from the synced
    /// isMoving flag: Clop while walking, Roll while puffed, and both muted while still.
    /// </summary>
    private void FixedUpdate()
    {
        if (IsOwner)
        {
            PlayerControlMovement();
        }        

        if (isMoving.Value == true)
        {
            if (isPuffed == false)
            {
                Roll.mute = true;
                Clop.mute = false;
            }
            else
            {
                Clop.mute = true;
                Roll.mute = false;
            }
        }
        else
        {
            Roll.mute = true;
            Clop.mute = true;
        }
    }
    private void Update()
    {
        if (IsOwner)
        {
            PlayerControlRotationAndThrow();
        }
    }
    /// <summary>
    /// Passing true resets the player for a new round. The coroutine is started and stopped by its
    /// string name, because in Unity a coroutine started by name can only be stopped by that name.
    /// </summary>
    public void ActivatePlayer(bool Deactivate = false)
    {
        if (Deactivate == false)
        {
            Music.Play();

            PlayerControlMovement = Movement;
            PlayerControlRotationAndThrow = RotationAndThrow;
            StartCoroutine("DecreaseSaturation");
        }
        else
        {
            PlayerControlMovement = EmptyVoid;
            PlayerControlRotationAndThrow = EmptyVoid;
            StopCoroutine("DecreaseSaturation");

            hasHat = false;
            Clop.mute = true;
            Roll.mute = true;
            Slide.mute = true;

            // isMoving and Saturation are owner-write network variables, so the reset branch has
            // to run on the owning client.
            isMoving.Value = false;
            Cupcakes = 30;
            Saturation.Value = 0;

            PlayerUI.SetCupcakes(Cupcakes);
            PlayerUI.SetSaturation(Saturation.Value);

            TakenBonus = Bonus.None;
            PlayerUI.ResetBonuses();

            Music.Stop();
        }
    }
    //Делегат
    private void EmptyVoid()
    {
        // Does nothing; it fills both control delegates while the player is inactive so Update and
        // FixedUpdate can call them without null checks.
        return;
    }

    public bool isPlayerMoving()
    {
        // Reads the synced value, so it is valid on any client, not just the owner.
        return isMoving.Value;
    }
    public int GetPlayerID()
    {
        return PlayerID;
    }
    public bool isPlayerPuffed()
    {
        return isPuffed;
    }

    /// <summary>
    /// Only the owner moves the body, because only its rigidbody is simulated.
    /// </summary>
    public void TeleportPlayer(Vector3 Position)
    {
        if (IsOwner)
        {
            transform.position = Position;
        }
    }
    #endregion

    #region Player actions
    /// <summary>
    /// A right-stick push beyond 0.1 switches aiming to the joystick, and otherwise mouse movement
    /// beyond 0.1 switches it back. If neither moves, the current mode is kept, so a resting stick
    /// does not hand control back to an idle mouse.
    /// </summary>
    private void SwitchControllers()
    {
        Vector2 RJoystick = new Vector2(Input.GetAxis("RHorizontal"), Input.GetAxis("RVertical"));

        if (RJoystick.magnitude > 0.1f)
        {
            Targeting = TargetingByJoystick;
        }
        else
        {
            Vector2 MousePos = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));

            if (MousePos.magnitude > 0.1f)
            {
                Targeting = TargetingByMouse;
            }
        }
    }
    /// <summary>
    /// All aiming, throwing and bonus input is ignored while Saturation is 100 (puffed). A throw
    /// needs ammo, a finished cooldown and the player not being flattened.
    /// </summary>
    private void RotationAndThrow()
    {
        if (Saturation.Value < 100)
        {
            Targeting();

            SwitchControllers();

            if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("Fire1"))
            {
                if (Cupcakes > 0)
                    if (ReadyToThrow == true && isInvincible == false)
                    {
                        ThrowItem();
                    }
            }
            if (Input.GetMouseButtonUp(1) || Input.GetButtonUp("Fire2"))
            {

                // A bonus picked up during this press is not used on its release; BonusPicked is
                // cleared after every release, so the next release uses it.
                if (TakenBonus != Bonus.None && BonusPicked == false)
                {
                    //Бонус использован             
                    UseBonus();
                }

                BonusPicked = false;
            }
        }
    }

    /// <summary>
    /// Pan and Carrot are thrown as projectiles. The other bonuses spawn an obstacle locally, using
    /// the enum value as the obstacle ID, and ask the server to replicate it on other clients. The
    /// slot is emptied afterwards in every case.
    /// </summary>
    private void UseBonus()
    {
        switch (TakenBonus)
        {                       
            case Bonus.CupcakePan:
                //Куда бросить
                ThrowItem(Bonus.CupcakePan);
                break;
            case Bonus.Carrot:
                //Куда бросить
                ThrowItem(Bonus.Carrot);
                break;
            case Bonus.Pillows:
                // TransformDirection turns the local offset into world space; for example, a
                // player at the origin facing yaw 90 gets pillows at (3, 0, 0).
                Vector3 PillowsPosition = transform.position + transform.TransformDirection(Vector3.forward * 3);
                obstacleManager.SpawnObstacle(2, PillowsPosition, transform.rotation.eulerAngles.y, PlayerID);//Подушка
                RequestToSpawnObstacleServerRpc(2, PillowsPosition, transform.rotation.eulerAngles.y, PlayerID);
                break;
            case Bonus.SneezingPowder:
                Vector3 PowderPosition = transform.position + transform.TransformDirection(Vector3.forward * 5);
                obstacleManager.SpawnObstacle(3, PowderPosition, transform.rotation.eulerAngles.y, PlayerID);//Чиха-порошок
                RequestToSpawnObstacleServerRpc(3, PowderPosition, transform.rotation.eulerAngles.y, PlayerID);
                break;
            case Bonus.Soap:
                Vector3 SoapPosition = transform.position;
                // Soap is placed at the player and passes the player itself: its transform
                // locally, and its NetworkObject over the network so remote clients resolve the
                // same player.
                obstacleManager.SpawnObstacle(4, SoapPosition, transform.rotation.eulerAngles.y, PlayerID, transform);
                RequestToSpawnObstacleServerRpc(4, SoapPosition, transform.rotation.eulerAngles.y, PlayerID, net);
                break;
            case Bonus.Turret:
                Vector3 TurretPosition = transform.position + transform.TransformDirection(Vector3.forward *  6);
                // Turret and portal are spawned with yaw 0 instead of the player's facing.
                obstacleManager.SpawnObstacle(5, TurretPosition, 0, PlayerID);//Торт-пила
                RequestToSpawnObstacleServerRpc(5, TurretPosition, 0, PlayerID);
                break;
            case Bonus.Portal:
                Vector3 PortalPosition = transform.position + transform.TransformDirection(Vector3.forward * 4);
                obstacleManager.SpawnObstacle(6, PortalPosition, 0, PlayerID);//Портал
                RequestToSpawnObstacleServerRpc(6, PortalPosition, 0, PlayerID);
                break;
            case Bonus.Parasprite:
                Vector3 ParaspritePosition = transform.position + transform.TransformDirection(Vector3.forward * 5);
                obstacleManager.SpawnObstacle(7, ParaspritePosition, transform.rotation.eulerAngles.y, PlayerID);//Параспрайт
                RequestToSpawnObstacleServerRpc(7, ParaspritePosition, transform.rotation.eulerAngles.y, PlayerID);
                break;
        }
        TakenBonus = Bonus.None;
        PlayerUI.ResetBonuses();
    }

    #region NetworkRpc BonusSpawn

    /// <summary>
    /// Uses the default ServerRpc ownership rule, so only the owner can call it. A default
    /// reference fails TryGet, which selects the client call that carries no player.
    /// </summary>
    [ServerRpc]
    public void RequestToSpawnObstacleServerRpc(int ObstacleID, Vector3 Position, float YAxis = 0f, int PlayerID=-1, NetworkObjectReference PlayerNetworkObjectReference = default)
    {
        NetworkObject PlayerNetworkObject;

        if (PlayerNetworkObjectReference.TryGet(out PlayerNetworkObject))
        {
            SpawnObstacleClientRpc(ObstacleID, Position, YAxis, PlayerID, PlayerNetworkObject);
        }
        else
        {
            SpawnObstacleClientRpc(ObstacleID, Position, YAxis, PlayerID);
        }
    }
    /// <summary>
    /// The owner skips this because UseBonus already spawned the obstacle on its side; without the
    /// check it would spawn twice.
    /// </summary>
    [ClientRpc]
    private void SpawnObstacleClientRpc(int ObstacleID, Vector3 Position, float YAxis = 0f, int PlayerID = -1, NetworkObjectReference PlayerNetworkObjectReference = default)
    {
        if (IsOwner == false)
        {
            NetworkObject PlayerNetworkObject;

            if (PlayerNetworkObjectReference.TryGet(out PlayerNetworkObject))
            {
                obstacleManager.SpawnObstacle(ObstacleID, Position, YAxis, PlayerID, PlayerNetworkObject.transform);
            }
            else
            {
                obstacleManager.SpawnObstacle(ObstacleID, Position, YAxis, PlayerID);
            }
        }
    }

    #endregion

    /// <summary>
    /// Throws from 2 units ahead of the player and 1 unit up. A ray cast at body height along the
    /// facing, up to ItemBehaviour.ThrowLength, decides whether the item homes on a Player-tagged
    /// target or flies straight. Example: at the origin with yaw 0, Direction is (0,0,1),
    /// ThrowPosition is (0,1,2) and the ray starts at (0,0,2).
    /// </summary>
    private void ThrowItem(Bonus bonus = Bonus.None)
    {
        
        Throw.pitch = Random.Range(1f, 1.5f);
        Throw.Play();

        Vector3 Direction = DirectionByAngle(transform.rotation.eulerAngles.y).normalized;
        

        Vector3 ThrowPosition = transform.position + Direction * 2 + Vector3.up;
        RaycastHit Point;
        if (Physics.Raycast(ThrowPosition + Vector3.down, Direction, out Point, ItemBehaviour.ThrowLength) && Point.collider.tag == "Player")
        {
            ThrowItem(PlayerID, ThrowPosition, Point.transform, bonus);
            // Sends the hit player's NetworkObject so other clients can resolve the same target.
            RequestToThrowItemServerRpc(PlayerID, ThrowPosition, Point.collider.GetComponent<NetworkObject>(), bonus);
           
            // Only plain cupcakes use up ammo; thrown Pan and Carrot bonuses are free.
            if(bonus == Bonus.None)
                CupcakesChange(-1);
        }
        else
        {
            ThrowItem(PlayerID, ThrowPosition, Direction, bonus);
            RequestToThrowItemServerRpc(PlayerID, ThrowPosition, Direction, bonus);


            if (bonus == Bonus.None)
                CupcakesChange(-1);
        }
    }

    //Делегат
    private void Movement()
    {
        // The camera is moved here, in the physics step, so it follows the body at the same rate
        // the forces are applied.
        CameraFollowing();
      
        // Axis input and the raw key checks are added together, then normalized before the force
        // is applied. Holding W with Vertical at 1 gives (0,0,2), which becomes (0,0,1) and a
        // force of 130.
        Vector3 WASDValue = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        
        if (Input.GetKey(KeyCode.W))
            WASDValue += Vector3.forward;
        if (Input.GetKey(KeyCode.S))
            WASDValue += Vector3.back;
        if (Input.GetKey(KeyCode.D))
            WASDValue += Vector3.right;
        if (Input.GetKey(KeyCode.A))
            WASDValue += Vector3.left;

        // With no input the vector is zero and normalizes to zero, so no force is added.
        rig.AddForce(WASDValue.normalized * MoveSpeed  * ReducingSpeed);

        if (WASDValue.magnitude > 0.1f)
        {
            // Above a speed of 20 the slide sound plays and the hoof pitch rises by 0.005 per unit
            // of speed; at speed 40 the pitch is 1.3.
            if (rig.velocity.magnitude > 20)
            {
                Slide.mute = false;             
                Clop.pitch = 1.1f + rig.velocity.magnitude * 0.005f;
            }       
            else
            {
                Slide.mute = true;
                Clop.pitch = 1.1f;
            }
                    

            isMoving.Value = true;
            anim.SetBool("isRun", true);
            // The dot product uses the un-normalized input against the aimed facing. Facing yaw 0
            // while holding only D gives (2,0,0), a dot of 0 and the sideways animation; holding W
            // gives a dot of 2 and a forward run.
            if (Mathf.Abs(Vector3.Dot(DirectionByAngle(transform.rotation.eulerAngles.y), WASDValue)) < 0.75)
            {
                anim.SetBool("isSideways", true);                
            }        
            else
            {
                anim.SetBool("isSideways", false);
            }
        }
        else
        {
            isMoving.Value = false;        
            anim.SetBool("isSideways", false);
            anim.SetBool("isRun", false);
        }
    }

    //Делегат
    private Vector3 TargetingByMouse()
    {
        // Atan2(x, y) on the screen-space vector from the player to the cursor gives a yaw that is
        // 0 with the cursor straight above the player and 90 with it to the right.
        Vector3 TargetVector = Input.mousePosition - Camera.main.WorldToScreenPoint(transform.position);
        float TargetAngle = Mathf.Atan2(TargetVector.x, TargetVector.y) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0, TargetAngle, 0);

        return new Vector3(TargetVector.x, transform.position.y, TargetVector.y).normalized;
    }
    //Делегат
    private Vector3 TargetingByJoystick()
    {
        Vector2 RJoystick = new Vector2(Input.GetAxis("RHorizontal"), Input.GetAxis("RVertical"));
        float TargetAngle;        

        if (RJoystick.magnitude > 0.4f) 
        {
            TargetAngle = Mathf.Atan2(RJoystick.x, RJoystick.y) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0, TargetAngle, 0);
        }
     

        return new Vector3(RJoystick.x, transform.position.y, RJoystick.y);
    }

    #endregion 

    #region NetworkRpc RegistPlayer

    /// <summary>
    /// Repeats the registration done on spawn, using the same name source.
    /// </summary>
    public void ReRegist()
    {
        string RandomName = NetworkManager.Singleton.transform.GetChild(0).name;
        RegistPlayerServerRpc(net, RandomName);
    }

    /// <summary>
    /// Ownership is not required, so any client may call it. A negative code from RegistNewPlayer
    /// despawns the player object; otherwise the server copy stores the ID, which is sent only to
    /// the owning client.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void RegistPlayerServerRpc(NetworkObjectReference PlayerNetworkObjectReference, string Name)
    {
        NetworkObject PlayerNetworkObject;
        PlayerNetworkObjectReference.TryGet(out PlayerNetworkObject);

        int Code = cakePartyManager.RegistNewPlayer(PlayerNetworkObject, Name);
        if (Code < 0)
        {
            PlayerNetworkObject.Despawn();
            return;
        }
        PlayerID = Code;
        SetPlayerIDClientRpc(Code, SpecificClient(PlayerNetworkObject));
    }
    /// <summary>
    /// Targeted at the owner's client, the only copy that has PlayerUI.
    /// </summary>
    [ClientRpc]
    public void SetPlayerIDClientRpc(int ID, ClientRpcParams clientRpcParams)
    {
        PlayerID = ID;
        PlayerUI.SetPlayerOwnerID(ID);
        PlayerUI.ActivateUI();
    }
    #endregion

    #region Music

    public void StopMusic()
    {
        Music.Stop();
    }
    public void MuteMusic()
    {
        // Each call flips the mute state, so two calls restore it.
        Music.mute = !Music.mute;
    }

    #endregion

    #region Saturation and Cupcake changes

    /// <summary>
    /// reset zeroes Saturation and returns before the puff and deflate handling. A drop from
    /// exactly 100 starts the deflate animation and returns before the puff check. Any other change
    /// is clamped to 0..100, and reaching 100 starts the puff: 95 plus 10 gives 100 and puffs, and
    /// 100 minus 100 from a carrot deflates to 0.
    /// </summary>
    private void SaturationChange(int AddValue, bool showvignette=false, bool reset = false)
    {
        if(showvignette == true)
        {

            PlayerUI.ShowVignette();
        }
        if (reset)
        {
            Saturation.Value = 0;
            PlayerUI.SetSaturation(Saturation.Value);
            return;

        }
        if (Saturation.Value == 100 && AddValue < 0)
        {

            anim.SetBool("isDeflate", true);
            if (IsOwner)
            {
                rig.isKinematic = true;
            }
            // isPuffed is not cleared here; Deflated clears it when the deflate finishes.
            Saturation.Value = Mathf.Clamp(Saturation.Value + AddValue, 0, 100);
            PlayerUI.SetSaturation(Saturation.Value);
            return;
        }

        Saturation.Value = Mathf.Clamp(Saturation.Value + AddValue, 0, 100);
        PlayerUI.SetSaturation(Saturation.Value);    
        // A further hit while already at 100 keeps the value at 100 and sets the puff state again.
        if (Saturation.Value == 100)
        {
            anim.SetBool("isPuff", true);
            if (IsOwner)
            {
                rig.isKinematic = true;
            }
            isPuffed = true;
        }
    }
    #region NetworkRpc SaturationChange

    /// <summary>
    /// The server sends this to the owning client, which is the only one allowed to write
    /// Saturation.
    /// </summary>
    [ClientRpc]
    private void SaturationChangeClientRpc(int AddValue, bool showvignette, ClientRpcParams clientRpcParams)
    {
        SaturationChange(AddValue, showvignette);
    }

    #endregion
    public void TakeLoseHat(bool State)
    {
        hasHat = State;
    }
    public bool HasPlayerTheHat()
    {
        return hasHat;
    }
    /// <summary>
    /// Empties all ammo at once and reports whether there was any to take. It always returns false
    /// on non-owners, because the count is kept only on the owner.
    /// </summary>
    public bool RemoveCupcakes()
    {
        if (IsOwner)
        {
            if(Cupcakes == 0) { return false; }

            Cupcakes = 0;
            PlayerUI.SetCupcakes(Cupcakes);
            
            return true;
        }
        else
        {
            return false;
        }

    }
    private void CupcakesChange(int AddValue)
    {
        // Clamped to 0..100: 95 plus 20 gives 100, and 0 minus 1 stays 0.
        Cupcakes = Mathf.Clamp(Cupcakes + AddValue, 0, 100);
        PlayerUI.SetCupcakes(Cupcakes);
    }

    #endregion

    #region Other

    private Vector3 DirectionByAngle(float Angle)
    {
        // Converts a yaw in degrees to a unit vector in the XZ plane: 0 gives +z and 90 gives +x,
        // the same convention as Unity's Y rotation.
        return new Vector3(Mathf.Sin(Angle * Mathf.Deg2Rad), 0, Mathf.Cos(Angle * Mathf.Deg2Rad));
    }

    public bool IsPlayerOwner()
    {
        return IsOwner;
    }

    public void PushPlayer(Vector3 DirectionForce)
    {
        // The force acts only where the rigidbody is non-kinematic, which in this class is the
        // owner.
        rig.AddForce(DirectionForce);

        // The sneeze sources are found by child index and then by name, so the model hierarchy
        // must keep a Sneeze object under child 0/0 and child 1/0.
        var Sneezing = transform.GetChild(0).GetChild(0).Find("Sneeze").GetComponent<AudioSource>();
        Sneezing.spatialBlend = 1;
        Sneezing.Play();
        var Sneezing1 = transform.GetChild(1).GetChild(0).Find("Sneeze").GetComponent<AudioSource>();
        Sneezing1.spatialBlend = 1;
        Sneezing1.Play();
    }

    /// <summary>
    /// Spawns the projectile locally; each client runs its own copy. Only the owner starts the
    /// throw cooldown, since only the owner reads input.
    /// </summary>
    private void ThrowItem(int ID, Vector3 ThrowPosition, Vector3 Direction, Bonus bonus = Bonus.None)
    {
        Throw.pitch = Random.Range(1f, 1.5f);
        Throw.Play();

        if (bonus == Bonus.None)
        {
            GameObject NewCupcake = Instantiate(Cupcake, ThrowPosition, Quaternion.identity);
            // The thrower's ID is written into the name; for player 3 this gives "Cupcake3", which
            // OnTriggerEnter strips back to 3 to credit the hit.
            NewCupcake.name = "Cupcake" + ID.ToString();
            NewCupcake.GetComponent<ItemBehaviour>().FlyTo(Direction);

            if (IsOwner)
            {

                StartCoroutine(CoolDownToThrow());
            }
        }
        else
        {

            // Bonus projectiles are picked from Bonuses by enum value and are not renamed, so
            // OnTriggerEnter does not score them as cupcakes.
            GameObject NewCupcake = Instantiate(Bonuses[(int)bonus], ThrowPosition, Quaternion.identity);
            NewCupcake.GetComponent<ItemBehaviour>().FlyTo(Direction);
        }
    }
    private void ThrowItem(int ID, Vector3 ThrowPosition, Transform Target, Bonus bonus = Bonus.None)
    {
        Throw.pitch = Random.Range(1f, 1.5f);
        Throw.Play();

        if (bonus == Bonus.None)
        {
            GameObject NewCupcake = Instantiate(Cupcake, ThrowPosition, Quaternion.identity);
            NewCupcake.name = "Cupcake" + ID.ToString();
            NewCupcake.GetComponent<ItemBehaviour>().FlyTo(Target);

            if (IsOwner)
            {

                StartCoroutine(CoolDownToThrow());
            }
        }
        else
        {
            GameObject NewCupcake = Instantiate(Bonuses[(int)bonus], ThrowPosition, Quaternion.identity);
            NewCupcake.GetComponent<ItemBehaviour>().FlyTo(Target);
        }
    }
    #region NetworkRpc SetPlayerPosition
    
    [ClientRpc]
    public void SetPlayerPositionClientRpc(Vector3 Position, ClientRpcParams clientRpcParams)
    {
        transform.position = Position;
        CameraTransform.position = transform.position + CameraOffset;
    }

    #endregion
    #region Animation And Behaviour: puff and deflate
    /// <summary>
    /// Flattens the player: the body stops and becomes invincible, and on non-owner copies the
    /// sphere collider is turned off.
    /// </summary>
    private void ToPuncake()
    {
        Flatten.Play();

        if (IsOwner)
        {
            rig.isKinematic = true;
        }
        isInvincible = true;
        anim.SetBool("isFlatten", true);
        if (IsOwner == false)
        {
            GetComponent<SphereCollider>().enabled = false;
        }
    }
    /// <summary>
    /// A ray cast from the player toward the camera on the Environment layer detects walls. On a
    /// hit, the z offset is cut to the hit distance and the height drops by a third; a hit at z
    /// offset -10 gives (0, 16.67, -10). The lerp covers 10% of the remaining gap each step.
    /// </summary>
    private void CameraFollowing()
    {
        Vector3 Offset = CameraOffset;

        RaycastHit RayHit;
        if (Physics.Raycast(transform.position, CameraOffset.normalized, out RayHit, CameraOffset.magnitude, LayerMask.GetMask("Environment")))
        {
            Offset.z = (RayHit.point - transform.position).z;
            Offset.y -= Offset.y / 3;
        }

        CameraTransform.position = Vector3.Lerp(CameraTransform.position, transform.position + Offset, 0.1f);

    }
    public void PlaySoundBlowingUp()
    {
        BlowingUp.Play();
    }
    public void PlaySoundDeflateDown()
    {
        DeflateDown.Play();
    }
    public void ActiveObjectChibiFull()
    {
        ChibiFull.SetActive(true);
    }
    /// <summary>
    /// Turning into the puffed body also drops any hat the player is carrying.
    /// </summary>
    public void ActiveObjectPuffedFull()
    {
        PuffedFull.SetActive(true);
        isPuffed = true;
        if(hasHat == true)
        {
            cakePartyManager.ThrowHatAccidently();
        }
    }
    /// <summary>
    /// Invincibility and the blinking last until FlattenAndStraightenUp clears isInvincible, which
    /// ends the Flickering loop.
    /// </summary>
    public void AllowToMove()
    {
       
        isInvincible = true;
        StartCoroutine(Flickering());
        if (IsOwner)
        {
            GetComponent<CapsuleCollider>().enabled = true;
            rig.isKinematic = false;
            anim.SetBool("isFlatten", false);
        }
    }
    public void RemoveCollision()
    {
 
        GetComponent<CapsuleCollider>().enabled = false;
    }
    /// <summary>
    /// Switches to the rolling ball: the sphere collider is enabled and, on the owner, rotation
    /// constraints are removed so the body can roll.
    /// </summary>
    public void Puffed()
    {
        ChibiFull.SetActive(false);
        GetComponent<SphereCollider>().enabled = true;
        if (IsOwner)
        {
            rig.isKinematic = false;
            anim.SetBool("isPuff", false);
            rig.constraints = RigidbodyConstraints.None;
        }
    }
    /// <summary>
    /// Returns to the standing body with upright rotation and frozen rotation. The owner resets
    /// Saturation through the reset path, which only the owner may write.
    /// </summary>
    public void Deflated()
    {

        ChibiFull.SetActive(true);
        PuffedFull.SetActive(false);

        transform.rotation = Quaternion.Euler(Vector3.zero);

        GetComponent<SphereCollider>().enabled = false;
        ReducingSpeed = 1;
        if (IsOwner)
        {
            rig.isKinematic = false;
            anim.SetBool("isDeflate", false);

            rig.constraints = RigidbodyConstraints.FreezeRotation;
            SaturationChange(0, false, true);
        }
        isPuffed = false;
    }
    public void FlattenAndStraightenUp()
    {
        // Clearing isInvincible stops Flickering at its next check, and ChibiFull is then forced
        // on so the blinking cannot leave it hidden.
        isInvincible = false;
        isPuffed = false;
        if (IsOwner == false)
        {
            GetComponent<SphereCollider>().enabled = true;
        }


        ChibiFull.SetActive(true);
    }
    public void PlayHitSound()
    {
        Hited.Play();
    }
    #endregion
    /// <summary>
    /// Builds RPC params that deliver a ClientRpc only to the client that owns the given object.
    /// </summary>
    private ClientRpcParams SpecificClient(NetworkObject PlayerNetworkObject)
    {
        return new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new List<ulong> { PlayerNetworkObject.OwnerClientId }
            }
        };
    }
    /// <summary>
    /// Runs on the owner for every physics step of an overlap. With the right button held, the
    /// touched bonus fills the slot unless the same kind is already held. Without it, a pan adds 20
    /// cupcakes while below 100, and a carrot clears all saturation. Obstacle bonuses are also
    /// grabbed automatically whenever the slot is empty; pan and carrot are not.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (IsOwner)
        {
            if (Input.GetMouseButton(1) || Input.GetButton("Fire2"))
            {
                if (other.tag == "Pan")
                    if (TakenBonus != Bonus.CupcakePan)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(0);
                        TakenBonus = Bonus.CupcakePan;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }

                if (other.tag == "Carrot")
                    if(TakenBonus != Bonus.Carrot)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(1);
                        TakenBonus = Bonus.Carrot;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }
                
                if(other.tag == "Pillow")
                    if (TakenBonus != Bonus.Pillows)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(2);
                        TakenBonus = Bonus.Pillows;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }
                if (other.tag == "SneezingPowder")
                    if (TakenBonus != Bonus.SneezingPowder)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(3);
                        TakenBonus = Bonus.SneezingPowder;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }
                if (other.tag == "Soap")
                    if (TakenBonus != Bonus.Soap)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(4);
                        TakenBonus = Bonus.Soap;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }
                if (other.tag == "Turret")
                    if (TakenBonus != Bonus.Turret)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(5);
                        TakenBonus = Bonus.Turret;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }
                if (other.tag == "Portal")
                    if (TakenBonus != Bonus.Portal)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(6);
                        TakenBonus = Bonus.Portal;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }
                if (other.tag == "Parasprite")
                    if(TakenBonus != Bonus.Parasprite)
                    {
                        ItemPicked.Play();
                        PlayerUI.SetBonusActive(7);
                        TakenBonus = Bonus.Parasprite;
                        BonusPicked = true;
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }
            }
            else
            {
                if (other.tag == "Pan")
                    if (Cupcakes < 100)
                    {
                        PanPicked.Play();
                        CupcakesChange(20);
                        other.GetComponent<ObtainableBonus>().Deactivate();
                    }

                if (other.tag == "Carrot")
                    if (Saturation.Value > 0)
                    {
                        // Subtracting 100 from any positive value clamps to 0; from exactly 100 it
                        // takes the deflate branch.
                        SaturationChange(-100);
                        // Null-checked, unlike the other pickups, so a Carrot-tagged collider
                        // without ObtainableBonus still removes saturation.
                        other.TryGetComponent<ObtainableBonus>(out var bonus);
                        if(bonus != null)
                        {
                            bonus.Deactivate();
                        }
                    }
            }

            if (TakenBonus == Bonus.None)
            {
                if (other.tag == "Pillow") 
                {
                    ItemPicked.Play();
                    PlayerUI.SetBonusActive(2);
                    TakenBonus = Bonus.Pillows;
                    other.GetComponent<ObtainableBonus>().Deactivate();
                }
                   
                if (other.tag == "SneezingPowder")
                    
                {
                    ItemPicked.Play();
                    PlayerUI.SetBonusActive(3);
                    TakenBonus = Bonus.SneezingPowder;
                    other.GetComponent<ObtainableBonus>().Deactivate();
                }
                    
                if (other.tag == "Soap") 
                {
                    ItemPicked.Play();
                    PlayerUI.SetBonusActive(4);
                    TakenBonus = Bonus.Soap;
                    other.GetComponent<ObtainableBonus>().Deactivate();
                }                
                if (other.tag == "Turret") 
                {
                    ItemPicked.Play();
                    PlayerUI.SetBonusActive(5);
                    TakenBonus = Bonus.Turret;
                    other.GetComponent<ObtainableBonus>().Deactivate();
                }
                   
                if (other.tag == "Portal") 
                {
                    ItemPicked.Play();
                    PlayerUI.SetBonusActive(6);
                    TakenBonus = Bonus.Portal;
                    other.GetComponent<ObtainableBonus>().Deactivate();
                }
                  
                if (other.tag == "Parasprite")
                {
                    ItemPicked.Play();
                    PlayerUI.SetBonusActive(7);
                    TakenBonus = Bonus.Parasprite;
                    other.GetComponent<ObtainableBonus>().Deactivate();
                }
            }
            // A standing, non-invincible player is flattened when it touches another player that
            // is both puffed and moving.
            if (isPuffed == false  && other.tag == "Player" && other.GetComponent<PlayerCtrl>().isPlayerPuffed() && other.GetComponent<PlayerCtrl>().isPlayerMoving() & isInvincible == false)
            { 
                ToPuncake();
            }
           

        }

    }
    private void OnTriggerEnter(Collider other)
    {
        // Scoring is decided only on the server. A failed parse leaves OtherID at 0, and the hit
        // player's owner gets 10 saturation plus a vignette, so ten hits from 0 puff it.
        if (IsServer && isPuffed == false && other.tag == "Cupcake")
        {
            int OtherID;
            int.TryParse(other.name.Replace("Cupcake", ""), out OtherID);

            cakePartyManager.AddPointsToPlayer(OtherID, 1);
            SaturationChangeClientRpc(10, true, SpecificClient(net));
            if (hasHat)
            {
                cakePartyManager.MakeHitToHatClientRpc(other.transform.position);
            }
     
        }
    }
    #endregion

    #region IEnumerators
    /// <summary>
    /// A cooldown of 0.2 s allows at most five cupcake throws per second.
    /// </summary>
    IEnumerator CoolDownToThrow()
    {
        ReadyToThrow = false;
        yield return new WaitForSeconds(0.2f);
        ReadyToThrow = true;
    }

    /// <summary>
    /// Every second, a player that is not puffed and has saturation from 1 to 99 loses 2, clamped
    /// at 0; 30 falls to 0 in 15 s. At 100 there is no decay, so a puff holds until a carrot or the
    /// Deflated reset.
    /// </summary>
    IEnumerator DecreaseSaturation()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            if (isPuffed == false)                                       
                if(Saturation.Value > 0)
                {                    
                    if (Saturation.Value < 100)
                    {
                        SaturationChange(-2);
                    }         
                }
        }
    }
    IEnumerator Flickering()
    {
        // Toggles ChibiFull every 0.1 s until isInvincible becomes false.
        while(isInvincible)
        {
            ChibiFull.SetActive(!ChibiFull.activeSelf);
            yield return new WaitForSeconds(0.1f);
        }      
    }

    #endregion
}
