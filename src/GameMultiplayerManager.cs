using Unity.Netcode;
using UnityEngine;

public class GameMultiplayerManager : NetworkBehaviour
{
    public static GameMultiplayerManager instance;

    public NetworkVariable<float> serverFps = new NetworkVariable<float>();

    int frames;
    float elapsed;

    void Start()
    {
        instance = this;
    }

    void Update()
    {
        if (!IsServer) return;

        frames++;
        elapsed += Time.unscaledDeltaTime;
        // Counted over each second; the small margin keeps float sums of frame lengths from running one frame over.
        if (elapsed >= 1f - 1e-4f)
        {
            serverFps.Value = frames;
            frames = 0;
            elapsed = 0;
        }
    }
}
