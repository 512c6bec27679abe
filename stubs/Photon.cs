// Stand-in for Photon PUN, the game's network: one room on this machine. Nothing is sent: an RPC is logged with its
// target and arguments, and a network instantiation makes the object here through the prefab pool.
using System;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber;
        public string NickName;
        public override string ToString() => $"#{ActorNumber} {NickName}";
    }

    public class Room
    {
        public string Name;
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    public class InstantiateParameters
    {
        public readonly string prefabName;
        public readonly Vector3 position;
        public readonly Quaternion rotation;
        public readonly Player creator;

        /// <summary>
        /// group, data, objLevelPrefix, viewIDs and timestamp are accepted and dropped here, while
        /// PUN keeps them for the instantiation.
        /// </summary>
        public InstantiateParameters(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data,
            byte objLevelPrefix, int[] viewIDs, Player creator, int timestamp)
        {
            this.prefabName = prefabName;
            this.position = position;
            this.rotation = rotation;
            this.creator = creator;
        }
    }

    public class PhotonView
    {
        public Player Owner;
        public void RPC(string methodName, RpcTarget target, params object[] parameters) => Send(methodName, target, parameters);
        public void RPC(string methodName, Player targetPlayer, params object[] parameters) => Send(methodName, targetPlayer, parameters);
        void Send(string methodName, object target, object[] parameters) =>
            Debug.Log($"RPC {methodName} to {target}: {string.Join(", ", parameters)}");
    }

    public static class PhotonNetwork
    {
        public static bool IsConnected, IsMasterClient;
        public static Room CurrentRoom;
        public static Player LocalPlayer;
        /// <summary>
        /// PUN gives the server's synchronized time, but this is this machine's tick count.
        /// </summary>
        public static int ServerTimestamp => Environment.TickCount;
        static readonly IPunPrefabPool prefabPool = new ResourcesPool();

        /// <summary>
        /// roomObject and instantiateEvent are ignored here, and the object is only made locally.
        /// PUN would also raise the instantiation event for the room when instantiateEvent is set.
        /// </summary>
        static GameObject NetworkInstantiate(InstantiateParameters parameters, bool roomObject, bool instantiateEvent)
        {
            Debug.Log($"PhotonNetwork: {parameters.creator} instantiates {parameters.prefabName} in room {CurrentRoom.Name}");
            return prefabPool.Instantiate(parameters.prefabName, parameters.position, parameters.rotation);
        }

        // The pool that is used unless the game sets another: prefabs from Resources.
        class ResourcesPool : IPunPrefabPool
        {
            public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation) =>
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabId), position, rotation);
            public void Destroy(GameObject gameObject) => UnityEngine.Object.Destroy(gameObject);
        }
    }
}
