/*
 * Holds the outcome of one interaction in the item config. The constructor sets defaults, and a
 * static property supplies one lazily created default instance.
 */
using System;
using DRARITEC.Audio;
using UnityEngine;

namespace DRARITEC.Config
{
  public class InteractionResult
  {
    private static InteractionResult _noInteraction;
    [Tooltip("Стейты позволяющие создание обЪекта")]
    public String FirstAllowState;
    [Tooltip("Стейты позволяющие создание обЪекта")]
    public String SecondAllowState;
    [Tooltip("Тип взаимодействия")]
    public InteractionType Interaction;
    [Tooltip("Результат взаимодействия")]
    public String Result;
    [Tooltip("Сколько объектов нужно создать")]
    public Int32 Quantity;
    [Tooltip("Какие объекты нужно уничтожить, а какие нужно оставить")]
    public InteractionKeepStatus KeepStatus;
    [Tooltip("Состояние  объекта при его создании")]
    public String ObjectState;
    [Tooltip("Звук")]
    public Sound Sound;

    /// <summary>
    /// Defaults are an empty result, no interaction type, one object, both destroyed and the
    /// interaction sound. The two allow states and ObjectState stay null.
    /// </summary>
    public InteractionResult()
    {
      this.Result = String.Empty;
      this.Interaction = InteractionType.None;
      this.Quantity = 1;
      this.KeepStatus = InteractionKeepStatus.DestroyBoth;
      this.Sound = Sound.Interaction;
    }

    /// <summary>
    /// The instance is created on first read and then reused, so every caller gets the same object,
    /// and changing its fields changes them for all callers.
    /// </summary>
    public static InteractionResult NoInteraction
    {
      get
      {
        if (InteractionResult._noInteraction == null)
          InteractionResult._noInteraction = new InteractionResult();
        return InteractionResult._noInteraction;
      }
    }
  }
}
