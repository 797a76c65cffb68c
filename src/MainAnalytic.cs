/*
 * Sends gameplay events to Unity Analytics. Each public reporter builds its own parameters and
 * passes them to SendEvent. SendEvent suffixes the event name, caps the parameters at ten with the
 * event-specific ones first, and fills the remaining slots from the player's current survival
 * stats. A shared dictionary holds those stats and is rebuilt on every send. SetUserID forwards an
 * id to Analytics and also keeps it in a static field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public static class MainAnalytic
{
    /// <summary>
    /// Reused by every call. GetDefaultParams clears and refills it, so its contents hold only
    /// until the next send.
    /// </summary>
    static Dictionary<string, object> m_CachedDefaultParameters = new Dictionary<string, object>();
    
    /// <summary>
    /// Private visibility is reported under the Solo names.
    /// </summary>
    private enum ServerVisibilityChangedDirection
    {
        None = 0, SoloToFriends, SoloToPublic, FriendsToSolo, FriendsToPublic, PublicToSolo, PublicToFriends
    }

    static string userId = null;

    /// <summary>
    /// With a null player the dictionary comes back empty, and the event carries only its own
    /// parameters.
    /// </summary>
    static Dictionary<string, object> GetDefaultParams(Player player)
    {
        m_CachedDefaultParameters.Clear();

        if (player != null) {
            m_CachedDefaultParameters.Add("satiety", player.satiety.value);
            m_CachedDefaultParameters.Add("warm", player.warm.value);
            m_CachedDefaultParameters.Add("stamina", player.stamina.value);
            m_CachedDefaultParameters.Add("health", player.Health.value);
            // Survived days are counted per player through the day-night control, using the
            // player's UID.
            m_CachedDefaultParameters.Add("days_count", player.Locator.DayNightControl.GetSurvivedDays(player.UID));
        }

        return m_CachedDefaultParameters;
    }

    public static void SetUserID(string userId)
    {
        Debug.Log("Got analytics user id: " + userId);
        Analytics.SetUserId(userId);
        MainAnalytic.userId = userId;
    }

    /// <summary>
    /// Custom parameters are copied first. Defaults then fill the free slots without overwriting a
    /// custom key. For example, three custom parameters plus the five defaults give eight in total.
    /// Ten custom parameters leave no room for any default, and a custom health value replaces the
    /// player's own.
    /// </summary>
    static void SendEvent(Player player, string eventName, IDictionary<string, object> customParams = null)
    {
        // Every event name gets this suffix, so a death is sent as death_v10+.
        eventName = eventName + "_v10+";
        customParams = customParams ?? new Dictionary<string, object>();
        Dictionary<string, object> resultParams = new Dictionary<string, object>();

        int maxParamsCount = 10;
        int paramsCount = 0;

        foreach (var param in customParams)
        {
            if(paramsCount == maxParamsCount)
                break;

            resultParams[param.Key] = param.Value;
            paramsCount++;
        }

        foreach (var param in GetDefaultParams(player))
        {
            if(paramsCount == maxParamsCount)
                break;
            
            if (resultParams.ContainsKey(param.Key))
                continue;

            resultParams[param.Key] = param.Value;
            paramsCount++;
        }

        var result = Analytics.CustomEvent(eventName, resultParams);
        // A failed send is only logged as a warning and is not retried.
        if (result != AnalyticsResult.Ok)
            Debug.LogWarning("Failure sending anlytics: " + result);
    }
    
    public static void PlayerDied(Player player)
    {
        SendEvent(player, "death");
    }

    public static void DayPassed(Player player)
    {
        SendEvent(player, "day_passed");
    }

    public static void KilledMonster(Player player, string enemyId)
    {
        SendEvent(player, "killed_monster", new Dictionary<string, object>
        {
            { "enemy_id", enemyId }
        });
    }

    public static void KilledPlayer(Player player)
    {
        SendEvent(player, "killed_player");
    }

    public static void LearnedSkill(Player player, Skill skill, int level)
    {
        SendEvent(player, "learned_skill", new Dictionary<string, object>
        {
            { "skill_id", skill.id }, { "level", level }
        });
    }

    public static void RadiostationActivated(Player player)
    {
        SendEvent(player, "radiostation_activated");
    }

    public static void TileOpened(Player player, Index index, string id)
    {
    }

    public static void QuestStepComplete(Player player, string questId, string stepID)
    {
    }

    public static void QuestComplete(Player player, string questID)
    {
        SendEvent(player, "quest_complete", new Dictionary<string, object>
        {
            { "quest_id", questID }
        });
    }

    public static void TutorialStepComplete(Player player, string stepKey, bool wasActive)
    {
        SendEvent(player, "tutorial_step_complete", new Dictionary<string, object>
        {
            { "tutorial_step", stepKey }, { "was_active", wasActive }
        });
    }

    public static void ClientJoined(Player player, bool multiplayer, GameMode mode)
    {
        // Enum values are sent as their names through ToString, so they arrive as text.
        SendEvent(player, "client_joined", new Dictionary<string, object>
        {
            { "multiplayer", multiplayer }, { "game_mode", mode.ToString() }
        });
    }

    public static void NewGame(Player player, ServerVisibility visibility, GameMode mode)
    {
        SendEvent(player, "new_game", new Dictionary<string, object>
        {
            { "server_visibility", visibility.ToString() }, { "game_mode", mode.ToString() }
        });
    }

    public static void LoadGame(Player player, ServerVisibility visibility, GameMode mode)
    {
        SendEvent(player, "load_game", new Dictionary<string, object>
        {
            { "server_visibility", visibility.ToString() }, { "game_mode", mode.ToString() }
        });
    }

    public static void Domesticate(Player player, string creatureId)
    {
        SendEvent(player, "domesticate", new Dictionary<string, object>
        {
            { "creature_id", creatureId }
        });
    }

    public static void WorkshopItemCrafted(Player player, Item item)
    {
        SendEvent(player, "workshop_item_crafted", new Dictionary<string, object>
        {
            { "item_id", item.id }, { "item_count", item.Count }
        });
    }

    public static void TransitStationActivated(Player player, TransitStation destination)
    {
        // The event name is the destination's string form plus _Activated, and SendEvent then adds
        // its own suffix.
        SendEvent(player, destination + "_Activated");
    }

    public static void TransitCartUsed(Player player, TransitStation from, TransitStation to)
    {
        SendEvent(player, "station_used", new Dictionary<string, object>
        {
            {"from", from.ToString()}, {"to", to.ToString()}
        });
    }

    public static void TutorialWindowUsed(Player player, bool tutorialSkipped)
    {
        SendEvent(player, "tutorial_window_used", new Dictionary<string, object>
        {
            { "tutorial_skipped", tutorialSkipped }
        });
    }

    public static void TutorialSkippedFromMenu(Player player)
    {
        SendEvent(player, "tutorial_skipped_from_menu");
    }

    public static void PlayerSelected(Player player, PlayerCharacter playerCharacter)
    {
        SendEvent(player, "player_selected", new Dictionary<string, object>
        {
            { "player_character", playerCharacter.ToString() }
        });
    }

    /// <summary>
    /// Any pair not listed here, including an unchanged visibility, is sent as None.
    /// </summary>
    public static void ServerVisibilityChanged(Player player, ServerVisibility from, ServerVisibility to)
    {
        var direction = ServerVisibilityChangedDirection.None;
        if (from == ServerVisibility.Private)
        {
            if(to == ServerVisibility.Friends)
                direction = ServerVisibilityChangedDirection.SoloToFriends;
            else if(to == ServerVisibility.Public)
                direction = ServerVisibilityChangedDirection.SoloToPublic;
        } else if (from == ServerVisibility.Friends)
        {
            if(to == ServerVisibility.Private)
                direction = ServerVisibilityChangedDirection.FriendsToSolo;
            else if(to == ServerVisibility.Public)
                direction = ServerVisibilityChangedDirection.FriendsToPublic;
        } else if (from == ServerVisibility.Public)
        {
            if(to == ServerVisibility.Private)
                direction = ServerVisibilityChangedDirection.PublicToSolo;
            else if(to == ServerVisibility.Friends)
                direction = ServerVisibilityChangedDirection.PublicToFriends;
        }

        SendEvent(player, "server_visibility_changed", new Dictionary<string, object>
        {
            { "change_direction", direction.ToString() }
        });
    }
}
