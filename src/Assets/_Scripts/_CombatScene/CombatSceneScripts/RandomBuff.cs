/*
 * Picks a random buff from an inspector list for a target, rerolling when the pick is at its stack
 * cap while another listed buff can still stack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class RandomBuff : MonoBehaviour
{
    public List<Buff> RandomBuffList;

    public Buff GetRandomBuff(Monster target)
    {
        Buff buff = RandomBuffList[UnityEngine.Random.Range(0, RandomBuffList.Count)];
        // MaxStacks of 0 or less means no cap. If every buff is capped, the capped pick is
        // returned.
        if (buff.MaxStacks > 0 && target.BuffManager.GetBuffStacks(buff) >= buff.MaxStacks
            && RandomBuffList.Exists(b => b.MaxStacks <= 0 || target.BuffManager.GetBuffStacks(b) < b.MaxStacks))
        {
            return GetRandomBuff(target); //Retry
        }

        return buff;
    }
}
