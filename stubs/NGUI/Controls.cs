// Part of the stand-in for the NGUI widget library: buttons, text inputs, sliders and progress bars.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	// The button whose onClick list is running.
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public GameObject tweenTarget;
	public Color hover = Color.white;
	public Color pressed = Color.white;
	Color? mDefault;
	Color mDisabled = Color.gray;

	protected void Awake()
	{
		if (tweenTarget == null) tweenTarget = gameObject;
	}

	// The normal-state tint of tweenTarget's widget; until set it is the widget's own colour.
	public Color defaultColor {
		get {
			UIWidget w = targetWidget;
			return mDefault ?? (w != null ? w.color : Color.white);
		}
		set {
			mDefault = value;
			if (isEnabled) ShowState(true);
		}
	}

	public Color disabledColor {
		get { return mDisabled; }
		set {
			mDisabled = value;
			if (!isEnabled) ShowState(false);
		}
	}

	// Off when the component is disabled or its collider is.
	public bool isEnabled {
		get {
			if (!enabled) return false;
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set {
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			else enabled = value;
			ShowState(value);
		}
	}

	UIWidget targetWidget { get { return tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null; } }

	void ShowState(bool on)
	{
		UIWidget w = targetWidget;
		if (w == null) return;
		if (!mDefault.HasValue) mDefault = w.color;
		w.color = on ? mDefault.Value : mDisabled;
	}

	protected void OnEnable()
	{
		if (mDefault.HasValue && isEnabled) ShowState(true);
	}

	protected void OnDisable()
	{
		if (!enabled) ShowState(false);
	}

	// Sent by a tap on the button: runs onClick with current set to this button.
	public void OnClick()
	{
		if (!isEnabled) return;
		UIButton prev = current;
		current = this;
		try {
			EventDelegate.Execute(onClick);
		} finally {
			current = prev;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public enum InputType { Standard }
	public enum Validation { None }
	public enum KeyboardType { Default }

	public InputType inputType;
	public Validation validation;
	public KeyboardType keyboardType;
	public int characterLimit;
	UILabel mLabel;
	string mValue = string.Empty;
	string mDefaultText = string.Empty;

	// The label showing the text; the first one among the children unless set.
	public UILabel label {
		get {
			if (mLabel == null) mLabel = GetComponentInChildren<UILabel>();
			return mLabel;
		}
		set { mLabel = value; }
	}

	public string defaultText {
		get { return mDefaultText; }
		set {
			mDefaultText = value ?? string.Empty;
			UpdateLabel();
		}
	}

	public string value {
		get { return mValue; }
		set {
			string v = value ?? string.Empty;
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			mValue = v;
			UpdateLabel();
		}
	}

	void UpdateLabel()
	{
		if (label != null) label.text = mValue.Length > 0 ? mValue : mDefaultText;
	}
}

public class UIProgressBar : MonoBehaviour
{
	// The bar whose onChange list is running.
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	float mValue = 1f;

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			UIProgressBar prev = current;
			current = this;
			try {
				EventDelegate.Execute(onChange);
			} finally {
				current = prev;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}
