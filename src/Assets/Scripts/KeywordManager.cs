/*
 * Finds keyword markers in a text, rewrites them and lists the keywords found. Awake keeps the
 * first instance as Instance and destroys the object of any later one. For each identifier of each
 * keyword, the localized id in braces becomes that id wrapped in the keyword's color, and in
 * tildes becomes the plain id; ColorCodes then applies its own highlight replacement.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

public class KeywordManager : MonoBehaviour
{
    public static KeywordManager Instance { get; private set; }

    public List<Keyword> AllKeywords;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// text is rewritten through ref; passing foundKeywords lets several calls gather into one
    /// list, which is also returned.
    /// </summary>
    public List<Keyword> FindAndColorizeKeywords(ref string text, List<Keyword> foundKeywords = null)
    {
        if (foundKeywords == null)
        {
            foundKeywords = new List<Keyword>();
        }

        foreach (var keyword in AllKeywords)
        {
            foreach (var id in keyword.Identifier)
            {
                var localizedId = Loca.Localize(id);
                var identifier = "{" + localizedId + "}";
                var match = Regex.Match(text, identifier, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    // A keyword is listed once even when several identifiers or both marker forms
                    // match.
                    if (!foundKeywords.Contains(keyword))
                    {
                        foundKeywords.Add(keyword);
                    }
                    var highlight = ColorCodes.GetColorFormatingStart(ColorCodes.RGBToHex(keyword.Color)) + localizedId + ColorCodes.GetColorFormatingEnd();
                    // Doubling $ stops Regex.Replace from reading it as a group reference inside
                    // the color code.
                    text = Regex.Replace(text, Regex.Escape(identifier), highlight.Replace("$", "$$"), RegexOptions.IgnoreCase);
                }
                
                var match2 = "~" + localizedId + "~";
                if (Regex.Match(text, match2, RegexOptions.IgnoreCase).Success)
                {
                    if (!foundKeywords.Contains(keyword))
                    {
                        foundKeywords.Add(keyword);
                    }
                    
                    var test = localizedId; 
                    text = Regex.Replace(text, Regex.Escape(match2), test, RegexOptions.IgnoreCase);
                }
                
            }
        }

        text = ColorCodes.ReplaceTextHighlights(text);

        return foundKeywords;

    }
}
