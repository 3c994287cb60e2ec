/*
 * Moves the player's overhead camera and keeps terrainHitPoint, the terrain point under the
 * cursor, up to date for other scripts such as PlayerBuildingController. Start decides which copy
 * becomes the static instance. While connected, it disables the Camera and AudioListener on other
 * players' copies. Each Update raycasts first, then pans from screen-edge and arrow-key input,
 * changes height with the scroll wheel and clamps the result. When connected, Update waits for
 * GameStart's gameReady and runs only on the local copy; offline it always runs.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerCamera : NetworkBehaviour
{
    public static PlayerCamera instance;

    [SerializeField] private bool allowMouseMovement = true;
    [SerializeField] private float panSpeed = 20f;
    [SerializeField] private float panBorderThickness = 10f;
    [SerializeField] private Vector2 panLimit = new Vector2(9999f, 9999f);
    [SerializeField] private float scrollSpeed = 20f;
    [SerializeField] private float cameraHeightMax = 100f;
    [SerializeField] private float cameraHeightMin = 20f;

    [SerializeField] private LayerMask terrainMask;

    public Camera playerCamera;

    public Vector3 terrainHitPoint;

    void Start()
    {
        if (IsLocalPlayer && NetworkManager.Singleton.IsConnectedClient)
        {
            instance = this;
            Cursor.visible = true;
        }
        else if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsConnectedClient)
        {
            instance = this;
        }
        else
        {
            // Other players' cameras are switched off, so only the local view renders and only the
            // local listener hears.
            gameObject.GetComponentInChildren<Camera>().enabled = false;
            gameObject.GetComponentInChildren<AudioListener>().enabled = false;
        }
    }

    void Update()
    {
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsConnectedClient)
        {
            if (GameStart.instance == null)
            {
                return;
            }
            if (!GameStart.instance.gameReady.Value)
            {
                return;
            }

            if (!IsLocalPlayer)
            {
                return;
            }
        }

        // The ray uses the position from before this frame's movement.
        Raycast();

        // F1 toggles only edge panning; the arrow keys keep working either way.
        if (Input.GetKeyDown(KeyCode.F1))
        {
            if (allowMouseMovement)
            {
                allowMouseMovement = false;
            }
            else
            {
                allowMouseMovement = true;
            }
        }

        Vector3 pos = transform.position;

        if (allowMouseMovement)
        {
            // Example: with the default 10-pixel border on a 1080-pixel-high screen, a cursor at y
            // ≥ 1070 moves forward by 20 × deltaTime, about 0.32 units at 60 fps.
            if (Input.mousePosition.y >= Screen.height - panBorderThickness)
            {
                pos.z += panSpeed * Time.deltaTime;
            }
            if (Input.mousePosition.y <= panBorderThickness)
            {
                pos.z -= panSpeed * Time.deltaTime;
            }
            if (Input.mousePosition.x <= panBorderThickness)
            {
                pos.x -= panSpeed * Time.deltaTime;
            }
            if (Input.mousePosition.x >= Screen.width - panBorderThickness)
            {
                pos.x += panSpeed * Time.deltaTime;
            }
        }



        //Arrow keys
        if (Input.GetKey(KeyCode.UpArrow))
        {
            pos.z += panSpeed * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            pos.z -= panSpeed * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            pos.x -= panSpeed * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            pos.x += panSpeed * Time.deltaTime;
        }

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        // Example: scroll 0.1, scrollSpeed 20, deltaTime 0.02 gives 0.1 × 20 × 100 × 0.02 = 4
        // units up. The result is then clamped to 20–100.
        pos.y += scroll * scrollSpeed * 100f * Time.deltaTime;

        pos.y = Mathf.Clamp(pos.y, cameraHeightMin, cameraHeightMax);
        pos.x = Mathf.Clamp(pos.x, -panLimit.x, panLimit.x);
        pos.z = Mathf.Clamp(pos.z, -panLimit.y, panLimit.y);

        transform.position = pos;
    }

    void Raycast()
    {
        Ray ray = playerCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, terrainMask))
        {
            terrainHitPoint = hit.point;
        }
        else
        {
            // A miss yields the world origin, so the building ghost jumps there when the cursor
            // leaves the terrain.
            terrainHitPoint = Vector3.zero;
        }
    }
}
