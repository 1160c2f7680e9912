// Replaces the maker's library (com.beltelor.LORVARELLib): bases for Java listeners and bindings.
using System;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  public class BaseAdListener : AndroidJavaProxy {
    public BaseAdListener(string javaInterface) : base(javaInterface) { }

    protected void invoke(Fn<Action> handler) => handler()?.Invoke();
    protected void invoke<A>(Fn<Act<A>> handler, A arg) => handler()?.Invoke(arg);
  }
}

namespace com.beltelor.LORVARELLib.Android.Bindings {
  public class Binding {
    public readonly AndroidJavaObject java;
    public Binding(AndroidJavaObject java) { this.java = java; }
  }
}
