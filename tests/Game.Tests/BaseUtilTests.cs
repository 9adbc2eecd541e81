/*
 * Exercises three shared helpers: the form's SetField, which replaces the first field of a name or
 * else appends one; coroutine helpers that run enumerators on BaseSystem's instance and hand
 * thrown exceptions to a callback; and UiLocker, whose static lock state turns the single event
 * system off and back on. The coroutine and locker tests run inside a GameRun and advance engine
 * time with Engine.Run, so their assertions read state after frames have passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base.Net;
using Base.Util;
using UnityEngine;
using Xunit;

public class BaseUtilTests {
  [Fact]
  public void SetFieldReplacesOnlyTheFirstFieldOfThatNameOrAddsIt() {
    var form = new HttpConnection.Form();
    form.AddField("a", "1");
    form.AddField("b", 2);
    form.AddField("a", "3");
    form.SetField("a", "x");
    // SetField dropped the first "a" (value 1) and appended a=x after the later a=3, so the order
    // becomes b=2, a=3, a=x rather than keeping a in its old place.
    Assert.Equal(new[] { "b=2", "a=3", "a=x" }, form.ConvertAll(kv => kv.Key + "=" + kv.Value));
    form.SetField("c", "y");
    // With no field named c, SetField appends it as the fourth entry, at index 3.
    Assert.Equal("c=y", form[3].Key + "=" + form[3].Value);
  }

  /// <summary>
  /// Logs the name plus the frame index once per frame for the given number of frames, then throws
  /// with the name as message, so the log shows how far it got before failing.
  /// </summary>
  static IEnumerator Failing(List<string> log, string name, int frames) {
    for (int i = 0; i < frames; i++) {
      log.Add(name + i);
      yield return null;
    }
    throw new InvalidOperationException(name);
  }

  static IEnumerator Counting(List<string> log, string name, int frames) {
    for (int i = 0; i < frames; i++) {
      log.Add(name + i);
      yield return null;
    }
  }

  [Fact]
  public void AThrowingCoroutineEndsAndHandsItsExceptionToTheCallback() {
    using (new GameRun()) {
      var log = new List<string>();
      Exception caught = null;
      // Failing logs f0 and f1 over two frames and then throws; the assertions expect 0.1 s of
      // engine time to be enough for the exception to reach the callback and for co to be done.
      var co = CoroutineUtil.StartThrowingCoroutine(BaseSystem.GetInstance(), Failing(log, "f", 2), e => caught = e);
      Engine.Run(0.1f);
      Assert.Equal("f", caught.Message);
      Assert.True(co.IsDone);
      Assert.Equal(new[] { "f0", "f1" }, log);
    }
  }

  [Fact]
  public void WaitAllCoroutinesRunsAllTogetherAndPassesOnAFailure() {
    using (new GameRun()) {
      var log = new List<string>();
      var errors = new List<Exception>();
      bool done = false;
      var routines = new List<Func<IEnumerator>> { () => Failing(log, "f", 1), () => Counting(log, "c", 3) };
      // Wait nests the combined routine, so done flips only after WaitAllCoroutines has finished
      // every routine, which needs Counting's three frames even though Failing threw after its
      // first.
      BaseSystem.GetInstance().StartCoroutine(Wait(CoroutineUtil.WaitAllCoroutines(BaseSystem.GetInstance(), routines, errors.Add), () => done = true));
      // Both routines have already run to their first yield before any frame passes, so starting
      // them is synchronous up to that yield.
      Assert.Equal(new[] { "f0", "c0" }, log);
      Engine.Run(0.2f);
      Assert.True(done);
      Assert.Equal(new[] { "f0", "c0", "c1", "c2" }, log);
      Assert.NotEmpty(errors);
      Assert.All(errors, e => Assert.Equal("f", e.Message));
    }
  }

  /// <summary>
  /// Yields the inner enumerator as a nested coroutine, so done runs only once it has completed.
  /// </summary>
  static IEnumerator Wait(IEnumerator inner, Action done) {
    yield return inner;
    done();
  }

  [Fact]
  public void UiLockerCountsEachObjectOnceAndUnlocksWhenAllAreDisposed() {
    using (new GameRun()) {
      var es = SingleEventSystem.GetInstance();
      var a = new GameObject("a");
      var first = new Base.Ui.UiLocker(a);
      var again = new Base.Ui.UiLocker(a);
      // A second locker of a locked object leaves the first one's lock in place when it is disposed.
      again.Dispose();
      Assert.True(Base.Ui.UiLocker.IsLocked());
      var plain = new Base.Ui.UiLocker();
      Assert.True(Base.Ui.UiLocker.IsLocked());
      // While any lock is held the event system stays disabled.
      Assert.False(es.enabled);
      first.Dispose();
      Assert.True(Base.Ui.UiLocker.IsLocked());
      plain.Dispose();
      Assert.False(Base.Ui.UiLocker.IsLocked());
      Assert.True(es.enabled);
      // A second Dispose of the same locker leaves the UI unlocked instead of changing the state
      // again.
      plain.Dispose();
      Assert.False(Base.Ui.UiLocker.IsLocked());
      new Base.Ui.UiLocker();
      new Base.Ui.UiLocker();
      // Reset clears the two lockers that were never disposed and turns the event system back on.
      Base.Ui.UiLocker.Reset();
      Assert.False(Base.Ui.UiLocker.IsLocked());
      Assert.True(es.enabled);
    }
  }
}
