// Stand-in for Unity Transport (Unity.Netcode.Transports.UTP), not the package: where the master server is.
using UnityEngine;

namespace Unity.Netcode.Transports.UTP;

public class UnityTransport : MonoBehaviour
{
    public ConnectionAddressData ConnectionData;

    public struct ConnectionAddressData
    {
        public string Address;
        public ushort Port;
    }
}
