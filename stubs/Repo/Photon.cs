// Stand-in for Photon PUN, R.E.P.O.'s networking library: the connection state that the host gate
// reads, room objects, and PhotonView. There is no network; a test sets the state it needs.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool IsConnected { get; set; }
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }

        /// <summary>The prefabs that room objects are made from, by resource path.</summary>
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            Debug.Log($"Photon: room object {prefabName} created at {position}.");
            return Object.Instantiate(Prefabs[prefabName], position, rotation);
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
    }
}
