/*
 * Rebuilds the TextMeshPro fallback chain of each mapped main font for the chosen language. When
 * the language is switched at runtime, it then refreshes localized text. The fallbacks are set
 * first, so the LocalizedText refresh that follows renders with the new chain. That refresh runs
 * across every loaded scene, the UI controller's hierarchy and the pause menu.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FontMapper : MonoBehaviour
{
    public List<FontMapping> FontMappings;

    public static FontMapper Instance => GameController.Instance.FontMapper;

    public void SetCurrentLanguage(ELanguage language, bool isSwitchingLanguage)
    {
        // Korean puts the Korean fallback ahead of the Chinese one, so glyphs found in both come
        // from the Korean font. Every other language gets only the Chinese fallback.
        if (language == ELanguage.Korean)
        {
            foreach (FontMapping fontMapping in FontMappings)
            {
                // Clearing first keeps repeated calls from stacking duplicate fallbacks on the
                // font asset.
                fontMapping.MainFont.fallbackFontAssetTable.Clear();
                fontMapping.MainFont.fallbackFontAssetTable.Add(fontMapping.KoreanFallback);
                fontMapping.MainFont.fallbackFontAssetTable.Add(fontMapping.ChineseFallback);
            }
        }
        else
        {
            foreach (FontMapping fontMapping in FontMappings)
            {
                fontMapping.MainFont.fallbackFontAssetTable.Clear();
                fontMapping.MainFont.fallbackFontAssetTable.Add(fontMapping.ChineseFallback);
            }
        }

        if (isSwitchingLanguage)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                foreach (GameObject rootGameObject in scene.GetRootGameObjects())
                {
                    UpdateLocalisationForGameObject(rootGameObject);
                }
            }
            UpdateLocalisationForGameObject(UIController.Instance.gameObject);
            PauseMenu.Instance.PopuplateMenu();
        }
    }

    /// <summary>
    /// This is a depth-first walk that calls UpdateText on this object's LocalizedText and on every
    /// descendant's. Transform children are visited whether or not they are active.
    /// </summary>
    void UpdateLocalisationForGameObject(GameObject gameObject)
    {
        LocalizedText localizedText = gameObject.GetComponent<LocalizedText>();
        if (localizedText != null)
        {
            localizedText.UpdateText();
        }

        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            UpdateLocalisationForGameObject(gameObject.transform.GetChild(i).gameObject);
        }
    }

    [System.Serializable]
    public class FontMapping
    {
        public TMP_FontAsset MainFont;
        public TMP_FontAsset ChineseFallback;
        public TMP_FontAsset KoreanFallback;
    }
}
