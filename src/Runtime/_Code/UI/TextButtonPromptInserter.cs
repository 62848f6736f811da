/*
 * Replaces <key>Name</key> tags in a TextMeshPro text with a prompt for the input bound to that
 * action on the most recently used device. The inserter installs the preprocessor on its text. The
 * preprocessor hands each raw string back to the inserter, and a device change reassigns that raw
 * string so the tags are resolved again.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class TextButtonPromptInserter : MonoBehaviour
{
    public TextMeshPro Text;

    private string currentText;

    private void Awake()
    {
        if (Text == null)
        {
            Text = GetComponent<TextMeshPro>();
        }

        // From here on every text TextMeshPro processes passes through PreprocessText.
        Text.textPreprocessor = new ButtonPromptPreprocessor(this);
    }

    public void SetCurrentText(string text)
    {
        currentText = text;
    }

    private void OnEnable()
    {
        // Without both singletons no device listener is added, and OnDisable skips removing it for
        // the same reason.
        if (GameController.Instance == null || InputTracker.Instance == null)
        {
            return;
        }

        InputTracker.Instance.AddDeviceChangedListener(UpdateText);
    }

    private void OnDisable()
    {
        if (GameController.Instance == null || InputTracker.Instance == null)
        {
            return;
        }

        InputTracker.Instance.RemoveDeviceChangedListener(UpdateText);
    }

    private void UpdateText()
    {
        // Clearing first makes the next assignment count as a change even when the stored string
        // is the same, so prompts are rebuilt for the new device.
        Text.text = string.Empty;
        Text.text = currentText;
    }
}

public class ButtonPromptPreprocessor : ITextPreprocessor
{
    private const string KEY_PATTERN = @"<key>(.*?)</key>";

    private TextButtonPromptInserter parent;

    private string lastProcessed = string.Empty;

    public ButtonPromptPreprocessor(TextButtonPromptInserter parent)
    {
        this.parent = parent;
    }

    public string PreprocessText(string text)
    {
        // Text that equals the last output is returned untouched, so an already resolved string is
        // not stored as the raw text.
        if (lastProcessed == text)
        {
            return text;
        }

        parent.SetCurrentText(text);

        // The lazy pattern matches each tag pair on its own. For example, "<key>A</key> or
        // <key>B</key>" gives two matches, not one spanning both.
        lastProcessed = Regex.Replace(text, KEY_PATTERN, m =>
        {
            return GetButtonPrompt(m.Groups[1].Value);
        });

        return lastProcessed;
    }

    private string GetButtonPrompt(string inputString)
    {
        // The tag content must match an EInputType name exactly, case included; otherwise the tag
        // becomes "INVALID_KEY".
        if (Enum.TryParse(typeof(EInputType), inputString, false, out object result))
        {
            EInputType inputType = (EInputType)result;

            var action = InputUtils.GetAction(inputType);
            var bindings = InputUtils.GetFirstBindingForType(action, InputTracker.Instance.RecentDevice);

            StringBuilder sb = new StringBuilder();
            // Bindings are appended from last to first.
            for (int i = bindings.Length - 1; i >= 0; i--)
            {
                sb.Append(GetButtonDisplayString(bindings[i]));
            }

            return sb.ToString();
        }

        return "INVALID_KEY";
    }

    private string GetButtonDisplayString(InputBinding binding)
    {
        EInputDeviceType device = InputTracker.Instance.RecentDevice;

        // Keyboard keys become their display string inside a style tag. Other devices get a tinted
        // sprite tag named after the button's sprite.
        if (device == EInputDeviceType.Keyboard)
        {
            // Asian fonts seem to mix up the square brackets used to wrap input keys. Maybe because Noto Sans is dodgy. With the style tag it seems to convert the brackets properly.
            return $"<style=\"special\">{binding.ToDisplayString()}</style>";
        }

        var sprite = "";

        var buttonType = InputUtils.GetButtonType(binding);
        var sprites = InputUtils.GetButtonSprites();

        var spriteTexture = sprites[buttonType];
        if (spriteTexture != null)
            sprite = spriteTexture.name;
        else
            return "MISSING_KEY_SPRITE";

        return $"<sprite=\"{sprite}\" index=0 color=#f1c61b>";
    }
}
