/*
 * Describes what killed a player as a death message template with a <player> placeholder, plus the
 * killing Player when one is known. Static factories build the variants, and ToString fills in the
 * victim's nickname.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class DamageSource
{
    public static DamageSource Void = new DamageSource("<player> fell out the world.");
    public static DamageSource Empty = new DamageSource();

    public Player killer;
    public string deathMessage { get; private set; }

    private DamageSource()
    {
        deathMessage = "<player> died.";
    }

    private DamageSource(string _deathMessage)
    {
        deathMessage = _deathMessage;
    }

    public static DamageSource DamageFromPlayer(Player killer)
    {
        // Only player-caused damage sets killer, which PlayerController uses to ignore hits from
        // the player's own shots.
        return new DamageSource("<player> was killed by " + killer.NickName + ".") { killer = killer };
    }

    public static DamageSource DamageFromEnemy(Enemy killer)
    {
        return new DamageSource("<player> was killed by " + killer.Name + ".");
    }

    public static DamageSource CustomMessage(string message)
    {
        return new DamageSource(message);
    }

    public string ToString(Player player)
    {
        // For example, "<player> died." for nickname P1 gives "P1 died."
        return deathMessage.Replace("<player>", player.NickName);
    }
}
