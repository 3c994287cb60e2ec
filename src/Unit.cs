/*
 * Each frame a living unit either fights or walks. While attack-moving, it looks for the first
 * living unit of another owner within range; if one exists, it stands still and, when off
 * cooldown, deals damage. Otherwise it steps toward its destination. Destinations and attack-move
 * arrive by server RPC. Deploying hands off to the server, which spawns the ability building from
 * Buildings/ with the unit's colour and owner and despawns the unit.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// A player's unit: moves where it is sent, attacks enemies in range while attack-moving, and one with an
/// ability building deploys into it.
/// </summary>
public class Unit : NetworkBehaviour
{
    public NetworkVariable<int> health = new NetworkVariable<int>(100);
    public NetworkVariable<bool> unitIsDead = new NetworkVariable<bool>();

    public bool aMoveInProgress;
    public string ownerHwid;

    [SerializeField] private string abilityBuilding;
    [SerializeField] private float speed = 5f;
    [SerializeField] private float attackRange = 10f;
    [SerializeField] private float attackInterval = 1f;
    [SerializeField] private int attackDamage = 25;
    [SerializeField] private SkinnedMeshRenderer meshRenderer;

    Vector3 destination;
    float attackCooldown;

    void Start()
    {
        destination = transform.position;
        // Only units whose owner equals the local player's synced hwid join avaliableUnits; if
        // Player.instance is not set yet when this runs, the unit is not added.
        if (Player.instance != null && ownerHwid == Player.instance.playerHwid.Value.ToString())
        {
            PlayerSelectionController.instance.avaliableUnits.Add(this);
        }
    }

    void Update()
    {
        if (unitIsDead.Value) return;

        attackCooldown -= Time.deltaTime;
        if (aMoveInProgress)
        {
            Unit enemy = FindObjectsOfType<Unit>().FirstOrDefault(u => u.ownerHwid != ownerHwid && !u.unitIsDead.Value && Vector3.Distance(u.transform.position, transform.position) <= attackRange);
            if (enemy != null)
            {
                if (attackCooldown <= 0f)
                {
                    attackCooldown = attackInterval;
                    // With 100 health and 25 damage, four hits kill; at 10 health a hit gives
                    // max(10 - 25, 0) = 0 and marks the unit dead.
                    enemy.health.Value = Mathf.Max(enemy.health.Value - attackDamage, 0);
                    enemy.unitIsDead.Value = enemy.health.Value == 0;
                }
                return;
            }
        }
        // MoveTowards never overshoots: at speed 5 and 1/60 s a frame, the unit steps about 0.083
        // and then lands exactly on the destination.
        transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
    }

    public void SelectUnit(PlayerSelectionController controller)
    {
        controller.selectedUnits.Add(this);
    }

    public void DeselectUnit(PlayerSelectionController controller)
    {
        controller.selectedUnits.Remove(this);
    }

    public void SetOutline(float width)
    {
        meshRenderer.material.SetFloat("_Outline", width);
    }

    [ServerRpc]
    public void MoveUnitServerRpc(Vector3 point)
    {
        destination = point;
    }

    [ServerRpc]
    public void SetAMoveServerRpc(bool state)
    {
        aMoveInProgress = state;
    }

    public void UseAbility()
    {
        if (!string.IsNullOrEmpty(abilityBuilding))
        {
            PlayerBuildingController.instance.InitGhostFromUnit(abilityBuilding, this);
        }
    }

    /// <summary>
    /// The unit deploys: the building takes its place and the unit goes.
    /// </summary>
    public void DoAbility(Vector3 position, Quaternion rotation)
    {
        // The local lists drop the unit before the server despawns it, so selection never keeps a
        // unit that is gone.
        PlayerSelectionController.instance.avaliableUnits.Remove(this);
        DeselectUnit(PlayerSelectionController.instance);
        DoAbilityServerRpc(position, rotation);
    }

    [ServerRpc]
    private void DoAbilityServerRpc(Vector3 position, Quaternion rotation)
    {
        Rpcs.Spawn("Buildings/" + abilityBuilding, ownerHwid, position, rotation, meshRenderer.material.GetColor("_Color"), false);
        NetworkObject.Despawn();
    }
}
