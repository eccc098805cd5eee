// Stand-in for the game that the plug-in runs in: item data, the grabbable item classes, the round and the
// player who holds an item. The game's own logic is not here; the host sets what the game would set.
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public GameObject spawnPrefab;
    public AudioClip grabSFX;
}

public class GrabbableObject : NetworkBehaviour
{
    public bool grabbable, grabbableToEnemies, isInFactory;
    public Item itemProperties;
    public PlayerControllerB playerHeldBy;

    public virtual void Start() { }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
}

public class PhysicsProp : GrabbableObject { }

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
}

public class PlayerControllerB : NetworkBehaviour
{
    public Camera gameplayCamera;
}
