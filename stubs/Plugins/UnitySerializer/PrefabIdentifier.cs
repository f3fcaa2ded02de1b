// Stand-in for Unity Serializer's PrefabIdentifier: tags an object with the id of the prefab it comes from.
using UnityEngine;

public class PrefabIdentifier : MonoBehaviour
{
    public string ClassId;
}
