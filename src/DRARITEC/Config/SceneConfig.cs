/*
 * Keeps an inspector-filled list pairing scene objects with guid strings and answers lookups by
 * linear search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Unity;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.Config
{
  public class SceneConfig : MonoBehaviour
  {
    [SerializeField]
    private List<GameObject2Guid> _sceneObject2Guid = new List<GameObject2Guid>();

    /// <summary>
    /// Returns the guid of the first matching entry, so later duplicates are never read. It returns
    /// null when the object is not listed.
    /// </summary>
    public String GetGuidForGameObject(SceneObject sceneObject)
    {
      foreach (GameObject2Guid gameObject2Guid in this._sceneObject2Guid)
      {
        if (gameObject2Guid.sceneObject == sceneObject)
          return gameObject2Guid.guid;
      }
      return null;
    }

    public Boolean IsGuidExist(String guid)
    {
      // The comparison is ordinal and case-sensitive.
      return this._sceneObject2Guid.Any(kv => kv.guid == guid);
    }

    [Serializable]
    public class GameObject2Guid
    {
      public SceneObject sceneObject;
      public String guid;
    }
  }
}
