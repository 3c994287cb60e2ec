using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Previews a formation for the selected units with one ghost each, then sends each unit to its ghost's place
/// once both mouse buttons are released.
/// </summary>
public class FormationsController : MonoBehaviour
{
    [SerializeField] private GameObject ghostPrefab;
    [SerializeField] private float spacing = 2f;

    List<GameObject> ghosts = new List<GameObject>();

    /// <summary>
    /// Places the ghosts on a square grid centred on the point.
    /// </summary>
    public void GhostFormation(Vector3 point)
    {
        List<Unit> units = PlayerSelectionController.instance.selectedUnits;
        int side = Mathf.CeilToInt(Mathf.Sqrt(units.Count));
        while (ghosts.Count < units.Count)
        {
            ghosts.Add(Instantiate(ghostPrefab) as GameObject);
        }
        for (int i = 0; i < ghosts.Count; i++)
        {
            ghosts[i].SetActive(i < units.Count);
            ghosts[i].transform.position = point + new Vector3(i % side - (side - 1) / 2f, 0f, i / side - (side - 1) / 2f) * spacing;
        }
    }

    void Update()
    {
        if (ghosts.Count == 0 || !ghosts[0].activeSelf || Input.GetKey(KeyCode.Mouse0) || Input.GetKey(KeyCode.Mouse1)) return;

        List<Unit> units = PlayerSelectionController.instance.selectedUnits;
        for (int i = 0; i < units.Count && i < ghosts.Count; i++)
        {
            units[i].MoveUnitServerRpc(ghosts[i].transform.position);
        }
        foreach (GameObject ghost in ghosts)
        {
            ghost.SetActive(false);
        }
    }
}
