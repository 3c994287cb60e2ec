using UnityEngine;

/// <summary>
/// Holds, per tab, the finished building waiting to be placed (tab 0: buildings).
/// </summary>
public class UI_ProductionTab : MonoBehaviour
{
    public string[] waitingBuildings = new string[1];

    /// <summary>
    /// The tab's Ready button: starts placing the waiting building, if there is one.
    /// </summary>
    public void PlaceBuilding(int tab)
    {
        if (!string.IsNullOrEmpty(waitingBuildings[tab]))
        {
            PlayerBuildingController.instance.InitGhost(waitingBuildings[tab]);
        }
    }

    public void BuildingPlaced(int tab)
    {
        waitingBuildings[tab] = null;
    }
}
