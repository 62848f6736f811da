/*
 * Builds the dialogue display's object tree in code rather than loading it from an asset.
 * CreateDialogueDisplay makes one inactive root and calls CreateCharacterDisplay once per side.
 * Each side gets a portrait with three marker transforms, a speech box and a choice-event box, and
 * each box gets a MenuList from CreateOptionList fed by a prefab from ItemPrefab. The helpers
 * Text, Position and Clip each create one child or asset and return the component that a display
 * field needs. Everything hangs under the given parent transform.
 */
using TMPro;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The dialogue display of the UIController (its prefab in the UI scene): two character displays, left (the player, Siriux) and right
    /// (the NPC), each with a speech box (name, text, option list) and a choice-event box (text, option list), as the display's
    /// DialogueCharacterDisplay components expect them. Blank art: no sprites; the animation clips only have their lengths.
    /// </summary>
    public static class DialogueUiContent
    {
        /// <summary>Builds the dialogue display under the parent (inactive until a dialogue opens it) and returns it, for UIController.DialogueDisplay.</summary>
        public static DialogueDisplay CreateDialogueDisplay(Transform parent)
        {
            GameObject root = new GameObject("DialogueDisplay");
            root.transform.SetParent(parent, false);
            // The root is deactivated before DialogueDisplay is added. In Unity, this means the
            // component's Awake and OnEnable wait until something activates the root.
            root.SetActive(false);

            DialogueDisplay display = root.AddComponent<DialogueDisplay>();
            // Both sides sit at the same height, 160 units either side of centre. Only the right
            // one is mirrored, and that flag also flips the sign of its marker offsets below.
            display.LeftCharacter = CreateCharacterDisplay(root, "LeftCharacter", new Vector3(-160f, -40f, 0f), false);
            display.RightCharacter = CreateCharacterDisplay(root, "RightCharacter", new Vector3(160f, -40f, 0f), true);
            return display;
        }

        private static DialogueCharacterDisplay CreateCharacterDisplay(GameObject parent, string name, Vector3 position, bool mirrored)
        {
            GameObject go = GameScenes.Child(parent, name);
            go.transform.localPosition = position;
            DialogueCharacterDisplay display = go.AddComponent<DialogueCharacterDisplay>();
            display.MirrorHorizontally = mirrored;

            // The character's portrait: its parent is moved between the hidden, inactive and active positions.
            GameObject characterRoot = GameScenes.Child(go, "CharacterRoot");
            GameObject sprite = GameScenes.Child(characterRoot, "Character");
            display.Character = sprite.AddComponent<SpriteRenderer>();
            display.CharacterColor = sprite.AddComponent<SpriteColor>();

            display.CharacterActivePosition = Position(go, "ActivePosition", new Vector3(0f, 0f, 0f));
            // For the left side the inactive marker is at x -20 and the hidden marker at x -80;
            // for the right side they are at +20 and +80. A receding portrait therefore slides
            // outward, and both markers drop by 8.
            display.CharacterInactivePosition = Position(go, "InactivePosition", new Vector3(mirrored ? 20f : -20f, -8f, 0f));
            display.CharacterHiddenPosition = Position(go, "HiddenPosition", new Vector3(mirrored ? 80f : -80f, -8f, 0f));
            display.CharacterActiveColor = Color.white;
            display.CharacterInactiveColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            // The hidden colour is white with zero alpha, so hiding fades the portrait out. The
            // inactive colour greys it instead.
            display.CharacterHiddenColor = new Color(1f, 1f, 1f, 0f);
            display.CharacterActiveScale = Vector3.one;
            display.CharacterInactiveScale = new Vector3(0.9f, 0.9f, 1f);
            display.CharacterHiddenScale = new Vector3(0.9f, 0.9f, 1f);

            const float tween = 0.2f;
            // The colour, position and scale tweens cover six transitions each, 18 in all. All
            // share the 0.2 s duration, so the three properties of a transition finish together.
            foreach (ColorTweenData data in new[] { display.ColorHiddenToActive, display.ColorInactiveToActive, display.ColorHiddenToInactive,
                display.ColorActiveToInactive, display.ColorInactiveToHidden, display.ColorActiveToHidden })
                data.duration = tween;
            foreach (PositionTweenData data in new[] { display.PositionHiddenToActive, display.PositionInactiveToActive, display.PositionHiddenToInactive,
                display.PositionActiveToInactive, display.PositionInactiveToHidden, display.PositionActiveToHidden })
                data.duration = tween;
            foreach (ScaleTweenData data in new[] { display.ScaleHiddenToActive, display.ScaleInactiveToActive, display.ScaleHiddenToInactive,
                display.ScaleActiveToInactive, display.ScaleInactiveToHidden, display.ScaleActiveToHidden })
                data.duration = tween;

            // Speech box: name, text and the option list.
            display.TextBoxContainer = GameScenes.Child(go, "TextBoxContainer");
            display.TextBox = GameScenes.Child(display.TextBoxContainer, "TextBox");
            display.TextBoxAnimator = display.TextBox.AddComponent<Animator>();
            display.TextBoxArrow = GameScenes.Child(display.TextBox, "Arrow");
            display.NameText = Text(display.TextBox, "Name");
            display.DialogueText = Text(display.TextBox, "Text");
            display.DialogOptions = CreateOptionList(display.TextBoxContainer, "DialogOptions", ItemPrefab("DialogueOption"));
            // With options the box is raised to y 40; without them it sits at y 20, leaving 20
            // units for the option list.
            display.TextBoxWithOptionsPosition = Position(display.TextBoxContainer, "WithOptionsPosition", new Vector3(0f, 40f, 0f));
            display.TextBoxNoOptionsPosition = Position(display.TextBoxContainer, "NoOptionsPosition", new Vector3(0f, 20f, 0f));
            display.AnimationFadeInDialogue = Clip("DialogueBox_FadeIn", 0.15f);
            display.AnimationFadeOutDialogue = Clip("DialogueBox_FadeOut", 0.15f);
            display.AnimationStayActiveDialogue = Clip("DialogueBox_Stay", 0.1f);
            // Only the inner TextBox starts inactive and its container stays active. For the event
            // box, the whole container is deactivated instead.
            display.TextBox.SetActive(false);

            // Choice-event box: text and the option list with its small and refuse entries.
            display.EventTextBoxContainer = GameScenes.Child(go, "EventTextBoxContainer");
            display.EventTextBox = GameScenes.Child(display.EventTextBoxContainer, "EventTextBox");
            display.EventTextBoxAnimator = display.EventTextBox.AddComponent<Animator>();
            display.EventText = Text(display.EventTextBox, "EventText");
            display.ChoiceEventOptions = CreateOptionList(display.EventTextBoxContainer, "ChoiceEventOptions", ItemPrefab("ChoiceEventOption"));
            // The small and refuse prefabs are not given to the option list. They are kept on the
            // display beside the list's own item prefab, which is built by a separate ItemPrefab
            // call.
            display.ChoiceEventSmallPrefab = ItemPrefab("ChoiceEventSmallOption");
            display.ChoiceEventRefusePrefab = ItemPrefab("ChoiceEventRefuseOption");
            display.AnimationFadeInEvent = Clip("EventBox_FadeIn", 0.15f);
            display.AnimationFadeOutEvent = Clip("EventBox_FadeOut", 0.15f);
            display.AnimationStayActiveEvent = Clip("EventBox_Stay", 0.1f);
            display.EventTextBoxContainer.SetActive(false);

            // The tooltip of a hovered choice (skill, equipment, perk) with its keyword list, assembled like the UI's other tooltips.
            display.SkillTooltip = UiPrefabBuilder.Build<SkillTooltip>(go, "SkillTooltip");
            display.KeywordList = UiPrefabBuilder.Build<KeywordTooltipList>(go, "KeywordList");

            return display;
        }

        private static MenuList CreateOptionList(GameObject parent, string name, MenuListItem itemPrefab)
        {
            GameObject go = GameScenes.Child(parent, name);
            MenuList list = go.AddComponent<MenuList>();
            list.MenuItemPrefab = itemPrefab;
            // The list's root is its own object, so items it creates land under the list and not
            // under the box.
            list.RootElement = go;
            // Items wrap into a new column after six.
            list.MaxItemsPerColumn = 6;
            return list;
        }

        private static MenuListItem ItemPrefab(string name)
        {
            // The item is built inside the BuildingPrefabs scope and returned from within it, so
            // the scope is disposed only after the object and its text child exist. Each call
            // builds a fresh prefab, so no two lists share an item prefab.
            using (EngineHost.BuildingPrefabs())
            {
                GameObject go = new GameObject(name);
                MenuListItem item = go.AddComponent<MenuListItem>();
                item.Text = Text(go, "Text");
                // Every item is 200 by 16 units, whatever its text.
                item.ItemSize = new Vector2(200f, 16f);
                return item;
            }
        }

        private static TextMeshPro Text(GameObject parent, string name)
        {
            // Adds the world-space TextMeshPro component, not the canvas TextMeshProUGUI, to a new
            // named child.
            return GameScenes.Child(parent, name).AddComponent<TextMeshPro>();
        }

        private static Transform Position(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = GameScenes.Child(parent, name);
            // The marker is an empty object. Its Transform is returned so the display can read the
            // local position set here as a target.
            go.transform.localPosition = localPosition;
            return go.transform;
        }

        private static AnimationClip Clip(string name, float length)
        {
            // The clip has no curves; only its name and length are set.
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.length = length;
            return clip;
        }
    }
}
