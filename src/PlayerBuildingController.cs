/*
 * Lets the local player place a building ghost. InitGhost or InitGhostFromUnit loads a prefab from
 * Resources, tints its skinned meshes with the player color and sets buildMode, and Update then
 * keeps the ghost on PlayerCamera's terrainHitPoint. Holding the left button freezes the ghost's
 * position and turns it toward the cursor. Releasing the button while canPlace is true either
 * hands the pose to the stored unit's ability or spawns the prefab through Rpcs. CancelPlacement
 * resets all of this, so another ghost can then be started.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Unity.Netcode;

public class PlayerBuildingController : NetworkBehaviour
{
    /// <summary>
    /// Set only by the local player's copy, or any copy with no network manager, so other players'
    /// instances never overwrite it.
    /// </summary>
    public static PlayerBuildingController instance;

    /// <summary>
    /// Blocks InitGhost and InitGhostFromUnit from creating a second ghost; in this class only
    /// CancelPlacement clears it.
    /// </summary>
    public bool buildMode = false;
    bool rotate = false;
    public GameObject buildingGhost;
    /// <summary>
    /// Non-null only for ghosts started by InitGhostFromUnit; it decides on release whether the
    /// pose goes to the unit's ability or is spawned directly.
    /// </summary>
    Unit unit;

    Vector3 placedPosition;
    Quaternion placedRotation;
    string prefabName;

    public bool canPlace = true;

    void Start()
    {
        if (IsLocalPlayer || NetworkManager.Singleton == null)
        {
            instance = this;
        }
    }

    void Update()
    {
        // While the pointer is over a UI element the ghost neither moves nor reacts to clicks.
        if (IsLocalPlayer && buildingGhost != null && !EventSystem.current.IsPointerOverGameObject())
        {
            if (!rotate)
            {
                buildingGhost.transform.position = PlayerCamera.instance.terrainHitPoint;
            }

            if (Input.GetKey(KeyCode.Mouse0))
            {
                rotate = true;
                Vector3 direction = buildingGhost.transform.position - PlayerCamera.instance.terrainHitPoint;
                // The large angle step lets RotateTowards reach direction at once. Direction
                // points from the cursor to the ghost, so the extra 180° turn makes the ghost face
                // the cursor.
                Quaternion rotation = Quaternion.LookRotation(Vector3.RotateTowards(transform.forward, direction, Time.deltaTime * 10000f, 0f));
                rotation = rotation * Quaternion.Euler(0, -180, 0);
                buildingGhost.transform.rotation = new Quaternion(0f, rotation.y, 0f, rotation.w);
                // Returning skips the release, cancel and canPlace checks for as long as the
                // button is held.
                return;
            }
            else if (Input.GetKeyUp(KeyCode.Mouse0) && canPlace)
            {

                placedPosition = buildingGhost.transform.position;
                placedRotation = buildingGhost.transform.rotation;

                if (unit != null)
                {
                    unit.DoAbility(placedPosition, placedRotation);
                }
                else
                {
                    Rpcs.SpawnOther(prefabName, Player.instance.playerHwid.Value.ToString(), placedPosition, placedRotation, Player.instance.playerColor.Value, false);   
                    Player.instance.productionTab.BuildingPlaced(0);
                }

                CancelPlacement();
            }
            else if (Input.GetKeyDown(KeyCode.Mouse1))
            {
                CancelPlacement();
            }

            // Only reached on frames where the left button is not held, because the held branch
            // returns first.
            if (!canPlace)
            {
                rotate = false; //just so we dont get stuck in a weird loop
            }
        }
    }

    public void InitGhost(string prefabName)
    {
        if (!buildMode)
        {
            buildingGhost = Instantiate(Resources.Load("Other/" + prefabName)) as GameObject;
            this.prefabName = prefabName;

            // Reading .material gives each renderer its own material instance, so tinting does not
            // change the prefab's shared material.
            SkinnedMeshRenderer[] sMeshCArray = buildingGhost.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer sMeshC in sMeshCArray)
            {
                sMeshC.material.SetColor("_Color", Player.instance.playerColor.Value);
            }

            buildMode = true;
        }
    }

    public void InitGhostFromUnit(string prefabName, Unit unit)
    {
        if (!buildMode)
        {
            // Loads from the Buildings folder and leaves prefabName unset, because placement of
            // this ghost goes through the unit.
            buildingGhost = Instantiate(Resources.Load("Buildings/" + prefabName)) as GameObject;
            SkinnedMeshRenderer[] sMeshCArray = buildingGhost.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer sMeshC in sMeshCArray)
            {
                sMeshC.material.SetColor("_Color", Player.instance.playerColor.Value);
            }

            this.unit = unit;



            buildMode = true;
        }
    }

    public void CancelPlacement()
    {
        Destroy(buildingGhost);
        buildingGhost = null;
        rotate = false;
        buildMode = false;
        unit = null;
        prefabName = "";
    }
}
