/*
 * Builds server requests for the game client. Each public static method creates a NetRequest
 * through newRequest, sets the request type to GET or POST on its NetRequestBuilder, adds named
 * parameters and returns the request without sending it. Parameters come from the method's
 * arguments or from global state read at build time, such as GameSave.PlayerID, the device
 * identifier, the locale and the dungeon manager, so a request reflects the game state at the
 * moment it is built. Some builders also attach response callbacks that parse the reply into
 * player, inventory, shop, town, billing or debug data, or set blocking and resend options. The
 * factory keeps no fields of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Pelrania
{
  public class NetRequestFactory
  {
    #region Local functions
    /// <summary>
    /// Shared first step of every builder: it creates a NetRequestBuilder from the explicit string
    /// conversion of the url and stores both the url and that builder on a new NetRequest. The
    /// public methods set Type and parameters directly on request.Builder, so each of them relies
    /// on this method having filled Builder.
    /// </summary>
    private static NetRequest newRequest(NetRequestURL url)
    {
      NetRequestBuilder builder  = new NetRequestBuilder((string)url);
      return new NetRequest() { Url = url, Builder = builder };
    }
    #endregion //Local functions

    #region Muchika requests
    /// <summary>
    /// The only builder here that adds the player id conditionally, so a connection check can be
    /// built before a valid id has been saved.
    /// </summary>
    public static NetRequest BuildCheckConnectionRequest()
    {
      NetRequest request = newRequest(NetRequestURL.CheckConnection);
      request.Builder.Type = NetRequestType.GET;

      // A player with no valid saved id still gets a request; it carries only version, platform,
      // ts and locale.
      if (GameSave.IsPlayerIDValid())
      {
        request.Builder.AddParam("id", GameSave.PlayerID);
      }

      // The version and platform values are literals, and "android" is also written out in the
      // login, messages and product list builders, so a platform change has to be made in each of
      // those places.
      request.Builder.AddParam("version", "1.62");
      request.Builder.AddParam("platform", "android");
      // Ticks counts 100-nanosecond intervals in UTC, so two checks built one second apart differ
      // by 10,000,000. A fresh value is taken each time the request is built.
      request.Builder.AddParam("ts", DateTime.UtcNow.Ticks);
      request.Builder.AddParam("locale", LocaleManager.GetLocale());
      
      return request;
    }

    /// <summary>
    /// Posts only the saved player id; no device or token value is added here.
    /// </summary>
    public static NetRequest BuildRefreshTokenRequest()
    {
      NetRequest request = newRequest(NetRequestURL.RefreshToken);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      return request;
    }

    /// <summary>
    /// Carries no parameters at all, not even a player id, so it can be built in any state.
    /// </summary>
    public static NetRequest BuildGetTimeRequest()
    {
      NetRequest request = newRequest(NetRequestURL.GetTime);
      request.Builder.Type = NetRequestType.GET;
      return request;
    }

    /// <summary>
    /// Identifies the session by saved player id plus the device identifier, with locale and
    /// platform read at build time.
    /// </summary>
    public static NetRequest BuildLoginRequest()
    {
      NetRequest request = newRequest(NetRequestURL.Login);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("deviceid", SystemInfo.deviceUniqueIdentifier);
      request.Builder.AddParam("locale", LocaleManager.GetLocale());
      request.Builder.AddParam("platform", "android");
      return request;
    }

    /// <summary>
    /// deviceID names the device being logged out. Leaving it null means this device, so a call
    /// with null and a call with the local identifier build the same request.
    /// </summary>
    public static NetRequest BuildLogoutRequest(string deviceID = null)
    {
      NetRequest request = newRequest(NetRequestURL.Logout);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("deviceid", deviceID ?? SystemInfo.deviceUniqueIdentifier);

      // Dungeon records are attached only when the logged-out device is this device, whether
      // passed explicitly or by the default null, and a dungeon is loaded.
      if ((deviceID ?? SystemInfo.deviceUniqueIdentifier) == SystemInfo.deviceUniqueIdentifier && DungeonMng.GetInstance().IsDungeonLoaded)
      {
        // The recorder's Records object is handed to the builder as it is at build time; later
        // records are not included.
        request.Builder.AddParam("dungeon", DungeonMng.GetInstance().Recorder.Records);
      }

      return request;
    }

    /// <summary>
    /// Posts only the saved player id.
    /// </summary>
    public static NetRequest BuildCheckinRequest()
    {
      NetRequest request = newRequest(NetRequestURL.Checkin);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      return request;
    }

    /// <summary>
    /// The id parameter is always the local player, while playerID selects whose timeline is read
    /// through timelineid. start is always sent, 0 by default.
    /// </summary>
    public static NetRequest BuildGetTimelineRequest(string playerID, int start = 0, int num = 0, bool full = false)
    {
      NetRequest request = newRequest(NetRequestURL.GetTimeline);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("timelineid", playerID);
      request.Builder.AddParam("start", start);

      // count is added only for a positive num. With num = 10 the request carries count=10; with
      // the default 0, or any negative value, it has no count parameter.
      if (num > 0)
      {
        request.Builder.AddParam("count", num);
      }

      // full is passed as a bool here, while the following and follower list builders pass the
      // string form of their flag.
      request.Builder.AddParam("full", full);
      return request;
    }

    /// <summary>
    /// Same id and timelineid pairing as the timeline request, with an event key. full defaults to
    /// true here, the opposite of the timeline default.
    /// </summary>
    public static NetRequest BuildGetSubEventsRequest(string playerID, string eventKey, bool full = true)
    {
      NetRequest request = newRequest(NetRequestURL.GetSubEvents);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("timelineid", playerID);
      request.Builder.AddParam("key", eventKey);
      request.Builder.AddParam("full", full);
      return request;
    }

    /// <summary>
    /// Sends every new-player field nested in a single newPlayerRequest parameter instead of
    /// separate parameters.
    /// </summary>
    public static NetRequest BuildRegisterPlayerRequest(string name, PlayerJob job, PlayerGender gender, IDictionary avatarParts)
    {
      NetRequest request = newRequest(NetRequestURL.CreatePlayer);
      request.Builder.Type = NetRequestType.POST;
      // A Dictionary<string, object> used through the non-generic IDictionary, so values of mixed
      // types, including the avatarParts dictionary, can be stored. Add throws on a repeated key;
      // the six keys here are distinct literals.
      IDictionary playerData = new Dictionary<string, object>();
      playerData.Add("name", name);
      // Job and gender are sent as their enum member names through ToString, not as numbers.
      playerData.Add("job", job.ToString());
      playerData.Add("gender", gender.ToString());
      playerData.Add("deviceID", SystemInfo.deviceUniqueIdentifier);
      // The Facebook id is read from the service when the request is built, so it reflects
      // whatever that service holds at that moment.
      playerData.Add("facebookID", FacebookServiceLocator.GetService().FacebookID);
      playerData.Add("avatarParts", avatarParts);

      request.Builder.AddParam("newPlayerRequest", playerData);

      // The registration reply is handed to PlayerDataHelper.ParseRegisterPlayer, so callers that
      // add their own callbacks get both.
      request.Callback    += new NetRequest.NetCallback(PlayerDataHelper.ParseRegisterPlayer);
      return request;
    }

    /// <summary>
    /// The id parameter is the argument rather than the saved id, so any player's data can be
    /// requested through it.
    /// </summary>
    public static NetRequest BuildGetPlayerDataRequest(string playerID)
    {
      NetRequest request = newRequest(NetRequestURL.GetPlayerData);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// The local player id goes in id, and the players whose avatars are wanted go in ids as a
    /// list. getAccessory is always sent, false by default.
    /// </summary>
    public static NetRequest BuildGetAvatarsRequest(IList<string> playerIDs, bool getAccessory = false)
    {
      NetRequest request = newRequest(NetRequestURL.GetAvatar);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("ids", playerIDs);
      request.Builder.AddParam("getAccessory", getAccessory);
      return request;
    }

    /// <summary>
    /// Both the target id and the avatarParts dictionary come from the caller, with no value read
    /// from GameSave.
    /// </summary>
    public static NetRequest BuildSetAvatarRequest(string playerID, IDictionary avatarParts)
    {
      NetRequest request = newRequest(NetRequestURL.SetAvatar);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("avatarParts", avatarParts);
      return request;
    }

    /// <summary>
    /// Either filter may be given, or both; when both are non-null, both keys and ids are added to
    /// the same request.
    /// </summary>
    public static NetRequest BuildGetSnapshotsRequest(IEnumerable<string> snapshotKeys = null, IEnumerable<string> playerIDs = null)
    {
      // The assertion expresses the rule that at least one of the two lists must be supplied.
      solritor.Debug.Assert(!(snapshotKeys == null && playerIDs == null));
      NetRequest request = newRequest(NetRequestURL.GetSnapshot);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);

      if (snapshotKeys != null)
      {
        request.Builder.AddParam("keys", snapshotKeys);
      }

      if (playerIDs != null)
      {
        request.Builder.AddParam("ids", playerIDs);
      }

      return request;
    }

    /// <summary>
    /// flagChanges is turned into a JSON string here before it is added, while finishedFlags is
    /// handed to the builder as a list object.
    /// </summary>
    public static NetRequest BuildUpdateEventFlagsRequest(string playerID, IDictionary flagChanges, IList<string> finishedFlags = null)
    {
      NetRequest request = newRequest(NetRequestURL.UpdateEventFlags);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("flagChanges", Json.Serialize(flagChanges, false));

      // finishedFlags is added only when non-null; an empty list is still sent.
      if (finishedFlags != null)
      {
        request.Builder.AddParam("finishedFlags", finishedFlags);
      }

      return request;
    }

    /// <summary>
    /// The caller supplies the acting player in id and the player to follow in followid.
    /// </summary>
    public static NetRequest BuildFollowPlayerRequest(string playerID, string followID)
    {
      NetRequest request = newRequest(NetRequestURL.FollowPlayer);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("followid", followID);
      return request;
    }

    /// <summary>
    /// Mirrors the follow request, with the target under unfollowid.
    /// </summary>
    public static NetRequest BuildUnfollowPlayerRequest(string playerID, string unfollowID)
    {
      NetRequest request = newRequest(NetRequestURL.UnfollowPlayer);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("unfollowid", unfollowID);
      return request;
    }

    /// <summary>
    /// The local player goes in id and the player whose following list is read goes in followid.
    /// full is sent as the string from bool.ToString, which is "True" or "False".
    /// </summary>
    public static NetRequest BuildGetFollowingListRequest(string playerID, bool full = false)
    {
      NetRequest request = newRequest(NetRequestURL.GetFollowingList);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("followid", playerID);
      request.Builder.AddParam("full", full.ToString());
      return request;
    }

    /// <summary>
    /// Same parameters as the following list request, including the followid name for the target,
    /// but a different url.
    /// </summary>
    public static NetRequest BuildGetFollowerListRequest(string playerID, bool full = false)
    {
      NetRequest request = newRequest(NetRequestURL.GetFollowerList);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("followid", playerID);
      request.Builder.AddParam("full", full.ToString());
      return request;
    }

    /// <summary>
    /// Three overloads share the SetParty url. This one sends a list under party for the given
    /// player; the other two send a string-to-string map under partySnapshots.
    /// </summary>
    public static NetRequest BuildSetPartyRequest(string playerID, IList partyList)
    {
      NetRequest request = newRequest(NetRequestURL.SetParty);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("party", partyList);
      return request;
    }

    /// <summary>
    /// Uses the saved player id; the overload below takes the id as an argument and is otherwise
    /// the same.
    /// </summary>
    public static NetRequest BuildSetPartyRequest(IDictionary<string, string> partySnapshots)
    {
      NetRequest request      = newRequest(NetRequestURL.SetParty);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("partySnapshots", partySnapshots);
      return request;
    }

    /// <summary>
    /// The explicit playerID overload for partySnapshots, which lets the caller set a party for an
    /// id other than the saved one.
    /// </summary>
    public static NetRequest BuildSetPartyRequest(string playerID, IDictionary<string, string> partySnapshots)
    {
      NetRequest request = newRequest(NetRequestURL.SetParty);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("partySnapshots", partySnapshots);
      return request;
    }

    /// <summary>
    /// The party is looked up by the given id alone.
    /// </summary>
    public static NetRequest BuildGetPartyRequest(string playerID)
    {
      NetRequest request = newRequest(NetRequestURL.GetParty);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// Searches by name on behalf of the saved player, asking for up to num results; num is always
    /// sent, 20 unless given.
    /// </summary>
    public static NetRequest BuildGetPlayerByNameRequest(string playerName, int num = 20)
    {
      NetRequest request = newRequest(NetRequestURL.GetPlayerByName);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("name", playerName);
      request.Builder.AddParam("num", num);
      return request;
    }

    /// <summary>
    /// Same shape as the name search, with searchid in place of name and the same default num of
    /// 20.
    /// </summary>
    public static NetRequest BuildGetPlayerBySearchIDRequest(string searchID, int num = 20)
    {
      NetRequest request = newRequest(NetRequestURL.GetPlayerBySearchID);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("searchid", searchID);
      request.Builder.AddParam("num", num);
      return request;
    }

    /// <summary>
    /// The selected consumable ids are sent as a list under consumables for the given player.
    /// </summary>
    public static NetRequest BuildSetSelectedConsumablesRequest(string playerID, IList<string> items)
    {
      NetRequest request = newRequest(NetRequestURL.SetSelectedConsumables);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("consumables", items);
      return request;
    }

    /// <summary>
    /// Reads back the selection stored by the request above for the given player.
    /// </summary>
    public static NetRequest BuildGetSelectedConsumablesRequest(string playerID)
    {
      NetRequest request = newRequest(NetRequestURL.GetSelectedConsumables);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// The reply is parsed by PlayerDataHelper.ParseGetInventory. The exchange builders below
    /// attach the same parser, so their replies update the inventory through the same path.
    /// </summary>
    public static NetRequest BuildGetInventoryRequest(string playerID)
    {
      NetRequest request = newRequest(NetRequestURL.GetInventory);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);

      request.Callback += new NetRequest.NetCallback(PlayerDataHelper.ParseGetInventory);
      return request;
    }

    /// <summary>
    /// Every part after playerID is optional and is added only when supplied. For example, a call
    /// with an items dictionary of one entry, equipment left null and shopID left empty sends just
    /// id and items.
    /// </summary>
    public static NetRequest BuildAddItemsRequest(string playerID,
                                                  IDictionary<string, int> items       = null,
                                                  IDictionary<string, string> equipment  = null,
                                                  string shopID = "") 
    {
      NetRequest request = newRequest(NetRequestURL.AddItems);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);

      // The null check only skips a missing dictionary; an empty but non-null dictionary is still
      // sent.
      if (items != null)
      {
        request.Builder.AddParam("items", items);
      }

      if (equipment != null)
      {
        request.Builder.AddParam("equipment", equipment);
      }

      // IsNullOrEmpty treats null and the empty default alike, so neither adds shopid.
      if (!string.IsNullOrEmpty(shopID))
      {
        request.Builder.AddParam("shopid", shopID);
      }

      return request;
    }

    /// <summary>
    /// Same optional-parameter rules as BuildAddItemsRequest, sent to the RemoveItems url.
    /// </summary>
    public static NetRequest BuildRemoveItemsRequest(string playerID, 
                                                     IDictionary<string, int> items       = null,
                                                     IDictionary<string, string> equipment  = null,
                                                     string shopID = "")
    {
      NetRequest request = newRequest(NetRequestURL.RemoveItems);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);

      if (items != null)
      {
        request.Builder.AddParam("items", items);
      }

      if (equipment != null)
      {
        request.Builder.AddParam("equipment", equipment);
      }

      if (!string.IsNullOrEmpty(shopID))
      {
        request.Builder.AddParam("shopid", shopID);
      }

      return request;
    }

    /// <summary>
    /// Sends the requested number of extra inventory slots as numslots for the given player.
    /// </summary>
    public static NetRequest BuildAddInventorySlotsRequest(string playerID, int numSlots)
    {
      NetRequest request = newRequest(NetRequestURL.AddInventorySlots);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("numslots", numSlots);
      request.Callback   += null;
      return request;
    }

    /// <summary>
    /// Same parameters as the inventory slot request, sent to the AddFollowSlots url.
    /// </summary>
    public static NetRequest BuildAddFollowSlotsRequest(string playerID, int numSlots)
    {
      NetRequest request = newRequest(NetRequestURL.AddFollowSlots);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("numslots", numSlots);
      request.Callback += null;
      return request;
    }

    /// <summary>
    /// Unlike the item builders, this one sends all eleven parameters on every call, whatever the
    /// SynthesisType. Optional strings go out as empty strings and quantity as 1 when not given.
    /// </summary>
    public static NetRequest BuildSynthesizeItemsRequest(string playerID, string shopID, string slotID, SynthesisType type,
                                                         string itemID   = "",
                                                         string key      = "",
                                                         string itemID1  = "",
                                                         string itemID2  = "",
                                                         string key1     = "",
                                                         string key2     = "",
                                                         int    quantity = 1)
    {
      NetRequest request = newRequest(NetRequestURL.SynthesizeItems);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("shopid", shopID);
      request.Builder.AddParam("slotid", slotID);
      // The enum value itself is handed to the builder here, whereas the job and gender builders
      // pass ToString output.
      request.Builder.AddParam("type", type);
      request.Builder.AddParam("itemid", itemID);
      request.Builder.AddParam("key", key);
      request.Builder.AddParam("itemid1", itemID1);
      request.Builder.AddParam("itemid2", itemID2);
      request.Builder.AddParam("key1", key1);
      request.Builder.AddParam("key2", key2);
      request.Builder.AddParam("quantity", quantity);
      return request;
    }

    /// <summary>
    /// The shopid and slotid pair names the same synthesis slot used when the synthesis was
    /// started.
    /// </summary>
    public static NetRequest BuildGetSynthesisResultRequest(string playerID, string shopID, string slotID)
    {
      NetRequest request = newRequest(NetRequestURL.GetSynthesisResult);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("shopid", shopID);
      request.Builder.AddParam("slotid", slotID);
      return request;
    }
    
    /// <summary>
    /// All four item and key strings are always sent, empty when not given, with no check on which
    /// pair is filled.
    /// </summary>
    public static NetRequest BuildGetFusionPreviewRequest(string playerID, 
                                                          string itemID1   = "",
                                                          string itemID2   = "",
                                                          string key1      = "",
                                                          string key2      = "")
    {
      NetRequest request = newRequest(NetRequestURL.GetFusionPreview);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("itemid1", itemID1);
      request.Builder.AddParam("itemid2", itemID2);
      request.Builder.AddParam("key1", key1);
      request.Builder.AddParam("key2", key2);
      return request;
    }

    /// <summary>
    /// numhours is sent as given; no range check is made here.
    /// </summary>
    public static NetRequest BuildReduceSynthesisTimeRequest(string playerID, string slotID, int numHours)
    {
      NetRequest request = newRequest(NetRequestURL.ReduceSynthesisTime);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("slotid", slotID);
      request.Builder.AddParam("numhours", numHours);
      return request;
    }

    /// <summary>
    /// The equipment map always holds all six keys. A slot left at its default is sent with an
    /// empty string, not omitted, so every slot is stated in every request.
    /// </summary>
    public static NetRequest BuildSetEquippedItemsRequest(string playerID,
                                                          string rightHandID   = "",
                                                          string rightHandKey  = "",
                                                          string leftHandID    = "",
                                                          string leftHandKey  = "",
                                                          string bodyID        = "",
                                                          string bodyKey       = "")
    {
      NetRequest request = newRequest(NetRequestURL.SetEquippedItems);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);

      // A Dictionary<string, string> used through IDictionary; the builder receives it as a single
      // equipment parameter.
      IDictionary equipment = new Dictionary<string, string>();
      equipment.Add("rightHandID", rightHandID);
      equipment.Add("rightHandKey", rightHandKey);
      equipment.Add("leftHandID", leftHandID);
      equipment.Add("leftHandKey", leftHandKey);
      equipment.Add("bodyID", bodyID);
      equipment.Add("bodyKey", bodyKey);

      request.Builder.AddParam("equipment", equipment);
      return request;
    }

    /// <summary>
    /// isBodyEquipDisp is the first parameter so that the five accessory ids after playerID can all
    /// keep optional defaults.
    /// </summary>
    public static NetRequest BuildSetEquippedAccessoriesRequest(bool isBodyEquipDisp, string playerID, string headID = "", string faceID = "", string backID = "", string neckID = "", string innerID = "")
    {
      NetRequest request = newRequest(NetRequestURL.SetEquippedAccessories);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);

      // Keys here are AccessoryItemType values rather than strings, so how they appear on the wire
      // depends on how the builder serializes enum keys. All five slots are always present, empty
      // when not given.
      IDictionary equipment = new Dictionary<AccessoryItemType, string>();
      equipment.Add(AccessoryItemType.Head, headID);
      equipment.Add(AccessoryItemType.Face, faceID);
      equipment.Add(AccessoryItemType.Back, backID);
      equipment.Add(AccessoryItemType.Neck, neckID);
      equipment.Add(AccessoryItemType.Inner, innerID);

      request.Builder.AddParam("equipAccessories", equipment);
      request.Builder.AddParam("isBodyEquipDisp", isBodyEquipDisp);
      return request;
    }

    /// <summary>
    /// The current dungeon is looked up by the given id alone.
    /// </summary>
    public static NetRequest BuildGetCurrentDungeonRequest(string playerID)
    {
      NetRequest request = newRequest(NetRequestURL.GetCurrentDungeon);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// The current battle league is looked up by the given id alone.
    /// </summary>
    public static NetRequest BuildGetCurrentBattleLeagueRequest(string playerID)
    {
      NetRequest request      = newRequest(NetRequestURL.GetCurrentBattleLeague);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// The log is taken from the dungeon manager's recorder at build time, so building this request
    /// after the recorder is cleared would send an empty log.
    /// </summary>
    public static NetRequest BuildExitDungeonRequest(string playerID)
    {
      NetRequest request      = newRequest(NetRequestURL.ExitDungeon);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("log", DungeonMng.GetInstance().Recorder.Records);
      return request;
    }

    /// <summary>
    /// With ResendPolicy IGNORE the request is marked not to be resent. Its battleLeague value is
    /// read from GameSave.DungeonProgress, the same field the dungeon save below sends.
    /// </summary>
    public static NetRequest BuildSaveBattleLeagueProgressRequest(bool force = false)
    {
      NetRequest request      = newRequest(NetRequestURL.SaveBattleLeagueProgress);
      request.Builder.ResendPolicy = NetRequestResendPolicy.IGNORE;
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      // Without force, progress is attached only while a dungeon is loaded. With force false and
      // no dungeon loaded the request carries only id; with force true the progress is added
      // whatever the dungeon state.
      if (force || DungeonMng.GetInstance().IsDungeonLoaded)
      {
        request.Builder.AddParam("battleLeague", GameSave.DungeonProgress);
      }
      return request;
    }

    /// <summary>
    /// Same rules as the battle league save, with the progress under the dungeon parameter.
    /// </summary>
    public static NetRequest BuildSaveDungeonProgressRequest(bool force = false)
    {
      NetRequest request      = newRequest(NetRequestURL.SaveDungeonProgress);
      request.Builder.ResendPolicy = NetRequestResendPolicy.IGNORE;
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      if (force || DungeonMng.GetInstance().IsDungeonLoaded)
      {
        request.Builder.AddParam("dungeon", GameSave.DungeonProgress);
      }
      return request;
    }

    /// <summary>
    /// Sends the location string as given, for the given player.
    /// </summary>
    public static NetRequest BuildSetLocationRequest(string playerID, string location)
    {
      NetRequest request      = newRequest(NetRequestURL.SetLocation);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("location", location);
      return request;
    }

    /// <summary>
    /// Sends the job by its enum name plus the same six-key equipment map as
    /// BuildSetEquippedItemsRequest, so every slot is stated together with the job.
    /// </summary>
    public static NetRequest BuildChangeJobRequest(string playerID, PlayerJob job,
                                                   string rightHandID   = "",
                                                   string rightHandKey  = "",
                                                   string leftHandID    = "",
                                                   string leftHandKey  = "",
                                                   string bodyID        = "",
                                                   string bodyKey       = "")
    {
      NetRequest request      = newRequest(NetRequestURL.ChangeJob);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("job", job.ToString());

      IDictionary equipment = new Dictionary<string, string>();
      equipment.Add("rightHandID", rightHandID);
      equipment.Add("rightHandKey", rightHandKey);
      equipment.Add("leftHandID", leftHandID);
      equipment.Add("leftHandKey", leftHandKey);
      equipment.Add("bodyID", bodyID);
      equipment.Add("bodyKey", bodyKey);

      request.Builder.AddParam("equipment", equipment);
      return request;
    }

    /// <summary>
    /// Both the quest chain id and the quest id are always sent.
    /// </summary>
    public static NetRequest BuildClaimQuestRewardRequest(string playerID, string chainID, string questID)
    {
      NetRequest request      = newRequest(NetRequestURL.ClaimQuestReward);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("questchainid", chainID);
      request.Builder.AddParam("questid", questID);
      return request;
    }

    /// <summary>
    /// Posts only the given player id.
    /// </summary>
    public static NetRequest BuildClaimStaminaExpRequest(string playerID)
    {
      NetRequest request      = newRequest(NetRequestURL.ClaimStaminaExp);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// stamina is always sent, 0 when the caller gives no amount.
    /// </summary>
    public static NetRequest BuildRecoverStaminaRequest(int stamina = 0)
    {
      NetRequest request = newRequest(NetRequestURL.RecoverStamina);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("stamina", stamina);
      return request;
    }

    /// <summary>
    /// Sender, recipient and stamp ids are all supplied by the caller.
    /// </summary>
    public static NetRequest BuildSendStampRequest(string playerID, string recipientID, string stampID)
    {
      NetRequest request = newRequest(NetRequestURL.SendStamp);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("recipientid", recipientID);
      request.Builder.AddParam("stampid", stampID);
      return request;
    }

    /// <summary>
    /// Posts only the given player id.
    /// </summary>
    public static NetRequest BuildContinueDungeonRequest(string playerID)
    {
      NetRequest request = newRequest(NetRequestURL.ContinueDungeon);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// messages is added only when a list is given; full and platform are always sent, full being
    /// true by default.
    /// </summary>
    public static NetRequest BuildGetMessagesRequest(IList<string> messageIDs = null, bool full = true)
    {
      NetRequest request = newRequest(NetRequestURL.GetMessages);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);

      if (messageIDs != null)
      {
        request.Builder.AddParam("messages", messageIDs);
      }
      
      request.Builder.AddParam("full", full);
      request.Builder.AddParam("platform", "android");
      return request;
    }

    /// <summary>
    /// Each message id maps to the MessageStatus value to store for it.
    /// </summary>
    public static NetRequest BuildUpdateMessagesRequest(IDictionary<string, MessageStatus> messages)
    {
      NetRequest request      = newRequest(NetRequestURL.UpdateMessages);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("messages", messages);
      return request;
    }

    /// <summary>
    /// All four battle results are always sent together with the saved player id.
    /// </summary>
    public static NetRequest BuildUpdateBattlePointRequest(int orb, int turn, bool isWin, bool isStraightVic)
    {
      NetRequest request      = newRequest(NetRequestURL.UpdateBattlePoint);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id",   GameSave.PlayerID);
      request.Builder.AddParam("orb",  orb);
      request.Builder.AddParam("turn", turn);
      request.Builder.AddParam("isWin", isWin);
      request.Builder.AddParam("isStraightVic", isStraightVic);
      return request;
    }

    /// <summary>
    /// Shares the GetBattleLeagueData url with the next builder; this form carries no parameters at
    /// all.
    /// </summary>
    public static NetRequest BuildGetBattleLeagueDataRequest()
    {
      NetRequest request      = newRequest(NetRequestURL.GetBattleLeagueData);
      request.Builder.Type    = NetRequestType.GET;
      return request;
    }

    /// <summary>
    /// The ids list is the only parameter; no local player id is added.
    /// </summary>
    public static NetRequest BuildGetPlayerBattleLeagueDataRequest(IList<string> playerIDs)
    {
      NetRequest request      = newRequest(NetRequestURL.GetBattleLeagueData);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("ids", playerIDs);
      return request;
    }

    /// <summary>
    /// Posts only the given player id.
    /// </summary>
    public static NetRequest BuildClaimBattlePointRequest(string playerID)
    {
      NetRequest request      = newRequest(NetRequestURL.ClaimBattlePoint);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      return request;
    }

    /// <summary>
    /// Like the dungeon exit, the recorder's records are read at build time and sent under log.
    /// </summary>
    public static NetRequest BuildExitBattleLeagueRequest()
    {
      NetRequest request = newRequest(NetRequestURL.ExitBattleLeague);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("log", DungeonMng.GetInstance().Recorder.Records);
      return request;
    }

    /// <summary>
    /// The destination town id goes under toTownID; the starting point is not sent.
    /// </summary>
    public static NetRequest BuildUseShipMoveRequest(string toTownID)
    {
      NetRequest request      = newRequest(NetRequestURL.UseShipMove);
      request.Builder.Type    = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("toTownID", toTownID);
      return request;
    }

    /// <summary>
    /// stage is always sent. items is added only when non-null, and townid only when neither null
    /// nor empty.
    /// </summary>
    public static NetRequest BuildBuyHidingShopPrizeRequest(string playerID, int stage, IDictionary<string, int> items = null, string townID = "")
    {
      NetRequest request = newRequest(NetRequestURL.BuyHidingShopPrize);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("stage", stage);

      if (items != null)
      {
        request.Builder.AddParam("items", items);
      }

      if (!string.IsNullOrEmpty(townID))
      {
        request.Builder.AddParam("townid", townID);
      }

      return request;
    }

    /// <summary>
    /// Block is set to true, as on the town travel and purchase builders. stamina is always sent, 0
    /// by default.
    /// </summary>
    public static NetRequest BuildGetDungeonInstanceRequest(string playerID, string dungeonID, int stamina = 0)
    {
      NetRequest request      = newRequest(NetRequestURL.GetDungeonInstance);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("dungeonid", dungeonID);
      request.Builder.AddParam("stamina", stamina);
      request.Block = true;
      return request;
    }

    /// <summary>
    /// Source and destination town ids are both required arguments and are sent as given.
    /// </summary>
    public static NetRequest BuildGetTownTravelInstanceRequest(string playerID, string sourceTown, string destTown)
    {
      NetRequest request      = newRequest(NetRequestURL.GetTownTravelInstance);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("source", sourceTown);
      request.Builder.AddParam("dest", destTown);
      request.Block = true;
      return request;
    }

    /// <summary>
    /// ShopData.AddShopData is attached through a method group conversion to the callback delegate,
    /// so the reply is stored as shop data.
    /// </summary>
    public static NetRequest BuildGetShopRequest(string shopID)
    {
      NetRequest request          = newRequest(NetRequestURL.GetShop);
      request.Builder.Type        = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("shopid", shopID);
      request.Callback += ShopData.AddShopData;
      return request;
    }

    /// <summary>
    /// The reply is passed to TownDataHelper.ParseTown.
    /// </summary>
    public static NetRequest BuildGetTownRequest(string townID)
    {
      NetRequest request      = newRequest(NetRequestURL.GetTown);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("townid", townID);
      request.Callback += TownDataHelper.ParseTown;
      return request;
    }

    /// <summary>
    /// location defaults to an empty string and is still sent when left empty.
    /// </summary>
    public static NetRequest BuildGetPlayersInLocationRequest(string playerID, string location = "")
    {
      NetRequest request      = newRequest(NetRequestURL.GetPlayersInLocation);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("location", location);
      return request;
    }

    /// <summary>
    /// Sends no player id; num and isLastWeek are the only parameters.
    /// </summary>
    public static NetRequest BuildGetBattleLeagueRankingRequest(int num, bool isLastWeek = false)
    {
      NetRequest request      = newRequest(NetRequestURL.GetBattleLeagueRanking);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("num", num);
      request.Builder.AddParam("isLastWeek", isLastWeek);
      return request;
    }

    /// <summary>
    /// Carries no parameters.
    /// </summary>
    public static NetRequest BuildGetRankingRewardsRequest()
    {
      NetRequest request      = newRequest(NetRequestURL.GetRankingRewards);
      request.Builder.Type    = NetRequestType.GET;
      return request;
    }

    /// <summary>
    /// A GET request that also carries the consumable list and the current BattleTicketsNum, which
    /// is read from BattleLeagueData when the request is built.
    /// </summary>
    public static NetRequest BuildMatchingForBattleLeagueRequest(bool isUseitem, List<string> consItemList)
    {
      NetRequest request      = newRequest(NetRequestURL.MatchingForBattleLeague);
      request.Builder.Type    = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("isUseItem", isUseitem);
      request.Builder.AddParam("consumableItemList", consItemList);
      request.Builder.AddParam("battleTicketsNum", BattleLeagueData.BattleLeague.BattleTicketsNum);
      // enemyID is added only when the debug menu's BattleLeagueEnemyID collection has at least
      // one entry, and that collection is sent as it stands.
      if (DebugMenu.GetInstance().BattleLeagueEnemyID.Count > 0)
      {
        request.Builder.AddParam("enemyID", DebugMenu.GetInstance().BattleLeagueEnemyID);
      }
      return request;
    }

    /// <summary>
    /// Sends only the saved player id.
    /// </summary>
    public static NetRequest BuildGetShipMoveCostsRequest()
    {
      NetRequest request = newRequest(NetRequestURL.GetShipMoveCosts);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      return request;
    }

    /// <summary>
    /// Carries no parameters.
    /// </summary>
    public static NetRequest BuildGetHidingShopPrizesRequest()
    {
      NetRequest request = newRequest(NetRequestURL.GetHidingShopPrizes);
      request.Builder.Type = NetRequestType.GET;
      return request;
    }

    /// <summary>
    /// Carries no parameters.
    /// </summary>
    public static NetRequest BuildGetBattleCoinExchangeItemsRequest()
    {
      NetRequest request = newRequest(NetRequestURL.GetBattleCoinExchangeItems);
      request.Builder.Type = NetRequestType.GET;
      return request;
    }

    /// <summary>
    /// The exchange entry to buy is named by exchangeID for the saved player.
    /// </summary>
    public static NetRequest BuildBuyBattleCoinExchangeItemsRequest(string exchangeID)
    {
      NetRequest request = newRequest(NetRequestURL.BuyBattleCoinExchangeItem);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("exchangeID", exchangeID);
      return request;
    }

    /// <summary>
    /// Only id and townname are top-level parameters. type and every filter are gathered into one
    /// query dictionary and sent as a single query parameter.
    /// </summary>
    public static NetRequest BuildSearchExchangeRequest(string                              playerID,
                                                        string                              type,
                                                        string                              townName,
                                                        IList<EquipmentItemType>            equipmentTypes  = null,
                                                        IList<Essence>                      essences        = null,
                                                        IDictionary<string, IDictionary<string, int>> parameters = null,
                                                        IList<string>                       skills          = null,
                                                        IList<SkillElement>                 resistances     = null,
                                                        IDictionary<PlayerJob, IDictionary<string, int>> levelReqs = null)
    {
      NetRequest request = newRequest(NetRequestURL.SearchExchange);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("townname", townName);

      // The query holds type first. Each optional filter is added only when non-null, so an absent
      // filter leaves its key out entirely.
      IDictionary query = new Dictionary<string, object>();
      query.Add("type", type);

      if (parameters != null)
      {
        // Each entry of parameters becomes a top-level query key. For example, an entry with key k
        // and a sub-map of minimum values adds query[k] next to type. Because Dictionary.Add
        // throws on a repeated key, a parameters key equal to type or to a later filter name fails
        // when that key is added.
        foreach (var paramPair in parameters)
        {
          query.Add(paramPair.Key, paramPair.Value);
        }
      }
      
      if (skills != null)
      {
        query.Add("skills", skills);
      }

      if (resistances != null)
      {
        query.Add("resistances", resistances);
      }

      if (essences != null)
      {
        // The essences list goes under the key elements, not essences.
        query.Add("elements", essences);
      }

      if (equipmentTypes != null)
      {
        // equipmentTypes is the first optional argument but is added near the end, so query key
        // order differs from argument order.
        query.Add("equipmentTypes", equipmentTypes);
      }

      if (levelReqs != null)
      {
        // levelReqs is keyed by PlayerJob values, so its on-wire form depends on how the builder
        // handles enum keys.
        query.Add("levelReqs", levelReqs);
      }

      request.Builder.AddParam("query", query);
      return request;
    }
    
    /// <summary>
    /// message and key are always sent, empty by default. The reply goes through the inventory
    /// parser, as on the other exchange changes.
    /// </summary>
    public static NetRequest BuildOfferExchangeItemRequest(string playerID,
                                                           string townName,
                                                           string itemID,
                                                           int quantity,
                                                           int price,
                                                           string message   = "",
                                                           string key       = "")
    {
      NetRequest request = newRequest(NetRequestURL.OfferExchangeItem);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("townname", townName);
      request.Builder.AddParam("quantity", quantity);
      request.Builder.AddParam("price", price);
      request.Builder.AddParam("message", message);
      request.Builder.AddParam("key", key);
      request.Builder.AddParam("itemid", itemID);

      request.Callback += new NetRequest.NetCallback(PlayerDataHelper.ParseGetInventory);
      return request;
    }

    /// <summary>
    /// Lists the exchange entries of the named town for the given player.
    /// </summary>
    public static NetRequest BuildGetExchangeItemsRequest(string playerID, string townName)
    {
      NetRequest request = newRequest(NetRequestURL.GetExchangeItems);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("townname", townName);
      return request;
    }

    /// <summary>
    /// The exchange entry is named by key, and the inventory parser handles the reply.
    /// </summary>
    public static NetRequest BuildBuyExchangeItemRequest(string playerID, string key)
    {
      NetRequest request = newRequest(NetRequestURL.BuyExchangeItem);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("key", key);

      request.Callback += new NetRequest.NetCallback(PlayerDataHelper.ParseGetInventory);
      return request;
    }

    /// <summary>
    /// Uses the saved player id, unlike the buy and claim builders, which take it as an argument.
    /// </summary>
    public static NetRequest BuildCancelExchangeItemRequest(string key)
    {
      NetRequest request = newRequest(NetRequestURL.CancelExchangeItem);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("key", key);

      request.Callback += new NetRequest.NetCallback(PlayerDataHelper.ParseGetInventory);
      return request;
    }

    /// <summary>
    /// Same parameters and inventory callback as the buy request, sent to the ClaimExchangeItem
    /// url.
    /// </summary>
    public static NetRequest BuildClaimExchangeItemRequest(string playerID, string key)
    {
      NetRequest request = newRequest(NetRequestURL.ClaimExchangeItem);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("key", key);

      request.Callback += new NetRequest.NetCallback(PlayerDataHelper.ParseGetInventory);
      return request;
    }

    /// <summary>
    /// The town goes under town here, whereas the other exchange builders use townname.
    /// </summary>
    public static NetRequest BuildAddExchangeSlotsRequest(string playerID, int numSlots, string town)
    {
      NetRequest request = newRequest(NetRequestURL.AddExchangeSlots);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", playerID);
      request.Builder.AddParam("numslots", numSlots);
      request.Builder.AddParam("town", town);
      return request;
    }

    /// <summary>
    /// The callback captures presentID and updates local player and inventory state from the reply.
    /// </summary>
    public static NetRequest BuildClaimPresentRequest(string presentID)
    {
      NetRequest request = newRequest(NetRequestURL.ClaimPresent);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("presentid", presentID);
      request.Callback += (response) =>
      {
        var playerData = PlayerMng.GetInstance().MyPlayer;
        var inventoryData = InventoryData.Inventory;

        // The present flag is recorded before any part of the reply is parsed.
        playerData.PresentFlags.Add(presentID);

        // Gold is replaced by the reply value rather than added to, using int.Parse on the value's
        // string form.
        inventoryData.Gold = int.Parse(response["gold"].ToString());
        var itemDictionary = new Dictionary<string, int>();
        // Every reply entry is checked, and only keys that are valid ingredient, consumable or
        // accessory ids become items. For example, a reply with gold 500 and one valid consumable
        // id mapped to 3 sets Gold to 500 and adds that item with count 3; gold itself is skipped
        // unless it is a valid id.
        foreach (var responsePair in response)
        {
          var itemID = responsePair.Key;
          if (IngredientItemData.IsValidID(itemID))
          {
            itemDictionary.Add(itemID, int.Parse(responsePair.Value.ToString()));
          }
          else if (ConsumableItemData.IsValidID(itemID))
          {
            itemDictionary.Add(itemID, int.Parse(responsePair.Value.ToString()));
          }
          else if (AccessoryItemData.IsValidID(itemID))
          {
            itemDictionary.Add(itemID, int.Parse(responsePair.Value.ToString()));
          }
        }
        // All recognised items are added in one AddItems call after the loop.
        inventoryData.AddItems(itemDictionary);
      };
      return request;
    }

    /// <summary>
    /// eventFlag is sent as a dictionary together with the item id.
    /// </summary>
    public static NetRequest BuildClaimEventPresentRequest(string itemID, IDictionary eventFlag)
    {
      NetRequest request = newRequest(NetRequestURL.ClaimEventPresent);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("itemID", itemID);
      request.Builder.AddParam("eventFlag", eventFlag);
      return request;
    }

    /// <summary>
    /// Sends the client's hashes map with no player id, and the caller's callback is the only one
    /// attached.
    /// </summary>
    public static NetRequest BuildCheckDataHashRequest(IDictionary<string, string> hash, NetRequest.NetCallback callback)
    {
      NetRequest request = newRequest(NetRequestURL.CheckDataHash);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("hashes", hash);
      request.Callback += callback;
      return request;
    }

    /// <summary>
    /// The type name is given both to the builder as the typename parameter and to the request
    /// through AddData.
    /// </summary>
    public static NetRequest BuildGetDataRequest(string type, NetRequest.NetCallback callback)
    {
      NetRequest request = newRequest(NetRequestURL.GetTypeData);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("typename", type);
      request.AddData("typename", type);
      request.Callback += callback;
      return request;
    }

    public static NetRequest BuildGetProductListRequest(string locale = "", string currency = "")
    {
      NetRequest request = newRequest(NetRequestURL.GetProductList);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("platform", "android");
      // The product list is set up from productList on every reply. The as cast gives null when
      // that value is not a list.
      request.Callback += (obj) =>
      {
        BillingServiceLocator.GetService().SetupProductList(obj["productList"] as IList);
        // products is optional in the reply and is passed on only when the key is present.
        if (obj.ContainsKey("products"))
        {
          BillingServiceLocator.GetService().SetupProducts(obj["products"] as IDictionary);
        }
      };
      return request;
    }

    /// <summary>
    /// A blocking POST that sends the purchase JSON string as received under purchase.
    /// </summary>
    public static NetRequest BuildProcessPurchaseRequest(string json)
    {
      NetRequest request = newRequest(NetRequestURL.ProcessPurchase);
      request.Block = true;
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("purchase", json);
      return request;
    }

    /// <summary>
    /// Same shape as the process request, sent to the ConsumePurchase url.
    /// </summary>
    public static NetRequest BuildConsumePurchaseRequest(string json)
    {
      NetRequest request = newRequest(NetRequestURL.ConsumePurchase);
      request.Block = true;
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("purchase", json);
      return request;
    }

    /// <summary>
    /// Sends no player id: the Facebook id and the device identifier are the only parameters of
    /// this GET.
    /// </summary>
    public static NetRequest BuildLoginWithFacebookIDRequest()
    {
      NetRequest request = newRequest(NetRequestURL.LoginWithFacebookID);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("facebookID", FacebookServiceLocator.GetService().FacebookID);
      request.Builder.AddParam("deviceID", SystemInfo.deviceUniqueIdentifier);
      return request;
    }

    /// <summary>
    /// Links the saved player id with the current Facebook id and the device identifier.
    /// </summary>
    public static NetRequest BuildFacebookLoginRequest()
    {
      NetRequest request = newRequest(NetRequestURL.FacebookLogin);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("facebookID", FacebookServiceLocator.GetService().FacebookID);
      request.Builder.AddParam("deviceID", SystemInfo.deviceUniqueIdentifier);
      return request;
    }

    /// <summary>
    /// Posts only the saved player id.
    /// </summary>
    public static NetRequest BuildFacebookLogoutRequest()
    {
      NetRequest request = newRequest(NetRequestURL.FacebookLogout);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      return request;
    }

    /// <summary>
    /// The friends' Facebook ids are sent as a list with the saved player id.
    /// </summary>
    public static NetRequest BuildGetFacebookFriendDataRequest(IList<string> facebookIDs)
    {
      NetRequest request = newRequest(NetRequestURL.GetFacebookFriendData);
      request.Builder.Type = NetRequestType.GET;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("facebookIDs", facebookIDs);
      return request;
    }

    /// <summary>
    /// Registers pushID for the pair of saved player id and this device.
    /// </summary>
    public static NetRequest BuildRegisterPushRequest(string pushID)
    {
      NetRequest request = newRequest(NetRequestURL.RegisterPush);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("deviceid", SystemInfo.deviceUniqueIdentifier);
      request.Builder.AddParam("pushid", pushID);
      return request;
    }

    /// <summary>
    /// Unlike registration, the push id is read from the notification service's DeviceToken at
    /// build time instead of being passed in.
    /// </summary>
    public static NetRequest BuildUnregisterPushRequest()
    {
      NetRequest request = newRequest(NetRequestURL.UnregisterPush);
      request.Builder.Type = NetRequestType.POST;
      request.Builder.AddParam("id", GameSave.PlayerID);
      request.Builder.AddParam("deviceid", SystemInfo.deviceUniqueIdentifier);
      request.Builder.AddParam("pushid", NotificationServiceLocator.GetService().DeviceToken);
      return request;
    }

    public static NetRequest BuildGetIDListRequest()
    {
      NetRequest request = newRequest(NetRequestURL.GetIDList);
      request.Builder.Type = NetRequestType.GET;

      // The callback clears the debug menu's PlayerIDs before refilling it, so the list holds only
      // the latest reply.
      request.Callback += (obj) =>
      {
        DebugMenu.GetInstance().PlayerIDs.Clear();
        var idList = (IList)obj["idList"];
        foreach (var id in idList)
        {
          // Each entry is cast to string; an entry of another type throws InvalidCastException and
          // leaves the list partly filled.
          DebugMenu.GetInstance().PlayerIDs.Add((string) id);
        }
      };

      return request;
    }
    #endregion //Muchika requests
  }
}
