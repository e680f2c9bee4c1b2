/*
 * Holds one item's entry in the item config, which ItemsConfig deserializes from JSON into a
 * dictionary keyed by item id. The constructor gives each array and dictionary an empty value, so
 * fields absent from the data stay empty rather than null. Scalars such as GenerateMax,
 * CreationLimit and the enum fields keep their type defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.Config
{
  public class ItemInfo
  {
    [Tooltip("Cписок тегов объектов, на которых нельзя расположить предмет")]
    public String[] CantBePlacedAt;
    /// <summary>
    /// An ItemType value that can be tested bit by bit with ItemTypeHelper.
    /// </summary>
    [Tooltip("Характеристики объекта")]
    public ItemType Type;
    [Tooltip("Класть ли объект на бок (при срывании) и если да на какой")]
    public RotateState RotateState;
    [Tooltip("Как ведет себя объект, когда его поставят в воду")]
    public FloatMethod FloatMethod;
    [Tooltip("Сколько генератор сможет сгенерировать объектов данного типа")]
    public Int32 GenerateMax;
    [Tooltip("Лимит для перерсоздавания")]
    public Int32 CreationLimit;
    [Tooltip("Possible Creations")]
    public Dictionary<String, Creation> Creations;
    /// <summary>
    /// Keys are other item ids. ItemsConfig.IsItemUsingAsSubject reports whether an id is a key
    /// here in any item.
    /// </summary>
    [Tooltip("Список взаимодействий")]
    public Dictionary<String, InteractionResult> Interactions;
    [Tooltip("Список изменений стейтов")]
    public Dictionary<String, List<StateChange>> StateChanges;
    [Tooltip("Является ли объект двуручным - и если является, то как он себя ведет")]
    public HandState HandState;
    [Tooltip("Можно ли из объекта создать новый объект")]
    public String[] CraftItems;

    public ItemInfo()
    {
      this.CantBePlacedAt = new String[0];
      this.Creations = new Dictionary<String, Creation>(0);
      this.Interactions = new Dictionary<String, InteractionResult>(0);
      this.StateChanges = new Dictionary<String, List<StateChange>>(0);
      this.CraftItems = new String[0];
    }
  }
}
