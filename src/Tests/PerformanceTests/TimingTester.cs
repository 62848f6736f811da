/*
 * When StartTest is ticked, runs ten map generations, one per frame, and logs their average
 * duration taken from GenerateMap's returned TimeSpan.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimingTester : MonoBehaviour
{
    public bool StartTest = false;

    List<System.TimeSpan> times = new List<System.TimeSpan>();

    public void Update()
    {
        if(StartTest)
        {
            // Cleared before the test starts, so one tick of the flag triggers exactly one run.
            StartTest = false;
            Test();
        }
    }

    public void Test()
    {
        StartCoroutine(TestGenerationTimes(10));
    }

    private IEnumerator TestGenerationTimes(int amountOfTests)
    {
        // Replaced on every run, so the average covers only the current batch.
        times = new List<System.TimeSpan>();

        for(int i = 0; i<amountOfTests; i++)
        {
            LevelGenerator.Instance.AssignTestActions();
            // Set to zero before each generation, so every iteration starts from the same counter
            // value.
            LevelGenerator.Instance.counterSeed = 0;
            System.TimeSpan time = LevelGenerator.Instance.GenerateMap(true, LevelGenerator.Instance.LevelBiome, true);
            times.Add(time);
            // Yields one frame between generations; each timing comes from GenerateMap itself, so
            // frame waits are not counted.
            yield return null;
        }

        System.TimeSpan totalTime = default;

        for(int i = 0; i<times.Count; i++)
        {
            totalTime += times[i];
        }

        // Dividing the summed TimeSpan by the count gives the mean generation time.
        Debug.Log(totalTime / times.Count);
    }

}
