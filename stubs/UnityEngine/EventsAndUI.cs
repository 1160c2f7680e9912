// Stand-in for the Unity engine (UnityEngine.Events, UnityEngine.Serialization, UnityEngine.UI).
using System;

namespace UnityEngine.Events {
  public delegate void UnityAction();

  public class UnityEvent {
    event UnityAction listeners;
    public void AddListener(UnityAction call) => listeners += call;
    public void RemoveListener(UnityAction call) => listeners -= call;
    public void Invoke() => listeners?.Invoke();
  }
}

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field)]
  public class FormerlySerializedAs : Attribute {
    /// <summary>
    /// Unlike Unity's attribute, which keeps the old name as oldName, this one drops it.
    /// </summary>
    public FormerlySerializedAs(string oldName) { }
  }
}

namespace UnityEngine.UI {
  public class RawImage : Behaviour {
    public Texture2D texture;
  }

  public class Button : Behaviour {
    public readonly Events.UnityEvent onClick = new Events.UnityEvent();
  }
}
