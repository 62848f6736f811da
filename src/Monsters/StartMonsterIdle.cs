/*
 * Keeps one scene instance that spawns a rebirth effect for the first active monster at its own
 * position and hands it the player's transform. A later DisableMonster call starts that effect's
 * dissolve once and then drops the reference.
 */
using UnityEngine;

public class StartMonsterIdle : MonoBehaviour
{
    public static StartMonsterIdle Instance { get; private set; }

    [Header("References - Assets")]
    public ExplorationRebirthVFX RebirthVfxPrefab;

    private Monster rebirthedMonster;
    private ExplorationRebirthVFX rebirthedVFX;

    private void Awake()
    {
        // A second copy destroys its own GameObject and returns, so Instance keeps pointing at the
        // first copy.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }
    void Start()
    {
        rebirthedMonster = MonsterManager.Instance.Active[0];
        SpawnRebirthedMonster();
    }

    public void DisableMonster()
    {
        DissolveRebirthedMonster();
    }

    private void SpawnRebirthedMonster()
    {
        // If the first active slot holds null, no effect is spawned, and DisableMonster then does
        // nothing.
        if (rebirthedMonster == null) return;

        rebirthedVFX = Instantiate(RebirthVfxPrefab,
                                    transform.position,
                                    Quaternion.identity);

        rebirthedVFX.SetMonster(rebirthedMonster);
        rebirthedVFX.SetPlayer(PlayerMovementController.Instance.transform);
    }

    private void DissolveRebirthedMonster()
    {
        if (rebirthedVFX == null) return;

        rebirthedVFX.StartDissolve();
        // Clearing the reference makes repeated DisableMonster calls no-ops instead of dissolving
        // the same effect again.
        rebirthedVFX = null;

    }
}
