/*
 * Selecting a building adds it to the shared selection list and deselecting removes it. UseAbility
 * acts only when the building has an ability unit and its owner is the local player's hardware id.
 * The client then deselects it, and the server spawns that unit from Units/ in its place with the
 * building's colour and owner, then despawns the building.
 */
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// A player's building; one with an ability unit turns back into that unit.
/// </summary>
public class Building : NetworkBehaviour
{
    public string ownerHwid;

    [SerializeField] private string abilityUnit;

    public void SelectBuilding()
    {
        PlayerSelectionController.instance.selectedBuildings.Add(this);
    }

    public void DeselectBuilding()
    {
        PlayerSelectionController.instance.selectedBuildings.Remove(this);
    }

    public void UseAbility()
    {
        if (!string.IsNullOrEmpty(abilityUnit) && ownerHwid == Player.instance.playerHwid.Value.ToString())
        {
            DeselectBuilding();
            UseAbilityServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void UseAbilityServerRpc()
    {
        Rpcs.Spawn("Units/" + abilityUnit, ownerHwid, transform.position, transform.rotation, GetComponent<SkinnedMeshRenderer>().material.GetColor("_Color"), false);
        NetworkObject.Despawn();
    }
}
