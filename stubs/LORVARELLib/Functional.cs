// Replaces the maker's library (com.beltelor.LORVARELLib): Option, Either, lazy values, Try and helpers.
using System;
using System.Collections.Generic;
using Smooth.Dispose;

namespace System {
  public delegate void Act<in A>(A a);
}

namespace com.beltelor.LORVARELLib.Functional {
  public delegate A Fn<out A>();
  public delegate B Fn<in A, out B>(A a);
  public delegate C Fn<in A, in B, out C>(A a, B b);

  public struct Unit { }

  public struct Tpl<A, B> {
    public readonly A _1;
    public readonly B _2;
    public Tpl(A _1, B _2) {
      this._1 = _1;
      this._2 = _2;
    }
  }

  public struct Option<A> {
    public static Option<A> None => default;

    readonly A value;
    public readonly bool isSome;
    public Option(A value) {
      this.value = value;
      isSome = true;
    }

    public bool isNone => !isSome;
    public Option<A> none => None;
    public A __unsafeGetValue => value;

    public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : Option<B>.None;
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : Option<B>.None;
    public B fold<B>(Fn<B> onNone, Fn<A, B> onSome) => isSome ? onSome(value) : onNone();
    public bool exists(A a) => isSome && EqualityComparer<A>.Default.Equals(value, a);
    public bool valueOut(out A a) {
      a = value;
      return isSome;
    }

    public IEnumerator<A> GetEnumerator() => ((IEnumerable<A>) (isSome ? new[] {value} : new A[0])).GetEnumerator();

    public static Option<A> operator |(Option<A> a, Option<A> b) => a.isSome ? a : b;
    public static bool operator true(Option<A> o) => o.isSome;
    public static bool operator false(Option<A> o) => o.isNone;
  }

  public static class Option {
    public static Option<A> some<A>(A a) => new Option<A>(a);
  }

  public static class OptionExts {
    public static Option<A> some<A>(this A a) => new Option<A>(a);
    public static Option<A> opt<A>(this A a) where A : class => a == null ? Option<A>.None : new Option<A>(a);
  }

  public struct Either<A, B> {
    readonly A left;
    readonly B right;
    public readonly bool isLeft;
    Either(A left, B right, bool isLeft) {
      this.left = left;
      this.right = right;
      this.isLeft = isLeft;
    }

    public bool isRight => !isLeft;
    public A __unsafeGetLeft => left;
    public B __unsafeGetRight => right;

    public C fold<C>(Fn<A, C> onLeft, Fn<B, C> onRight) => isLeft ? onLeft(left) : onRight(right);
    public Either<C, B> mapLeft<C>(Fn<A, C> f) => isLeft ? f(left) : (Either<C, B>) right;
    public Either<A, C> mapRight<C>(Fn<B, C> f) => isLeft ? left : (Either<A, C>) f(right);

    public static implicit operator Either<A, B>(A a) => new Either<A, B>(a, default, true);
    public static implicit operator Either<A, B>(B b) => new Either<A, B>(default, b, false);
  }

  public static class EitherExts {
    public static Either<A, B> flatten<A, B>(this Either<A, Either<A, B>> e) => e.isLeft ? e.__unsafeGetLeft : e.__unsafeGetRight;
  }

  public class LazyVal<A> {
    readonly Lazy<A> lazy;
    public LazyVal(Fn<A> f) { lazy = new Lazy<A>(() => f()); }

    public A strict => lazy.Value;
    public LazyVal<B> lazyMap<B>(Fn<A, B> f) => new LazyVal<B>(() => f(strict));
  }

  /// <summary>The outcome of an action that may throw: its value or its exception.</summary>
  public struct Try<A> {
    public readonly Option<A> value;
    public readonly Option<Exception> exception;
    public Try(Fn<A> f) {
      try {
        value = f().some();
        exception = Option<Exception>.None;
      }
      catch (Exception e) {
        value = Option<A>.None;
        exception = e.some();
      }
    }

    public Option<A> toOption => value;
    public void voidFold(Act<A> onValue, Act<Exception> onException) {
      if (value.isSome) onValue(value.__unsafeGetValue);
      else onException(exception.__unsafeGetValue);
    }
  }

  public static class F {
    public static readonly IDisposable emptyDisposable = Disposable<Unit>.Borrow(default, _ => { });

    public static LazyVal<A> lazy<A>(Fn<A> f) => new LazyVal<A>(f);
    public static LazyVal<A> lazyLift<A>(A a) => new LazyVal<A>(() => a);
    public static Tpl<A, B> t<A, B>(A a, B b) => new Tpl<A, B>(a, b);
    public static A matchErr<A>(string typeName, string value) =>
      throw new ArgumentOutOfRangeException(typeName, value, $"Unknown {typeName} value: {value}");
  }
}
