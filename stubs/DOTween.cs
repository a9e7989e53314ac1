// Stand-in for DOTween (DG.Tweening): linear float and scale tweens that advance with the stand-in engine's frames,
// with only the members that src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public enum LoopType
	{
		Yoyo
	}

	public class Tweener
	{
		static List<Tweener> tweens = new List<Tweener>();
		Func<Action<float>> begin;
		Action<float> set;
		float duration, delay, elapsed;
		int loops = 1;
		LoopType loopType;
		Action onUpdate, onComplete;

		static Tweener()
		{
			Engine.update += () =>
			{
				foreach (Tweener t in tweens.ToArray())
				{
					try { t.Step(Time.deltaTime); }
					catch (Exception e) { Console.WriteLine(e); t.Kill(); }
				}
			};
		}

		// begin takes the start value and gives the setter for a point from 0 to 1.
		internal Tweener(Func<Action<float>> begin, float duration)
		{
			this.begin = begin;
			this.duration = duration;
			tweens.Add(this);
		}

		public Tweener SetLoops(int loops, LoopType loopType)
		{
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public Tweener SetDelay(float delay)
		{
			this.delay = delay;
			return this;
		}

		public Tweener OnUpdate(Action action)
		{
			onUpdate = action;
			return this;
		}

		public Tweener OnComplete(Action action)
		{
			onComplete = action;
			return this;
		}

		public void Kill() => tweens.Remove(this);

		void Step(float deltaTime)
		{
			elapsed += deltaTime;
			if (elapsed < delay)
				return;
			if (set == null)
				set = begin();
			float t = Math.Min(elapsed - delay, duration * loops);
			int loop = Math.Min((int)(t / duration), loops - 1);
			float p = t / duration - loop;
			set(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - p : p);
			onUpdate?.Invoke();
			if (t < duration * loops)
				return;
			Kill();
			onComplete?.Invoke();
		}
	}

	public static class DOTween
	{
		public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
			=> new Tweener(() =>
			{
				float start = getter();
				return p => setter(start + (endValue - start) * p);
			}, duration);
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
			=> new Tweener(() =>
			{
				Vector3 start = target.localScale;
				return p => target.localScale = Vector3.Lerp(start, endValue, p);
			}, duration);
	}
}
