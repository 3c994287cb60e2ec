/*
 * Handles the local player's mouse selection and move orders. Each frame HandleInput takes exactly
 * one branch. With units selected, holding both buttons previews a formation at the terrain point,
 * and a right-button press sends every selected unit a move RPC. Holding the left button clears
 * the selection, then either selects a clicked building or drags a screen-space box and outlines
 * the living units inside it. Releasing the left button selects the boxed units, and any other
 * frame resets the drag start. This class never adds to the selected lists directly; Unit and
 * Building methods change them. Input is skipped while a LobbyManager exists or build mode is on.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerSelectionController : NetworkBehaviour
{
    public static PlayerSelectionController instance;

    [Header("References")]
    [SerializeField] private FormationsController formations;

    [SerializeField] private RectTransform selectionBox;

    /// <summary>
    /// Set on each left-button frame from the raycast hit; null when the click hit no Building.
    /// </summary>
    public Building selectedBuilding;

    [Header("Unit Data")]

    public List<Unit> avaliableUnits = new List<Unit>();
    public List<Unit> selectedUnits = new List<Unit>();

    [Header("Building Data")]

    public List<Building> avaliableBuildings = new List<Building>();
    public List<Building> selectedBuildings = new List<Building>();

    public List<Building> productionBuildings = new List<Building>(); //this is kind a bad way to do this,
    public List<Building> infantryBuildings = new List<Building>();  //probably much better with switch and
    public List<Building> vehicleBuildings = new List<Building>();   //a Building[] array, but oh well
    public List<Building> airBuildings = new List<Building>();
    public List<Building> navalBuildings = new List<Building>();

    [Header("Other Data")]

    [SerializeField] private LayerMask terrainMask;

    /// <summary>
    /// Screen point where the current drag began. The final branch refreshes it on every idle
    /// frame, so it holds the press position once Mouse0 is down.
    /// </summary>
    Vector2 mouseStartPosition;
    /// <summary>
    /// Keeps the last terrain hit, so a ray that misses reuses the previous target.
    /// </summary>
    Vector3 hitPoint;

    /// <summary>
    /// Screen-space box from the latest drag frame, read on release. A building click resets it to
    /// an empty box at the origin, so that release selects no units.
    /// </summary>
    Bounds bounds;

    float width;
    float height;

    void Start()
    {
        if (IsLocalPlayer || NetworkManager.Singleton == null)
        {
            instance = this;
        }
    }

    void Update()
    {
        // Offline, input runs on every copy; online, it runs only on the connected local player's
        // copy.
        if (NetworkManager.Singleton != null)
        {
            if (NetworkManager.Singleton.IsConnectedClient && IsLocalPlayer)
            {
                HandleInput();
            }
        }
        else
        {
            HandleInput();
        }
    }

    private void HandleInput()
    {
        if (LobbyManager.instance != null)
        {
            return; //if player is in main menu he shouldnt be able to select AND on two different clients at same time it does some funky bug
        }
        if (PlayerBuildingController.instance.buildMode) //not sure about it, but
        {
            return; //if someone has weird issue with mouse not able to select things, its probably about this
        }

        // Tested before the single-button branches, so holding both buttons previews a formation
        // instead of starting a box or a move order.
        if (Input.GetKey(KeyCode.Mouse0) && Input.GetKey(KeyCode.Mouse1) && selectedUnits.Count > 0)
        {
            selectionBox.sizeDelta = Vector2.zero;
            selectionBox.gameObject.SetActive(false);

            Ray ray = PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, terrainMask))
            {
                hitPoint = hit.point;
            }

            formations.GhostFormation(hitPoint);
        }
        else if (Input.GetKeyDown(KeyCode.Mouse1) && selectedUnits.Count > 0)
        {
            Ray ray = PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, terrainMask))
            {
                hitPoint = hit.point;
            }

            foreach (Unit unit in selectedUnits)
            {
                unit.aMoveInProgress = false;
                unit.MoveUnitServerRpc(hitPoint);
            }
        }
        else if (Input.GetKey(KeyCode.Mouse0) && !Input.GetKey(KeyCode.Mouse1))
        {
            // The box stays hidden when the press is over UI, but the selection below is still
            // cleared.
            if (!EventSystem.current.IsPointerOverGameObject()) selectionBox.gameObject.SetActive(true);

            // The selection is cleared on every held frame and rebuilt on release from the final
            // box.
            if (selectedUnits.Count > 0)
            {
                DeselectAllUnits();
            }
            if (selectedBuildings.Count > 0)
            {
                DeselectAllBuildings();
                selectedBuilding = null;
            }

            Ray ray = PlayerCamera.instance.playerCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // Unlike the terrain rays, this one has no mask, so the nearest collider of any kind
            // decides.
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.gameObject != null)
                {
                    selectedBuilding = hit.collider.gameObject.GetComponent<Building>();
                    if (selectedBuilding != null)
                    {
                        selectedBuilding.SelectBuilding();
                        bounds = new Bounds();
                        // Returning skips the box drawing, so no unit is outlined while a building
                        // is under the cursor.
                        return;
                    }
                }
            }

            // Example: start (100,100) and mouse (40,160) give width −60 and height 60, so the
            // center is (70,130) and the size is (60,60).
            width = Input.mousePosition.x - mouseStartPosition.x;
            height = Input.mousePosition.y - mouseStartPosition.y;


            selectionBox.anchoredPosition = mouseStartPosition + new Vector2(width / 2, height / 2);
            selectionBox.sizeDelta = new Vector2(Mathf.Abs(width), Mathf.Abs(height));

            // The Vector2 values become Vector3s with z 0; the test only checks x and y.
            bounds = new Bounds(selectionBox.anchoredPosition, selectionBox.sizeDelta);

            foreach (Unit unit in avaliableUnits)
            {
                if (!unit.unitIsDead.Value)
                {
                    // WorldToScreenPoint returns pixel coordinates, which are compared with the
                    // box. Outline 1 marks units inside it and 0 clears the mark.
                    if (UnitIsInSelectionBox(PlayerCamera.instance.playerCamera.WorldToScreenPoint(unit.transform.position), bounds))
                    {
                        unit.SetOutline(1);
                    }
                    else
                    {
                        unit.SetOutline(0);
                    }
                }
            }
        }
        else if (Input.GetKeyUp(KeyCode.Mouse0) && !Input.GetKey(KeyCode.Mouse0) && !Input.GetKey(KeyCode.Mouse1))
        {
            foreach (Unit unit in avaliableUnits)
            {
                if (!unit.unitIsDead.Value)
                {
                    // Only boxed units that are not yet selected get selected. Drag outlines are
                    // cleared on boxed and already-selected units.
                    if (UnitIsInSelectionBox(PlayerCamera.instance.playerCamera.WorldToScreenPoint(unit.transform.position), bounds) && !selectedUnits.Contains(unit))
                    {
                        unit.SelectUnit(instance);
                        unit.SetOutline(0);
                    }
                    else if (selectedUnits.Contains(unit))
                    {
                        unit.SetOutline(0);
                    }
                }
            }

            selectionBox.sizeDelta = Vector2.zero;
            selectionBox.gameObject.SetActive(false);
        }
        else
        {
            // Idle frames track the cursor, so the next press starts its box here.
            mouseStartPosition = Input.mousePosition;
            selectionBox.gameObject.SetActive(false);
        }
    }

    private void DeselectAllUnits()
    {
        List<Unit> unitsToDeselect = new List<Unit>(); //copy, because deselecting modifies the selected list

        foreach (Unit unit in selectedUnits)
        {
            unitsToDeselect.Add(unit);
        }

        foreach (Unit unit in unitsToDeselect)
        {
            unit.DeselectUnit(instance);
        }
    }

    private void DeselectAllBuildings()
    {
        List<Building> buildingsToDeselect = new List<Building>(); //copy, because deselecting modifies the selected list

        foreach (Building building in selectedBuildings)
        {
            buildingsToDeselect.Add(building);
        }

        foreach (Building building in buildingsToDeselect)
        {
            building.DeselectBuilding();
        }
    }

    private bool UnitIsInSelectionBox(Vector2 position, Bounds bounds)
    {
        // The tests are strict, so a point on the edge, or any point in a zero-size box, counts as
        // outside.
        return position.x > bounds.min.x && position.x < bounds.max.x && position.y > bounds.min.y && position.y < bounds.max.y;
    }
}
