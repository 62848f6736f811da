/*
 * Delays a callback by attaching a Timer component to a GameObject. A static StartTimer overload
 * adds the component and stores the delay, a delegate and its arguments. Update counts down scaled
 * frame time, and at zero or below ExecuteTimer invokes the stored delegates and removes the
 * component. EndTimers cancels the timers on an object, optionally firing them first, and
 * ExecuteTimers fires them early. The argument fields hold their references until the timer fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class Timer : MonoBehaviour
{
    public delegate void TimeoutFunction();
    public delegate void TimeoutFunctionMonster(Monster monster);
    public delegate void TimeoutFunctionMonster2(Monster monster, Monster monster2);
    public delegate void TimeoutFunctionMonsterInt(Monster monster, int param);
    public delegate void TimeoutFunctionInt(int param);
    public delegate void TimeoutFunctionAction(BaseAction action);

    /// <summary>
    /// Seconds remaining. Update counts this down with scaled delta time, so the timer stalls while
    /// Time.timeScale is zero.
    /// </summary>
    private float time;

    private TimeoutFunction function;
    private TimeoutFunctionInt functionInt;
    private TimeoutFunctionMonster functionMonster;
    private TimeoutFunctionMonster2 functionMonster2;
    private TimeoutFunctionMonsterInt functionMonsterInt;
    private TimeoutFunctionAction functionAction;

    private int param;
    private Monster monster;
    private Monster monster2;
    private BaseAction action;

    /// <summary>
    /// Each overload stores one delegate and its arguments without clearing the others, so calling
    /// two overloads on one component leaves both set, and both fire.
    /// </summary>
    public void StartTimer(float time, TimeoutFunction function)
    {
        this.time = time;
        this.function = function;
    }
    public void StartTimer(float time, TimeoutFunctionInt function, int param)
    {
        this.time = time;
        this.functionInt = function;
        this.param = param;
    }
    public void StartTimer(float time, TimeoutFunctionMonster function, Monster monster)
    {
        this.time = time;
        this.functionMonster = function;
        this.monster = monster;
    }
    public void StartTimer(float time, TimeoutFunctionMonster2 function, Monster monster, Monster monster2)
    {
        this.time = time;
        this.functionMonster2 = function;
        this.monster = monster;
        this.monster2 = monster2;
    }
    public void StartTimer(float time, TimeoutFunctionMonsterInt function, Monster monster, int param)
    {
        this.time = time;
        this.functionMonsterInt = function;
        this.monster = monster;
        this.param = param;
    }
    public void StartTimer(float time, TimeoutFunctionAction function, BaseAction action)
    {
        this.time = time;
        this.functionAction = function;
        this.action = action;
    }

    private void Update()
    {
        time -= Time.deltaTime;

        // A delay of zero or less fires on the component's first Update.
        if (time <= 0)
        {
            ExecuteTimer();
        }
    }

    /// <summary>
    /// Runs every stored delegate in a fixed order, then drops the argument references and removes
    /// the component. Disabling it first stops Update from firing it again before Unity's deferred
    /// Destroy takes effect, which matters when this is called from outside Update.
    /// </summary>
    public void ExecuteTimer()
    {
        if (function != null)
        {
            function();
        }
        if (functionInt != null)
        {
            functionInt(param);
        }
        if (functionMonster != null)
        {
            functionMonster(monster);
        }
        if (functionMonsterInt != null)
        {
            functionMonsterInt(monster, param);
        }
        if (functionMonster2 != null)
        {
            functionMonster2(monster, monster2);
        }
        if (functionAction != null)
        {
            functionAction(action);
        }

        monster = null;
        monster2 = null;
        action = null;
        enabled = false;
        Destroy(this);
    }



    /// <summary>
    /// The static overloads add a new Timer component on each call, so several timers can run on
    /// one object independently.
    /// </summary>
    public static Timer StartTimer(GameObject gameObject, float time, TimeoutFunction function)
    {
        Timer timer = gameObject.AddComponent<Timer>();
        timer.StartTimer(time, function);
        return timer;
    }
    public static Timer StartTimer(GameObject gameObject, float time, TimeoutFunctionInt function, int param)
    {
        Timer timer = gameObject.AddComponent<Timer>();
        timer.StartTimer(time, function, param);
        return timer;
    }
    public static Timer StartTimer(GameObject gameObject, float time, TimeoutFunctionMonster function, Monster monster)
    {
        Timer timer = gameObject.AddComponent<Timer>();
        timer.StartTimer(time, function, monster);
        return timer;
    }
    public static Timer StartTimer(GameObject gameObject, float time, TimeoutFunctionMonsterInt function, Monster monster, int param)
    {
        Timer timer = gameObject.AddComponent<Timer>();
        timer.StartTimer(time, function, monster, param);
        return timer;
    }
    public static Timer StartTimer(GameObject gameObject, float time, TimeoutFunctionMonster2 function, Monster monster, Monster monster2)
    {
        Timer timer = gameObject.AddComponent<Timer>();
        timer.StartTimer(time, function, monster, monster2);
        return timer;
    }
    public static Timer StartTimer(GameObject gameObject, float time, TimeoutFunctionAction function, BaseAction action)
    {
        Timer timer = gameObject.AddComponent<Timer>();
        timer.StartTimer(time, function, action);
        return timer;
    }


    /// <summary>
    /// Cancels every Timer on the object; with executeTimers set, each one fires first.
    /// </summary>
    public static void EndTimers(GameObject gameObject, bool executeTimers = false)
    {
        foreach (Timer timer in gameObject.GetComponents<Timer>())
        {
            if (executeTimers)
            {
                timer.ExecuteTimer();
            }
            Destroy(timer);
        }
    }
    /// <summary>
    /// Ends only the timers on the object that also appear in movementTimers, and removes them from
    /// that caller-owned list as it goes. On a match, both lists lose the element and both indices
    /// step back, so the elements that shift into the freed slots are still checked.
    /// </summary>
    public static void EndTimers(GameObject gameObject, List<Timer> movementTimers, bool executeTimers = false)
    {
        Timer[] goTimers = gameObject.GetComponents<Timer>();
        List<Timer> listGoTimers = new List<Timer>();
        for (int j = 0; j < goTimers.Length; j++)
        {
            listGoTimers.Add(goTimers[j]);
        }

        for (int h = 0; h < listGoTimers.Count; h++)
        {
            Timer timer = listGoTimers[h];
            for (int i = 0; i < movementTimers.Count; i++)
            {
                Timer movementTimer = movementTimers[i];
                if (timer == movementTimer)
		        {
                    if (executeTimers)
                    {
                        timer.ExecuteTimer();
                    }
                    listGoTimers.Remove(timer);
                    movementTimers.Remove(movementTimer);
                    Destroy(timer);
                    i--;
                    h--;
                }
            }
        }

    }
    /// <summary>
    /// Fires every timer on the object now instead of waiting; each one removes itself afterwards.
    /// </summary>
    public static void ExecuteTimers(GameObject gameObject)
    {
        foreach (Timer timer in gameObject.GetComponents<Timer>())
        {
            timer.ExecuteTimer();
        }
    }
}
