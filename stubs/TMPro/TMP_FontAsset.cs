// Stand-in for TMPro.TMP_FontAsset (TextMeshPro package): a font asset with its fallback list; no glyphs.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
    }
}
