// Plain stand-in for DOTween: a tween ends at the end of the frame after the one it was made in
// (its end value set, then OnComplete called); delay and update mode are ignored.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
  public delegate void TweenCallback();

  public class Tween {
    TweenCallback onComplete;

    internal Tween(Action end) => HostLoop.Later(() => {
      end();
      onComplete?.Invoke();
    });

    public Tween SetUpdate(bool isIndependentUpdate) => this;
    public Tween SetDelay(float delay) => this;
    public Tween OnComplete(TweenCallback action) {
      onComplete = action;
      return this;
    }
  }

  public class Tweener : Tween {
    internal Tweener(Action end) : base(end) { }
  }

  public static class ShortcutExtensions {
    public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) => new(() => target.position = endValue);
  }

  public static class DOTweenModuleUI {
    // The alpha is set at once.
    public static Tweener DOFade(this Image target, float endValue, float duration) {
      target.color.a = endValue;
      return new(() => { });
    }
  }
}
