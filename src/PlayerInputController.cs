/*
 * Turns the local player's keys into commands. F uses the ability of the first selected unit, or
 * of the first selected building when no units are selected, and A calls SetAMoveServerRpc(true)
 * on every selected unit.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerInputController : NetworkBehaviour
{
    private PlayerSelectionController controller;

    void Update()
    {
        if (IsLocalPlayer)
        {
            if (controller == null)
            {
                // Looked up on first use and then cached.
                controller = PlayerSelectionController.instance;
            }

            if (Input.GetKeyDown(KeyCode.F)) //ability button
            {
                if (controller.selectedUnits.Count > 0)
                {
                    controller.selectedUnits[0].UseAbility();
                }
                else if (controller.selectedBuildings.Count > 0)
                {
                    controller.selectedBuildings[0].UseAbility();
                }
            }
            else if (Input.GetKeyDown(KeyCode.A)) //amove button
            {
                foreach (Unit unit in controller.selectedUnits)
                {
                    unit.SetAMoveServerRpc(true);
                }
            }
        }
        
    }
}
