/*
 * Spawns network objects on the server. SpawnOther lets any client route a request through the
 * single Rpcs object, and the server turns it into Spawn with the Other/ prefix. The server RPCs
 * of Building and Unit call Spawn directly. Spawn tints every skinned mesh, stamps the owner's
 * hardware id on a Building or Unit, and then spawns the copy.
 */
using Unity.Netcode;
using UnityEngine;

public class Rpcs : NetworkBehaviour
{
    /// <summary>
    /// Set in Start; the static SpawnOther needs it, while Spawn does not.
    /// </summary>
    static Rpcs instance;

    void Start()
    {
        instance = this;
    }

    public static void SpawnOther(string prefabName, string hwid, Vector3 position, Quaternion rotation, Color color, bool destroyWithScene)
    {
        instance.SpawnOtherServerRpc(prefabName, hwid, position, rotation, color, destroyWithScene);
    }

    [ServerRpc(RequireOwnership = false)]
    private void SpawnOtherServerRpc(string prefabName, string hwid, Vector3 position, Quaternion rotation, Color color, bool destroyWithScene)
    {
        Spawn("Other/" + prefabName, hwid, position, rotation, color, destroyWithScene);
    }

    /// <summary>
    /// On the server: copies the prefab there, colours it, gives it its owner and spawns it.
    /// </summary>
    public static void Spawn(string path, string hwid, Vector3 position, Quaternion rotation, Color color, bool destroyWithScene)
    {
        GameObject spawned = Instantiate(Resources.Load(path), position, rotation) as GameObject;
        foreach (SkinnedMeshRenderer sMeshC in spawned.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            sMeshC.material.SetColor("_Color", color);
        }
        if (spawned.GetComponent<Building>() != null)
        {
            spawned.GetComponent<Building>().ownerHwid = hwid;
        }
        if (spawned.GetComponent<Unit>() != null)
        {
            spawned.GetComponent<Unit>().ownerHwid = hwid;
        }
        spawned.GetComponent<NetworkObject>().Spawn(destroyWithScene);
    }
}
