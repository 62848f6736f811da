/*
 * Holds a small state machine for a selection effect on a monster sprite. Init builds it once,
 * Update advances it every frame, and Cleanup sets it to Inactive with a zero duration. Startup
 * gets a 0.3-second default duration and StartupFinished as its timeout handler, which switches to
 * Active.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterSelectedView : MonoBehaviour
{
    enum States
    {
        Inactive,
        Startup,
        Active
    }

    private const int SpritesCount = 4;
    private const float StartupAnimDuration = 0.3f;
    private const float ScaleCycleDuration = 1f;
    private const float ColorCycleDuration = 2f;

    private List<SpriteRenderer> sprites;
    private SpriteRenderer monsterSprite;

    private StateMachine<States> state;

    public void Init(SpriteRenderer monsterSprite)
    {
        // The null check on sprites makes setup happen once, so later calls keep the first monster
        // sprite and state machine.
        if (sprites is null)
        {
            this.monsterSprite = monsterSprite;

            sprites = new(SpritesCount);

            state = new StateMachine<States>();
            state.GetState(States.Startup).StateDefaultDuration = StartupAnimDuration;
            state.GetState(States.Startup).TimeoutFunction = StartupFinished;
        }
    }

    public void Cleanup()
    {
        state.SetState(States.Inactive, 0f);
    }

    public void Select(bool isSelected)
    {
    }

    private void StartupFinished()
    {
        state.SetState(States.Active);
    }

    private void Update()
    {
        state.Update();
    }
}
