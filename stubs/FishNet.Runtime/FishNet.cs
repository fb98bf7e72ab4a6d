// Stand-in for the game's networking library (FishNet.Runtime.dll), written from what the plug-in
// and the level call: the network object, the network manager with the spawnable prefabs it keeps,
// and InstanceFinder. Nothing goes over a network.
using System.Collections.Generic;
using FishNet.Managing;
using FishNet.Object;

namespace FishNet.Object
{
    public class NetworkObject : UnityEngine.MonoBehaviour { }
}

namespace FishNet.Managing
{
    public sealed class NetworkManager : UnityEngine.MonoBehaviour
    {
        public SinglePrefabObjects SpawnablePrefabs { get; } = new();
    }

    public sealed class SinglePrefabObjects
    {
        public List<NetworkObject> Prefabs { get; } = new();

        public void AddObject(NetworkObject networkObject, bool checkForDuplicates = false)
        {
            if (!checkForDuplicates || !Prefabs.Contains(networkObject))
                Prefabs.Add(networkObject);
        }
    }
}

namespace FishNet
{
    public static class InstanceFinder
    {
        /// <summary>The network manager in the scene.</summary>
        public static NetworkManager NetworkManager => UnityEngine.Object.FindFirstObjectByType<NetworkManager>();
    }
}
