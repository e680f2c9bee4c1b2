using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Manipulation.Controllers;

namespace DRARITEC.Hint
{
    /// <summary>
    /// A hint read from Config/HintsConfig; the kind comes from the entry's $type.
    /// </summary>
    public class HintData
    {
        public string Id;
        /// <summary>
        /// Scene name to whether the hint is used there.
        /// </summary>
        public Dictionary<string, bool> IntencityForScene = new Dictionary<string, bool>();
        public bool PayHint;
        /// <summary>
        /// Whether showing the hint makes the HintObjectManager named NameObject create its
        /// object for Lifetime seconds.
        /// </summary>
        public bool CreateObject;
        public string NameObject;
        public float Lifetime;
        /// <summary>
        /// Hero name to whether that hero may own the hint.
        /// </summary>
        public Dictionary<string, bool> PermanentOwner = new Dictionary<string, bool>();

        public CharacterMovableObject Owner { get; set; }
        public bool IsSatisfied { get; set; }

        /// <summary>
        /// Raised by OnSatisfied; the popup showing the hint hides.
        /// </summary>
        public event Action Satisfied;

        /// <summary>
        /// Works out the hint's flags from the objects the hints look at.
        /// </summary>
        public virtual void UpdateData()
        {
        }

        public void OnSatisfied()
        {
            IsSatisfied = true;
            Satisfied?.Invoke();
        }

        /// <summary>
        /// A movable object, a child of STATIC or an object a hint created, by name.
        /// </summary>
        protected static bool ObjectExists(string name)
        {
            return HintManager.MovableObjects.Any(m => m && m.name == name) || HintManager.StaticObjects.Contains(name) || HintManager.TempObjects.Contains(name);
        }

        protected static string[] SplitList(string list)
        {
            return string.IsNullOrEmpty(list) ? new string[0] : list.Split(',');
        }
    }

    /// <summary>
    /// Shown when ObjectId is put into the slot SlotId while the hint SatisfactionHintId is unmet.
    /// </summary>
    public class GameplayHintData : HintData
    {
        public string ObjectId;
        public string SlotId;
        public string SatisfactionHintId;

        public GameplayHintData SatisfactionHint { get; set; }
    }

    /// <summary>
    /// Shown on the cycle to a hero when the objects it needs exist.
    /// </summary>
    public class RandomHintData : HintData
    {
        public bool Animated;

        public bool AtLeastOneRequiredObjectExists { get; protected set; } = true;
        public bool AtLeastOneRequiredInstrumentExists { get; protected set; } = true;
    }

    /// <summary>
    /// Tap TapObject.
    /// </summary>
    public class UseTapHintData : RandomHintData
    {
        public string TapObject;

        public override void UpdateData()
        {
            AtLeastOneRequiredObjectExists = ObjectExists(TapObject);
        }
    }

    /// <summary>
    /// Eat or drink something (usually the object the hint creates).
    /// </summary>
    public class ConsumeHintData : RandomHintData
    {
    }

    /// <summary>
    /// Put one of ObjectName into a slot whose name contains one of SlotNamePattern; satisfied
    /// while such a slot holds one of them.
    /// </summary>
    public class PlaceObjectToSlotHintData : RandomHintData
    {
        public string ObjectName;
        public string SlotNamePattern;

        public override void UpdateData()
        {
            var objects = SplitList(ObjectName);
            var patterns = SplitList(SlotNamePattern);
            AtLeastOneRequiredObjectExists = objects.Length == 0 || objects.Any(ObjectExists);
            IsSatisfied = HintManager.Slots.Any(s => s && patterns.Any(p => s.name.Contains(p)) && s.AttachedMovableObject
                                                     && (objects.Length == 0 || objects.Contains(s.AttachedMovableObject.name)));
        }
    }

    /// <summary>
    /// Use one of RequiredObjects ("name" or "parent/name").
    /// </summary>
    public class UseRequiredInstrumentHintData : RandomHintData
    {
        public List<string> RequiredObjects = new List<string>();

        public override void UpdateData()
        {
            AtLeastOneRequiredInstrumentExists = RequiredObjects.Any(o => ObjectExists(o.Substring(o.IndexOf('/') + 1)));
        }
    }
}
