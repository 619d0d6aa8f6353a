/*
 * At startup, sets point filtering on each assigned font's texture so glyphs are sampled without
 * smoothing.
 */
using UnityEngine;

public class FontManager : MonoBehaviour
{
    [SerializeField] private Font[] fonts;

    private void Awake()
    {
        for (int i = 0; i < fonts.Length; i++)
        {
            fonts[i].material.mainTexture.filterMode = FilterMode.Point;
        }
    }
}
