// Stand-in for DOTween (DG.Tweening): the tweens the game calls. A value moves linearly to its end
// value over the duration on the engine's scaled clock, then the OnComplete callback runs.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public static class DOTween {
		// Tweens run on the engine's clock, so there is nothing to set up.
		public static void Init() {}
	}

	public class Tweener {
		Action complete;

		internal Tweener(float from, float to, float duration, Action<float> set) {
			Engine.Step (Run (from, to, duration, set));
		}

		IEnumerator Run(float from, float to, float duration, Action<float> set) {
			for (float t = 0; t < duration; t += Time.deltaTime) {
				set (Mathf.Lerp (from, to, t / duration));
				yield return null;
			}
			set (to);
			if (complete != null) {complete ();}
		}

		public Tweener OnComplete(Action action) {
			complete = action;
			return this;
		}
	}

	public static class ShortcutExtensions {
		public static Tweener DOFade(this Image target, float endValue, float duration) {
			return new Tweener (target.color.a, endValue, duration, a => target.color.a = a);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration) {
			return new Tweener (target.position.x, endValue, duration, x => target.position.x = x);
		}
	}
}
