/*
 * Lets the owning client move, aim and throw apples, while the server spawns each apple and relays
 * its pickup and throw to every client. Update runs the apple cycle: a coroutine asks the server
 * for an apple, the server spawns it, every client parents it to this player, and the owner alone
 * receives it as AppleToThrow. Firing throws the apple locally at once and sends the force through
 * the server so the other copies throw it too. Apple triggers cost the owner health, and at zero
 * the player is parked below the level and respawned three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class PlayerTest : NetworkBehaviour
{
    [SerializeField] private GameObject Apple;
    [SerializeField] private Text HealtTxt;

    /// <summary>
    /// True from the moment an apple is requested until the server's reply arrives, so Update
    /// starts only one request coroutine at a time.
    /// </summary>
    private bool ThrowCD;

    /// <summary>
    /// The apple the owner currently holds; null means none is held and a new one should be
    /// requested.
    /// </summary>
    public GameObject AppleToThrow;
    
    private delegate void TargetingBy();

    //Variables
    private float MoveSpeed = 80;
    /// <summary>
    /// 7 * 1000 is the integer 7000, and dividing it by 3.5f gives 2000f, the magnitude of every
    /// throw vector.
    /// </summary>
    private float ThrowForce = 7 * 1000 / 3.5f;
    private int Health = 100;
    private Rigidbody rig;
    private Transform CameraTransform;
    /// <summary>
    /// Chosen in Update by SwitchControllers and invoked each FixedUpdate.
    /// </summary>
    private TargetingBy Targeting;




    //Main Stuff
    public override void OnNetworkSpawn()
    {
        // Only the owning instance caches the camera, rigidbody and aim method, and the rest stay
        // null, which is why each control path returns early on non-owners.
        if (IsOwner)
        {
            CameraTransform = Camera.main.transform;
            rig = GetComponent<Rigidbody>();
            Targeting = TargetingByMouse;
        }
    }

    private void FixedUpdate()
    {
        //If the player isn't the owner he won't control anything
        if (!IsOwner) return;

        Movement();
        Targeting();
    }

    private void Update()
    {
        //If the player isn't the owner he won't control anything
        if (!IsOwner) return;

        if (Health > 0)
        {
            CameraFollowing();

            SwitchControllers();

            // After a throw AppleToThrow is null and ThrowCD was already cleared by the last
            // delivery, so the next apple is requested right away and arrives after the 0.5 s wait
            // plus the round trip.
            if (AppleToThrow == null && !ThrowCD)
            {
                StartCoroutine(TimeToGetApple());
                ThrowCD = true;
            }

            if (Input.GetButtonDown("Fire1") && AppleToThrow != null)
            {
                // Builds the forward vector from the yaw alone, e.g. a yaw of 90° gives (1, 0, 0);
                // it is already unit length.
                Vector3 Direction = new Vector3(Mathf.Sin(transform.rotation.eulerAngles.y * Mathf.Deg2Rad), 0,
                    Mathf.Cos(transform.rotation.eulerAngles.y * Mathf.Deg2Rad));
                // The server relays the force to the other clients, while the owner throws its own
                // copy immediately without waiting.
                GetAppleServerRpc(AppleToThrow.GetComponent<NetworkObject>(), Direction.normalized * ThrowForce);

                AppleToThrow.GetComponent<AppleTest>().ThrowApple(Direction.normalized * ThrowForce);

                AppleToThrow = null;
            }
        }
    }
    




    //Throwing Apples

    [ServerRpc(RequireOwnership = true)]
    private void PrepareAppleServerRpc(ulong ClientId, NetworkObjectReference PlayerRef, Vector3 Position)
    {
        if(!NetworkManager || !NetworkManager.IsListening) return;
        if(!IsServer && !IsHost) return;
        // Spawned 3 units above the position the owner sent.
        var NewApple = Instantiate(Apple, Position + Vector3.up * 3, Quaternion.identity);
        NewApple.GetComponent<NetworkObject>().Spawn(); 
        
        NewApple.GetComponent<AppleTest>().SetParentTransform(transform);
        
        // The two-reference overload makes every client parent the apple to this player, and the
        // targeted call then hands it to the owner only.
        GetAppleClientRpc(NetworkObject, NewApple.GetComponent<NetworkObject>());
        GetAppleToThrowClientRpc(NewApple.GetComponent<NetworkObject>(), new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new []{OwnerClientId}
            }
        });
    }

    [ServerRpc(RequireOwnership = true)]
    private void GetAppleServerRpc(NetworkObjectReference AppleRef, Vector3 DirectionForce)
    {
        if(!NetworkManager || !NetworkManager.IsListening) return;
        if(!IsServer && !IsHost) return;
        
        // This is the Vector3 overload, so the clients detach and throw rather than parent.
        GetAppleClientRpc(AppleRef, DirectionForce);
    }

    [ServerRpc(RequireOwnership = true)]
    private void DespawnAppleServerRpc(NetworkObjectReference AppleRef)
    {
        if (AppleRef.TryGet(out NetworkObject Apple))
        {
            Apple.Despawn();
        }
    }

    [ClientRpc]
    private void GetAppleClientRpc(NetworkObjectReference PlayerRef, NetworkObjectReference AppleRef)
    {
        if(!NetworkManager || !NetworkManager.IsListening) return;
        if(!IsClient && !IsHost) return;
        
        AppleRef.TryGet(out NetworkObject Apple);
        PlayerRef.TryGet(out NetworkObject Player);
        Apple.GetComponent<AppleTest>().SetParentTransform(Player.transform);
    }

    [ClientRpc]
    private void GetAppleClientRpc(NetworkObjectReference AppleRef, Vector3 DirectionForce)
    {
        if(!NetworkManager || !NetworkManager.IsListening) return;
        if(!IsClient && !IsHost) return;
        
        // The other copies of this player detach and throw the apple; the owner threw it already.
        if (!IsOwner)
        {
            AppleRef.TryGet(out NetworkObject Apple);
            Apple.GetComponent<AppleTest>().SetParentTransform(null);
            Apple.GetComponent<AppleTest>().ThrowApple(DirectionForce);
        }
    }

    [ClientRpc]
    private void GetAppleToThrowClientRpc(NetworkObjectReference AppleRef, ClientRpcParams clientRpcParams = default)
    {
        if(!NetworkManager || !NetworkManager.IsListening) return;
        if(!IsClient && !IsHost) return;
        
        AppleRef.TryGet(out NetworkObject Apple);
        // Clearing ThrowCD here re-arms the request cycle for the next apple once this one is
        // thrown.
        AppleToThrow = Apple.gameObject;
        ThrowCD = false;
    }
    
    
    
    
    //Different Controllers
    private void SwitchControllers()
    {
        //Joystick
        var Stick = new Vector2(Input.GetAxis("RHorizontal"), Input.GetAxis("RVertical"));
        // The right stick takes priority over the mouse, and when neither moves past 0.1 the
        // current aim method is kept.
        if (Stick.magnitude > 0.1f)
        {
            Targeting = TargetingByJoystick;
        }else
        {
            //Mouse
            var Mouse = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
            if (Mouse.magnitude > 0.1f)
            {
                Targeting = TargetingByMouse;
            }
        }
    }
    
    private void Movement()
    {
        var Direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        // Normalizing keeps diagonal input as strong as straight input, and the force is applied
        // on every physics step.
        rig.AddForce(Direction.normalized * MoveSpeed);
    }

    private void TargetingByMouse()
    {
        var MouseOffset = Input.mousePosition - Camera.main.WorldToScreenPoint(transform.position);
        // Atan2(x, y) measures the angle clockwise from screen-up, e.g. the mouse 100 px right of
        // the player gives (100, 0) and 90°, so the player faces +X.
        var RotY = Mathf.Atan2(MouseOffset.x, MouseOffset.y) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0, RotY, 0);
    }

    private void TargetingByJoystick()
    {
        var Stick = new Vector2(Input.GetAxis("RHorizontal"), Input.GetAxis("RVertical"));
        if (Stick.magnitude > 0.1f)
        {
            var RotY = Mathf.Atan2(Stick.x, Stick.y) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0, RotY, 0);
        }
    }

    private void CameraFollowing()
    {
        var Difference = new Vector3(0, 11, -12);
        // t is deltaTime * 10, about 0.17 per frame at 60 fps; Lerp clamps t at 1, so a frame
        // longer than 0.1 s snaps the camera.
        CameraTransform.position = Vector3.Lerp(CameraTransform.position, transform.position + Difference, Time.deltaTime * 10f);
    }
    
    
    
    
    
    
    //Being Hitted
    private void MakeDead()
    {
        rig.isKinematic = true;
        // Parked below the level with physics frozen until the respawn.
        transform.position = Vector3.down * 10;
        StartCoroutine(TimeToRespawn());
    }
    
    private void MakeAlive()
    {
        rig.isKinematic = false;
        transform.position = Vector3.up * 0.5f;
        Health = 100;
        HealtTxt.text = Health.ToString();
    }

    private void OnTriggerEnter(Collider other)
    {
        if(!IsOwner) return;
        if (other.tag == "Apple")
        {
            // A spawned apple is removed by the server for every client; a local one here.
            if (other.TryGetComponent(out NetworkObject Apple) && Apple.IsSpawned)
            {
                DespawnAppleServerRpc(Apple);
            }
            else
            {
                Destroy(other.gameObject);
            }
            // Ten hits take the health from 100 to 0.
            Health -= 10;
            HealtTxt.text = Health.ToString();
            if (Health <= 0)
            {
                MakeDead();
            }
        }
    }

    //Coroutines
    private IEnumerator TimeToRespawn()
    {
        // MakeAlive resets Health to 100, so the loop body runs once.
        while (Health <= 0)
        {
            yield return new WaitForSeconds(3);
            MakeAlive();
        }
    }

    private IEnumerator TimeToGetApple()
    {
        yield return new WaitForSeconds(0.5f);
        // Passes the owner's current position, above which the server spawns the apple.
        PrepareAppleServerRpc(OwnerClientId, GetComponent<NetworkObject>(), transform.position);
    }
}
