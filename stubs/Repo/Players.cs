// Stand-in for R.E.P.O.'s player code (its Assembly-CSharp): the avatar, its health, controller,
// inventory and grabber, with the members that TiktokCraft calls and plain state behind them.
// Effects on the game are written with Debug.Log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public string steamID;
    public PlayerHealth playerHealth;
    public Transform playerTransform;
    public float flashlightFlickerTime;
    // Private in the game too: TiktokCraft reads them by reflection.
#pragma warning disable CS0414
    private bool deadSet;
    private PlayerDeathHead playerDeathHead;
#pragma warning restore CS0414

    /// <summary>Pushes the player's body, here the controller's rigidbody.</summary>
    public void ForceImpulse(Vector3 force)
    {
        PlayerController.instance.rb.AddForce(force, ForceMode.Impulse);
        Debug.Log($"{name} gets an impulse of {force}.");
    }

    public void Revive(bool revivedByTruck)
    {
        deadSet = false;
        playerDeathHead = null;
        Debug.Log($"{name} revived.");
    }

    public void FlashlightFlicker(float multiplier)
    {
        flashlightFlickerTime = multiplier;
        Debug.Log($"{name}'s flashlight flickers.");
    }
}

public class PlayerDeathHead : MonoBehaviour { }

public class PlayerHealth : MonoBehaviour
{
    public int health = 100;
    public int maxHealth = 100;

    public void Heal(int healAmount, bool effect = true)
    {
        health = Mathf.Clamp(health + healAmount, 0, maxHealth);
        Debug.Log($"{name} healed by {healAmount} to {health}.");
    }

    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1)
    {
        health = Mathf.Clamp(health - damage, 0, maxHealth);
        Debug.Log($"{name} hurt by {damage} to {health}.");
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public Rigidbody rb;
    public float overrideSpeedMultiplier = 1f;
    public float overrideSpeedTimer;

    public void OverrideSpeed(float speedMulti, float time = 0.1f)
    {
        overrideSpeedMultiplier = speedMulti;
        overrideSpeedTimer = time;
        Debug.Log($"Player speed x{speedMulti} for {time} s.");
    }
}

public class Inventory : MonoBehaviour
{
    public static Inventory instance;
    public List<InventorySpot> inventorySpots = new List<InventorySpot>();

    public List<InventorySpot> GetAllSpots() => inventorySpots;
    public int InventorySpotsOccupied() => inventorySpots.Count(spot => spot.CurrentItem != null);

    public void ForceUnequip()
    {
        foreach (var spot in inventorySpots.Where(spot => spot.CurrentItem != null))
            spot.CurrentItem.RequestUnequip();
    }
}

public class InventorySpot : MonoBehaviour
{
    public ItemEquippable CurrentItem;
}

public class ItemEquippable : MonoBehaviour
{
    public InventorySpot equippedSpot;

    public bool IsEquipped() => equippedSpot != null;

    public void RequestUnequip()
    {
        equippedSpot.CurrentItem = null;
        equippedSpot = null;
        Debug.Log($"{name} unequipped.");
    }
}

public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;
    public bool grabbed;
    public float grabDisableTimer;

    public void OverrideGrabRelease(int photonViewId, float disableTime = 0.1f)
    {
        grabbed = false;
        Debug.Log("Grabbed object released.");
    }

    public void OverrideGrabDisable(float time)
    {
        grabDisableTimer = time;
        Debug.Log($"Grabbing disabled for {time} s.");
    }
}
