// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon), the game's
// networking, which no registry serves. One client in one room, with no server: the host joins a
// room as master or as another client, events reach this client's callback targets, and network
// prefabs are instantiated from a prefab pool with new view IDs.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
    }

    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
    }
}

namespace Photon.Realtime
{
    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }
}

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute { }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>0 for a view the scene holds or that a room object spawned.</summary>
        internal int creatorActorNr;

        public int ViewID { get; set; }

        /// <summary>A view that the scene holds, or one spawned as a room object.</summary>
        public bool IsRoomView => creatorActorNr == 0;

        /// <summary>The master owns room views; other views belong to the client that made them.</summary>
        public bool IsMine => IsRoomView
            ? PhotonNetwork.IsMasterClient
            : creatorActorNr == PhotonNetwork.LocalActorNumber;
    }

    /// <summary>Maps prefab ids to prefabs for network instantiation.</summary>
    public class DefaultPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();
    }

    public static class PhotonNetwork
    {
        private static readonly List<IOnEventCallback> eventTargets = new List<IOnEventCallback>();
        private static int lastViewId = 1000;

        public static DefaultPool PrefabPool { get; } = new DefaultPool();

        public static bool InRoom { get; private set; }

        public static bool IsMasterClient => InRoom && LocalActorNumber == MasterActorNumber;

        internal static int LocalActorNumber { get; private set; }

        private const int MasterActorNumber = 1;

        /// <summary>Host call: this client joins a room, as its master or as the second client.</summary>
        public static void JoinRoom(bool asMasterClient)
        {
            InRoom = true;
            LocalActorNumber = asMasterClient ? MasterActorNumber : MasterActorNumber + 1;
        }

        public static void LeaveRoom()
        {
            InRoom = false;
            LocalActorNumber = 0;
        }

        public static void AddCallbackTarget(object target)
        {
            if (target is IOnEventCallback callback && !eventTargets.Contains(callback))
                eventTargets.Add(callback);
        }

        public static void RemoveCallbackTarget(object target)
        {
            if (target is IOnEventCallback callback)
                eventTargets.Remove(callback);
        }

        /// <summary>
        /// False outside a room. In a room the event goes to the receivers: All and this client's
        /// own callback targets, MasterClient when this client is master, Others to no one here.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
                return false;
            ReceiverGroup receivers = raiseEventOptions?.Receivers ?? ReceiverGroup.Others;
            bool reachesThisClient =
                receivers == ReceiverGroup.All ||
                (receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (reachesThisClient)
            {
                var data = new EventData { Code = eventCode, CustomData = eventContent };
                foreach (var target in eventTargets.ToArray())
                    target.OnEvent(data);
            }
            return true;
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            NetworkInstantiate(prefabName, position, rotation, LocalActorNumber);

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (!IsMasterClient)
            {
                Debug.LogError("Failed to InstantiateRoomObject prefab: " + prefabName + ". Only the master client can.");
                return null;
            }
            return NetworkInstantiate(prefabName, position, rotation, 0);
        }

        private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, int creator)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
                return null;
            }
            if (!PrefabPool.ResourceCache.TryGetValue(prefabName, out GameObject prefab))
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It is not in the prefab pool.");
                return null;
            }
            if (prefab.GetComponent<PhotonView>() == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". It has no PhotonView.");
                return null;
            }
            GameObject instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            foreach (var view in instance.GetComponentsInChildren<PhotonView>(true))
            {
                view.creatorActorNr = creator;
                view.ViewID = ++lastViewId;
            }
            return instance;
        }

        /// <summary>Only the owner of the object's view, or the master, may destroy it.</summary>
        public static void Destroy(GameObject targetGo)
        {
            PhotonView view = targetGo.GetComponent<PhotonView>();
            if (view != null && !view.IsMine && !IsMasterClient)
            {
                Debug.LogError("Failed to network-remove " + targetGo.name + ": not owned by this client.");
                return;
            }
            UnityEngine.Object.Destroy(targetGo);
        }
    }
}
