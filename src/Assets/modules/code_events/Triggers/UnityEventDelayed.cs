/*
 * Each time the component is enabled, it hands run to ASync with delaySeconds, and run then fires
 * the code events before the Unity event.
 */
using JetBrains.Annotations;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Triggers {
  public class UnityEventDelayed : MonoBehaviour {
    [SerializeField] float delaySeconds = 1;
    [SerializeField, NotNull, CreateDerived]
    CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, FormerlySerializedAs("afterDelay")]
    UnityEvent unityEvent;

    void OnEnable() {
      // Every enable schedules another call, so toggling the object repeatedly queues several
      // runs.
      ASync.WithDelayFixedUpdate(gameObject, delaySeconds, run);
    }

    void run() {
      codeEvents.invoke();
      // The null-conditional call skips an unassigned event.
      unityEvent?.Invoke();
    }
  }
}
