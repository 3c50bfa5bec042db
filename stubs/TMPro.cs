// Stand-in for TextMeshPro (TMPro), the engine's text package, not rebuilt:
// only the members that src/ and the host's part in example/ call.
using UnityEngine.UI;

namespace TMPro
{
    public enum HorizontalAlignmentOptions { Left, Right }

    public class TextMeshProUGUI : Graphic
    {
        /// <summary>
        /// A plain field here; in TMP, setting text marks the mesh for rebuild.
        /// </summary>
        public string text;
        public float fontSize;
        public HorizontalAlignmentOptions horizontalAlignment;
    }
}
