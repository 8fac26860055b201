// Stand-ins for the game's own classes, named as the plugin uses them: plain, with the members that the
// plugin and the host call. The methods the plugin patches keep the parameter names its patches read,
// one overload each, and are never inlined.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using TMPro;
using UnityEngine;

public enum DamageType { Other }

public class Controller : MonoBehaviour
{
    public int playerID;
    public bool isAI;
    public PlayerActionSet PlayerActions;
    /// Who dealt the last hit.
    public Controller damager;
}

public class BotDevice : InputDevice { }

public class CharacterInformation : MonoBehaviour
{
    public Material myMaterial;
}

public class SetColorWhenDamaged : MonoBehaviour
{
    public Color startColor;
}

public class DamagerHolder : MonoBehaviour
{
    public Controller damager;
}

public class TeamHolder : MonoBehaviour
{
    public int team;
}

public class MatchmakingHandler
{
    public static bool IsNetworkMatch;
}

public class ControllerHandler : MonoBehaviour
{
    public static ControllerHandler Instance;
    public List<Controller> players = new();
    public Material[] colors;
    void Awake() => Instance = this;
}

public class PauseAnimation
{
    /// True while the pause menu is not showing.
    public bool state1 = true;
}

public class PauseManager : MonoBehaviour
{
    public static bool isPaused;
    public PauseAnimation pauseAnim;
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static bool stillInMenu = true, inFight;
    public List<Controller> playersAlive = new();
    public TextMeshProUGUI winText;
    void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayer(Controller playerToKill)
    {
        playersAlive.Remove(playerToKill);
        if (inFight && playersAlive.Count == 1) AllButOnePlayersDied();
    }

    /// Ends the round.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AllButOnePlayersDied() => inFight = false;
}

public class HealthHandler : MonoBehaviour
{
    public float health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(float damage, Controller damager, DamageType type, bool playParticles, Vector3 point, Vector3 direction)
    {
        if (health <= 0f) return;
        health -= damage;
        var player = GetComponent<Controller>();
        if (player == null) return;
        player.damager = damager;
        if (health <= 0f) GameManager.Instance.KillPlayer(player);
    }
}

public class Explosion : MonoBehaviour
{
    public Controller damager;
    public float radius = 1f, damage = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Explode()
    {
        foreach (var h in FindObjectsOfType<HealthHandler>())
            if ((h.transform.position - transform.position).sqrMagnitude <= radius * radius)
                h.TakeDamage(damage, damager, DamageType.Other, true, h.transform.position, Vector3.zero);
    }
}

public class SpawnObject : MonoBehaviour
{
    /// Sets off an ownerless explosion where it is.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GO()
    {
        var blast = new GameObject("Explosion").AddComponent<Explosion>();
        blast.transform.position = transform.position;
        blast.Explode();
    }
}

public class CollisionDamage : MonoBehaviour
{
    public float damage = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollisionEnter(Collision collision)
    {
        var h = collision.gameObject.GetComponent<HealthHandler>();
        if (h != null) h.TakeDamage(damage, null, DamageType.Other, true, h.transform.position, Vector3.zero);
    }
}
