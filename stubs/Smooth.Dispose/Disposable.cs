// Stand-in for the Smooth.Dispose Unity library: a borrowed value with its dispose action.
using System;

namespace Smooth.Dispose {
  public interface IDisposable<out A> : IDisposable {
    A value { get; }
  }

  public class Disposable<A> : IDisposable<A> {
    public A value { get; }
    Action<A> dispose;

    Disposable(A value, Action<A> dispose) {
      this.value = value;
      this.dispose = dispose;
    }

    public static Disposable<A> Borrow(A value, Action<A> dispose) => new Disposable<A>(value, dispose);

    public void Dispose() {
      var d = dispose;
      dispose = null;
      d?.Invoke(value);
    }
  }
}
