/*
 * Plays one of five announcement clips on the player's AudioSource, chosen by index. Only the
 * local player's copy registers as instance, so callers reach the local source.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerSoundController : NetworkBehaviour
{
    public static PlayerSoundController instance;

    [Header("References")]
    [SerializeField] private AudioSource source;

    [Header("Allies Sounds")]
    [SerializeField] private AudioClip alliesBuilding;
    [SerializeField] private AudioClip alliesConstructionCompleted;
    [SerializeField] private AudioClip alliesCanceled;
    [SerializeField] private AudioClip alliesOnHold;
    [SerializeField] private AudioClip alliesTraining;

    void Start()
    {
        if (IsLocalPlayer)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Indices 0 to 4 map to the clip fields in the order they are declared. Any other index keeps
    /// the last assigned clip and plays it again.
    /// </summary>
    public void PlaySound(int index)
    {
        switch (index)
        {
            case 0:
                source.clip = alliesBuilding;
                break;
            case 1:
                source.clip = alliesConstructionCompleted;
                break;
            case 2:
                source.clip = alliesCanceled;
                break;
            case 3:
                source.clip = alliesOnHold;
                break;
            case 4:
                source.clip = alliesTraining;
                break;
            default:
                break;
        }

        source.Play();
    }

}
