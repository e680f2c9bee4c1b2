using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRARITEC.Unity;
using UnityEngine;

namespace DRARITEC.Config
{
  public class ItemsConfig : IItemsConfig
  {
    private MainConfig _mainConfig;
    private const String Path = "Config/MainConfig";

    /// <summary>
    /// TypeNameHandling.All lets type names in the JSON choose the concrete types that get created.
    /// </summary>
    private void Load()
    {
      using (TextReader textReader = new ResourceReader().OpenFile(ItemsConfig.Path))
        this._mainConfig = JsonUtils.GetObjectFromJson<MainConfig>(textReader.ReadToEnd(), Newtonsoft.Json.TypeNameHandling.All, null);
    }

    /// <summary>
    /// Loads on first call. Returns the exact key, else the first key containing itemId as a
    /// substring, so "cup" also matches "cup_big". Unknown ids log an error and get an empty ItemInfo.
    /// </summary>
    public ItemInfo GetItemInfo(String itemId)
    {
      if (this._mainConfig == null)
        this.Load();
      if (this._mainConfig.ItemInfos.ContainsKey(itemId))
        return this._mainConfig.ItemInfos[itemId];
      foreach (String key in this._mainConfig.ItemInfos.Keys)
      {
        if (key.Contains(itemId))
          return this._mainConfig.ItemInfos[key];
      }
      Debug.LogError("Can't find info for object \"" + itemId + "\"");
      ItemInfo itemInfo = new ItemInfo();
      itemInfo.CantBePlacedAt = new String[0];
      return itemInfo;
    }

    public Boolean IsItemUsingAsSubject(String itemId)
    {
      if (this._mainConfig == null)
        this.Load();
      // True when any item has itemId as an exact interaction key.
      return this._mainConfig.ItemInfos.Values.Any(info => info.Interactions.ContainsKey(itemId));
    }

    private class MainConfig
    {
      public Dictionary<String, ItemInfo> ItemInfos;
    }
  }
}
