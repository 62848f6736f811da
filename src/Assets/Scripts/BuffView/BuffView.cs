/*
 * Draws one buff or debuff icon with its stack count inside a BuffContainer and animates its life.
 * Init binds the icon to a BuffInstance and pops it in, and Update polls the instance every frame
 * and pulses the icon when the stack count changes. Disappear shrinks the icon; after the tween it
 * removes itself from the container's list for its type, re-lays out the rest and destroys itself.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class BuffView : MonoBehaviour 
{
	public BuffContainer BuffContainer { get; set; }
	public BuffInstance Buff { get; set; }
	/// <summary>
	/// The last stack count written to the label; comparing it with the live count is how Update
	/// notices changes.
	/// </summary>
	public int DisplayedStacks { get; set; }
	public bool IsDisappearing { get; set; }

	[SerializeField] public SpriteRenderer Icon;
	[SerializeField] public TMPro.TextMeshPro Stacks;
		
	private Sprite iconSmall;
	private Sprite iconNormal;

	public int BuffPage { get; set; }

	public virtual void Init(BuffInstance buff, BuffContainer buffContainer)
	{
		Buff = buff;
		BuffContainer = buffContainer;
		
		// Player monsters show the normal icon and others the small one; both sprites are cached
		// for UpdateIcons.
		Icon.sprite = buff.Owner.BelongsToPlayer ? Buff.Buff.MonsterHUDIcon : Buff.Buff.MonsterHUDIconSmall;

		iconSmall = Buff.Buff.MonsterHUDIconSmall;
		iconNormal = Buff.Buff.MonsterHUDIcon;

		// The count label is hidden for a single stack.
		Stacks.gameObject.SetActive(Buff.Stacks > 1);
		Stacks.text = Buff.Stacks.ToString();
		DisplayedStacks = Buff.Stacks;

		gameObject.AddComponent<MouseHoverTrigger>().Initialize(Icon, buff, CombatMenu.Instance.CanProcessHoverInput);
        
		// Pop-in: the icon scales from 0 to 2 in 0.1 s, then a queued tween brings it back to 1.
		ScaleTweenData param = new ScaleTweenData
		{
			startScale = Vector2.zero,
			endScale = new Vector2(2f, 2f),
			duration = 0.1f,
			type = ScaleTweenType.Decelerated
		};
		ScaleTween.StartTween(gameObject, param);
        
		ScaleTweenData param2 = new ScaleTweenData
		{
			startScale = new Vector2(2f, 2f),
			endScale = Vector2.one,
			duration = 0.1f,
			type = ScaleTweenType.Accelerated
		};
		ScaleTween.QueueTween(gameObject, param2);
	}
    
	protected void Update()
	{
		// Once disappearing, stack changes are ignored so the shrink tween is not interrupted.
		if (IsDisappearing)
		{
			return;
		}

		if (DisplayedStacks != Buff.Stacks)
		{
			Stacks.text = Buff.Stacks.ToString();
			Stacks.gameObject.SetActive(Buff.Stacks > 1);
			DisplayedStacks = Buff.Stacks;
            
			// Any running tween is ended before the 1 to 2 to 1 pulse starts.
			ScaleTween.EndTween(gameObject, false);
			ScaleTweenData param = new ScaleTweenData
			{
				startScale = Vector2.one,
				endScale = new Vector2(2f, 2f),
				duration = 0.1f,
				type = ScaleTweenType.Decelerated
			};
			ScaleTween.StartTween(gameObject, param);
            
			ScaleTweenData param2 = new ScaleTweenData
			{
				startScale = new Vector2(2f, 2f),
				endScale = Vector2.one,
				duration = 0.1f,
				type = ScaleTweenType.Accelerated
			};
			ScaleTween.QueueTween(gameObject, param2);
		}
	}
    
	public void Disappear()
	{
		ScaleTweenData param = new ScaleTweenData
		{
			startScale = Vector2.one,
			endScale = Vector2.zero,
			duration = 0.2f,
			type = ScaleTweenType.Accelerated
		};
		ScaleTween.StartTween(gameObject, param);
		// The timer matches the 0.2 s shrink, so removal happens as the icon reaches zero scale.
		Timer.StartTimer(gameObject, 0.2f, DisappearComplete);
		IsDisappearing = true;
	}
    
	protected void DisappearComplete()
	{
        // The list is chosen by the instance's type: buffs, debuffs, or notes for any other type.
        if (Buff.BuffType == EBuffType.Buff)
			BuffContainer.Buffs.Remove(this);
		else if (Buff.BuffType == EBuffType.Debuff)
			BuffContainer.DeBuffs.Remove(this);
        else
            BuffContainer.Notes.Remove(this);

		BuffContainer.UpdatePositions();
		Destroy(gameObject);
	}
    
	public virtual void UpdatePosition(int index, int buffsPerRow, Vector3 distanceBetweenBuffs)
	{
		gameObject.SetActive(true);

		// Icons are laid out along x only, and z steps by -0.001 per index to give overlapping
		// icons distinct depths; index 3 gives x = 3 times the spacing and z = -0.103.
		Vector3 newPos = new Vector3(index * distanceBetweenBuffs.x, 0f, 0f);

		newPos.z = -0.1f + index * -0.001f;
		transform.localPosition = newPos;
	}

	public void UpdateIcons(bool selected)
	{
		// Selected monsters show the normal-size icon and others the small one; visibility then
		// follows the container's CanShow.
		Icon.sprite = selected ? iconNormal : iconSmall;

		if (BuffContainer == null)
			return;

		Icon.enabled = BuffContainer.CanShow;
		Stacks.enabled = BuffContainer.CanShow;
	}
}
