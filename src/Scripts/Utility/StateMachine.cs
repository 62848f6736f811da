/*
 * Runs a timed state machine with one State per value of an enum, starting in the first value.
 * SetState runs the old state's leave callback, the change notification and the new state's enter
 * callback, then restarts the clock. Update must be called by the owner each frame: it advances
 * the clock, runs the state's update callback and handles the timeout once when the duration
 * elapses, which can chain into a follow-up state.
 */
using System.Collections.Generic;
using UnityEngine;

public class State<T>
{
    private T followUpState;
    public bool HasFollowUpState { get; private set; }

    public StateFunction UpdateFunction;
    public StateFunction StateEnterFunction;
    public StateFunction StateLeaveFunction;
    public StateFunction TimeoutFunction;

    public float StateDefaultDuration { get; set; }
    public float StateDuration { get; private set; }

    /// <summary>
    /// Setting a follow-up also sets HasFollowUpState, and nothing clears it, so from then on every
    /// timeout of this state moves to that follow-up.
    /// </summary>
    public T FollowUpState
    {
        get { return followUpState; }
        set
        {
            followUpState = value;
            HasFollowUpState = true;
        }
    }

    public T ID { get; private set; }

    /// <summary>
    /// A duration of zero means use StateDefaultDuration. With a default of 2, StartState(0) runs
    /// for 2 seconds and StartState(0.5f) runs for half a second. A resulting duration of zero
    /// leaves the state untimed.
    /// </summary>
    public void StartState(float duration)
    {
        if (duration == 0)
        {
            StateDuration = StateDefaultDuration;
        }
        else
        {
            StateDuration = duration;
        }
    }
    public void SetCurrentDuration(float duration)
    {
        StateDuration = duration;
    }

    public State(T id)
    {
        ID = id;
    }
}

public class StateMachine<T> where T : struct
{
    public State<T> CurrentState { get; private set; }
    private Dictionary<T, State<T>> states;

    public delegate void StateChangedFunction(T prevState, T newState);
    public StateChangedFunction OnStateChanged;

    private StateFunction timeoutFunction;

    private float timeSinceLastStateChange;
    private bool timeoutHandled;
    public float TimePassed { get { return timeSinceLastStateChange; } }

    public bool LogState { get; set; }
    public string LogPrefix { get; set; }

    public bool UseUnscaledTime { get; set; }

    /// <summary>
    /// Fraction of the state's duration that has elapsed, capped at 1. An untimed state reads as 1,
    /// so IsStateFinished is true as soon as it is entered. With a 2-second duration and 0.5
    /// seconds passed, it is 0.25.
    /// </summary>
    public float TimePercent
    {
        get
        {
            if (CurrentState.StateDuration == 0 || timeSinceLastStateChange > CurrentState.StateDuration)
            {
                return 1f;
            }
            else
            {
                return timeSinceLastStateChange / CurrentState.StateDuration;
            }
        }
    }

    /// <summary>
    /// Enum.GetValues throws when T is not an enum. The first value it returns becomes the starting
    /// state, and no enter callback runs for that state.
    /// </summary>
    public StateMachine()
    {
        states = new Dictionary<T, State<T>>();
        foreach (T value in System.Enum.GetValues(typeof(T)))
        {
            State<T> newState = new State<T>(value);
            states.Add(value, newState);
            if (CurrentState == null)
            {
                CurrentState = newState;
            }
        }
    }

    public State<T> GetState(T state)
    {
        return states[state];
    }

    public bool IsState(T state)
    {
        return CurrentState == states[state];
    }
    public bool IsStateFinished(T state)
    {
        return CurrentState == states[state] && TimePercent >= 1f;
    }
    public bool IsStates(params T[] states)
    {
        for (int i = 0; i < states.Length; i++)
        {
            if (IsState(states[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The enter callback runs before the clock is reset and the new duration is applied, so during
    /// it TimePassed and StateDuration still hold the earlier values. The one-shot timeout callback
    /// is replaced on every call, even with null.
    /// </summary>
    public void SetState(T newState, float duration = 0f, StateFunction timeoutFunction = null)
    {
        if (LogState)
        {
            Debug.Log(LogPrefix + " - SetState: " + newState.ToString());
        }

        this.timeoutFunction = timeoutFunction;

        if (CurrentState.StateLeaveFunction != null)
        {
            CurrentState.StateLeaveFunction();
        }

        if (OnStateChanged != null)
        {
            OnStateChanged(CurrentState.ID, newState);
        }

        CurrentState = states[newState];

        if (CurrentState.StateEnterFunction != null)
        {
            CurrentState.StateEnterFunction();
        }

        timeSinceLastStateChange = 0f;
        timeoutHandled = false;
        CurrentState.StartState(duration);
    }
    public void SetState(T newState, float duration, T followUpState)
    {
        GetState(newState).FollowUpState = followUpState;
        SetState(newState, duration, null);
    }
    public void Update()
    {
        timeSinceLastStateChange += UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

        // Clamping keeps TimePassed and TimePercent from running past the duration.
        if (CurrentState.StateDuration > 0 && timeSinceLastStateChange > CurrentState.StateDuration)
        {
            timeSinceLastStateChange = CurrentState.StateDuration;
        }

        if (CurrentState.UpdateFunction != null)
        {
            CurrentState.UpdateFunction();
        }

        // timeoutHandled makes this fire only once per entry into the state.
        if (CurrentState.StateDuration > 0 && timeSinceLastStateChange >= CurrentState.StateDuration && !timeoutHandled)
        {
            timeoutHandled = true;
            State<T> prevState = CurrentState;
            if (CurrentState.TimeoutFunction != null)
            {
                CurrentState.TimeoutFunction();
            }
            if (timeoutFunction != null)
            {
                // The one-shot callback is cleared before it runs, so a SetState call inside it
                // that supplies a new callback keeps that new callback.
                StateFunction function = timeoutFunction;
                timeoutFunction = null;
                function();
            }
            // The follow-up applies only if neither callback has already switched state.
            if (prevState == CurrentState && CurrentState.HasFollowUpState)
            {
                SetState(CurrentState.FollowUpState);
            }
        }
    }
}

public delegate void StateFunction();
