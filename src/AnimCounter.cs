/*
 * Animates an integer shown in a UILabel from its current value to a target, moving linearly each
 * frame. Init binds the label and value, Begin sets a per-millisecond rate and starts the run
 * (initializing first if needed), Update advances and clamps at the target, and Finish jumps
 * there. Disabling clears both flags, so the next Begin reinitializes.
 */
using UnityEngine;

public class AnimCounter : MonoBehaviour
{

    UILabel _label;
    bool _isInitialized;
    bool _isStarted;
    string _format;
    float _current, _prev;
    int _target;
    float _diff;
    float _time;


    public AnimCounter()
    {
    }

    public void Init(int current, string format = "{0}")
    {
        _label = GetComponent<UILabel>();
        _prev = _current = _target = current;
        _format = format;
        _isInitialized = true;
        _isStarted = false;

        UpdateLabel();
    }

    public void Begin(int target, bool playSe = false, float duration = 0.6f, string format = "{0}", int current = 0)
    {
        if (!_isInitialized)
        {
            Init(current, format);
        }
        _target = target;

        // Rate in units per millisecond: going from 0 to 300 over 0.6 s gives 300 / 600 = 0.5.
        _diff = (_target - _current) / (duration * 1000f);

        if (_diff != 0f)
        {
            _prev = _current;
            _time = 0f;
            _isStarted = true;
            DrawUtil.SetCounterSeDuration(duration);
        }
    }

    public bool IsActive()
    {
        return _isStarted;
    }

    public int GetTarget()
    {
        return _target;
    }

    public void SetTarget(int target)
    {
        _target = target;
    }

    public void Cancel()
    {
        _isStarted = false;
    }

    public void Finish()
    {
        _current = _target;
        _isStarted = false;
        UpdateLabel();
    }

    void Update()
    {
        if (_isStarted)
        {
            _time += Time.deltaTime * 1000f;
            // Derived from the start value and total elapsed time rather than accumulated per
            // frame, so errors don't build up.
            _current = _prev + _diff * _time;

            if (_diff > 0f && _current > _target)
            {
                _current = _target;
                _isStarted = false;
            }

            if (_diff < 0f && _current < _target)
            {
                _current = _target;
                _isStarted = false;
            }

            UpdateLabel();
        }
    }

    void UpdateLabel()
    {
        // The cast truncates toward zero, so 2.9 shows as 2.
        _label.text = string.Format(_format, (int)_current);
    }
    void OnDisable()
    {
        _isInitialized = false;
        _isStarted = false;
    }
}
