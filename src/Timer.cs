/*
 * Runs delayed and repeating callbacks on fixed steps through one lazily created instance.
 * AddTimeTask sets each task's due time to the current timeSpend plus its delay. Unless paused,
 * FixedUpdate adds the fixed step to timeSpend and fires each due task. onResetGame zeroes the
 * clock and drops all tasks; when a level is being generated it also pauses the clock until
 * Recover is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Timer : MonoBehaviour
{
    private float timeSpend = 0.0f;

    private List<TimeTask> timeTaskList = new List<TimeTask>();

    private static Timer _Instance;

    bool m_IsPause;

    public float TimeSpend
    {
        get { return timeSpend; }
        set { timeSpend = value; }
    }

    public static Timer Instance
    {
        get
        {
            if (_Instance == null)
            {
                // The first access creates a new GameObject named Util to host the component.
                _Instance = new GameObject("Util").AddComponent<Timer>();
            }
            return _Instance;
        }
    }

    public void onResetGame(bool isGenerateLevel)
    {
        timeSpend = 0.0f;
        timeTaskList.Clear();
        if (isGenerateLevel)
        {
            m_IsPause = true;
        }
    }

    public void Recover()
    {
        m_IsPause = false;
    }


    public void AddTimeTask(Action _callback, float _delayTime, float _intervalTime, int _count = 1)
    {
        // The delay is measured in game time, which timeScale already speeds up; for example,
        // after 3 seconds, a delay of 4 fires when timeSpend reaches 7.
        Time.timeScale = Global.GameSpeed;
        timeTaskList.Add(new TimeTask()
        {
            Callback = _callback,
            DelayTime = _delayTime,
            IntervalTime = _intervalTime,
            DestTime = timeSpend + _delayTime,
            Count = _count
        });
    }

    private void FixedUpdate()
    {
        if (!m_IsPause)
        {
            timeSpend += Time.fixedDeltaTime;
            for (int i = 0; i < timeTaskList.Count; i++)
            {
                TimeTask task = timeTaskList[i];
                // timeSpend sums fixed steps, so it is game time at any GameSpeed.
                if (timeSpend >= task.DestTime)
                {
                    task.Callback?.Invoke();
                    // A count of 1 removes the task after firing, a larger count is lowered by
                    // one, and zero or less keeps it repeating; for example, delay 2, interval 1
                    // and count 3 fire at about 2, 3 and 4.
                    if (task.Count == 1)
                    {
                        timeTaskList.RemoveAt(i);
                    }
                    else if (task.Count > 1)
                    {
                        task.Count--;
                    }
                    task.DestTime += task.IntervalTime;
                }
            }
        }
    }
    
    public void Update()
    {
        
    }

    public class TimeTask
    {
        public Action Callback;
        public float DelayTime;
        public float IntervalTime;
        public float DestTime;
        public int Count;
    }
}
