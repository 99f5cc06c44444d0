// Part of the stand-in for the NGUI widget library: tweens that advance on the engine's clock and apply their value to the target.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut, EaseOutBack }
	public enum Style { Once, Loop, PingPong }

	// The tween whose onFinished list is running.
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor;
	float mDirection = 1f;
	bool mStarted;
	float mDelayLeft;

	protected void Update()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted) {
			mStarted = true;
			mDelayLeft = delay;
		}
		if (mDelayLeft > 0f) {
			mDelayLeft -= dt;
			if (mDelayLeft > 0f) return;
			dt = -mDelayLeft;
			mDelayLeft = 0f;
		}
		mFactor += (duration > 0f ? dt / duration : 1f) * mDirection;
		if (style == Style.Loop) {
			mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f)) {
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mDirection = -mDirection;
		} else if (style == Style.Once && (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f)) {
			mFactor = Mathf.Clamp01(mFactor);
			Finish();
			return;
		}
		Sample(mFactor, false);
	}

	// Applies the end value, turns the tween off and runs onFinished with current set to this tween.
	protected void Finish()
	{
		Sample(mFactor, true);
		enabled = false;
		UITweener prev = current;
		current = this;
		try {
			EventDelegate.Execute(onFinished);
		} finally {
			current = prev;
		}
	}

	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Ease(Mathf.Clamp01(factor)), isFinished);
	}

	float Ease(float f)
	{
		switch (method) {
		// EaseIn, EaseOut and EaseInOut use quadratic and smoothstep curves in this stub, unlike
		// NGUI, which uses sine-based curves for these three methods; both still map 0 to 0 and 1
		// to 1.
		case Method.EaseIn: return f * f;
		case Method.EaseOut: return 1f - (1f - f) * (1f - f);
		case Method.EaseInOut: return f * f * (3f - 2f * f);
		case Method.BounceIn: return 1f - Bounce(1f - f);
		case Method.BounceOut: return Bounce(f);
		case Method.EaseOutBack: { const float s = 1.70158f; float g = f - 1f; return 1f + g * g * ((s + 1f) * g + s); }
		default: return f;
		}
	}

	static float Bounce(float f)
	{
		const float n = 7.5625f, d = 2.75f;
		if (f < 1f / d) return n * f * f;
		if (f < 2f / d) { f -= 1.5f / d; return n * f * f + 0.75f; }
		if (f < 2.5f / d) { f -= 2.25f / d; return n * f * f + 0.9375f; }
		f -= 2.625f / d;
		return n * f * f + 0.984375f;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward() { Play(true); }

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	// Adds the tween to go (or reuses the one there) and starts it from the beginning as a one-shot.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		// This stub keeps whatever onFinished entries the reused tween already had, unlike NGUI's
		// Begin, which clears onFinished.
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}

	// A zero duration applies the end value at once and finishes.
	protected static T Started<T>(T comp) where T : UITweener
	{
		// With a zero duration this stub runs onFinished at once, through Finish. NGUI only
		// samples the end value and disables the tween here.
		if (comp.duration <= 0f) {
			comp.mFactor = 1f;
			comp.Finish();
		}
		return comp;
	}
}

// A tween of one value of a widget or panel (T) on the object, else among its children; with none
// there, the value is only kept.
public abstract class RectTweener<T, V> : UITweener where T : UIRect
{
	public V from;
	public V to;
	T mTarget;
	V mValue;

	protected RectTweener(V start) { from = to = mValue = start; }

	T target {
		get {
			if (mTarget == null) mTarget = GetComponent<T>();
			if (mTarget == null) mTarget = GetComponentInChildren<T>();
			return mTarget;
		}
	}

	protected abstract V Get(T t);
	protected abstract void Set(T t, V v);

	public V value {
		get { return target != null ? Get(target) : mValue; }
		set {
			mValue = value;
			if (target != null) Set(target, value);
		}
	}

	protected static W Begin<W>(GameObject go, float duration, V end) where W : RectTweener<T, V>
	{
		W comp = Begin<W>(go, duration);
		comp.from = comp.value;
		comp.to = end;
		return Started(comp);
	}
}

public class TweenAlpha : RectTweener<UIRect, float>
{
	public TweenAlpha() : base(1f) { }
	protected override float Get(UIRect t) { return t.alpha; }
	protected override void Set(UIRect t, float v) { t.alpha = v; }
	protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }
	public static TweenAlpha Begin(GameObject go, float duration, float alpha) { return Begin<TweenAlpha>(go, duration, alpha); }
}

public class TweenColor : RectTweener<UIWidget, Color>
{
	public TweenColor() : base(Color.white) { }
	protected override Color Get(UIWidget t) { return t.color; }
	protected override void Set(UIWidget t, Color v) { t.color = v; }
	protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }
	public static TweenColor Begin(GameObject go, float duration, Color color) { return Begin<TweenColor>(go, duration, color); }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value {
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	public void SetStartToCurrentValue() { from = value; }

	protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		return Started(comp);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value {
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from + (to - from) * factor; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		return Started(comp);
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localRotation = Quaternion.Euler(from + (to - from) * factor); }
}
