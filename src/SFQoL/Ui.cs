/*
 * Builds and styles the overlay UI that the plugins share. MakeCanvas creates a canvas on the menu
 * layer that survives scene loads, and Attach moves a canvas between the pause camera and overlay
 * mode. Rect, Box and Text add centred children to such a canvas. Font and BoxSprite search the
 * loaded assets on demand and keep what they find in static fields. The colour helpers read a
 * player's or slot's colour and turn it into a TMP rich-text tag.
 */
namespace SFQoL;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// Small pieces the QoL plugins share: canvas setup, rectangles, player colours.
internal static class Ui
{
    /// <summary>
    /// Cached only once found, so while it is null every access searches again.
    /// </summary>
    private static TMP_FontAsset? font;
    private static Sprite? box;
    /// <summary>
    /// Unlike the font, the sprite is searched at most once, even when that search finds nothing.
    /// </summary>
    private static bool boxSearched;
    private static Camera? menuCam;
    /// <summary>
    /// Unscaled time before which no new camera search runs; unscaled time keeps advancing while
    /// the time scale is zero.
    /// </summary>
    private static float menuCamSearchAt;

    /// The game's own font: the one of the win text, else the first Anton font found.
    public static TMP_FontAsset? Font
    {
        get
        {
            if (font == null)
            {
                GameManager? gm = GameManager.Instance;
                if (gm != null && gm.winText != null)
                    font = gm.winText.font;
                // Falls back to scanning every loaded font asset and takes the first whose name
                // starts with "Anton".
                if (font == null)
                    foreach (TMP_FontAsset f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                        if (f.name.StartsWith("Anton"))
                        {
                            font = f;
                            break;
                        }
            }
            return font;
        }
    }

    /// Rounded square of the game's menu buttons. Grey 9-slice edges: can be tinted to
    /// anything.
    public static Sprite? BoxSprite
    {
        get
        {
            if (box == null && !boxSearched)
            {
                boxSearched = true;
                foreach (Sprite s in Resources.FindObjectsOfTypeAll<Sprite>())
                    if (s.name == "box") { box = s; break; }
            }
            return box;
        }
    }

    /// The game's own UI layer, or 31 when there is none.
    public static int MenuLayer
    {
        get
        {
            int l = LayerMask.NameToLayer("MENU");
            // NameToLayer returns -1 when no layer has that name.
            return l >= 0 ? l : 31;
        }
    }

    /// Renders the canvas through the pause camera while it is active, as an overlay
    /// otherwise. The camera is looked for at most once a second.
    public static void Attach(Canvas? c)
    {
        if (c == null) return;
        // An active cached camera is reused without searching.
        if (menuCam == null || !menuCam.isActiveAndEnabled)
        {
            if (Time.unscaledTime >= menuCamSearchAt)
            {
                menuCamSearchAt = Time.unscaledTime + 1f;
                // Cleared before the scan, so a camera that has gone inactive is dropped even if
                // no new one turns up.
                menuCam = null;
                foreach (Camera cam in Camera.allCameras)
                    if (cam.name == "Camera_Pause" && (cam.cullingMask & (1 << MenuLayer)) != 0)
                    {
                        menuCam = cam;
                        break;
                    }
            }
        }
        if (menuCam != null && menuCam.isActiveAndEnabled)
        {
            // Writes only on change, so repeated calls leave a canvas that is already attached
            // alone.
            if (c.renderMode != RenderMode.ScreenSpaceCamera || c.worldCamera != menuCam)
            {
                c.renderMode = RenderMode.ScreenSpaceCamera;
                c.worldCamera = menuCam;
                // Puts the canvas plane one unit in front of the pause camera.
                c.planeDistance = 1f;
            }
        }
        else if (c.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            c.renderMode = RenderMode.ScreenSpaceOverlay;
        }
    }

    public static Canvas MakeCanvas(string name, int order)
    {
        var go = new GameObject(name) { layer = MenuLayer };
        Object.DontDestroyOnLoad(go);
        var c = go.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = order;
        // Runs after overlay mode is set, so an active pause camera is used from the start.
        Attach(c);
        var s = go.AddComponent<CanvasScaler>();
        s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(1920f, 1080f);
        // Scale is the geometric mean of the width and height ratios: at 3840x1080 it is sqrt(2 *
        // 1), about 1.41.
        s.matchWidthOrHeight = 0.5f;
        return c;
    }

    public static RectTransform Rect(Transform parent, string name)
    {
        // Children inherit the parent's layer, so a camera whose mask includes the canvas layer
        // draws them too.
        var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        // With centred anchors and pivot, anchoredPosition is an offset from the parent's centre
        // and sizeDelta is the full size.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        return rt;
    }

    public static Image Box(Transform parent, string name, Color color,
        Vector2 pos, Vector2 size, bool rounded = false)
    {
        RectTransform rt = Rect(parent, name);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        var img = rt.gameObject.AddComponent<Image>();
        img.color = color;
        // Keeps the element from catching clicks meant for the UI underneath.
        img.raycastTarget = false;
        if (rounded && BoxSprite != null)
        {
            img.sprite = BoxSprite;
            // Sliced only when the sprite has 9-slice borders; without them the image stays Simple
            // and stretches.
            if (BoxSprite.border.sqrMagnitude > 0f)
                img.type = Image.Type.Sliced;
        }
        return img;
    }

    public static void Fill(RectTransform rt, float inset)
    {
        // Stretches to the parent minus the inset on each side: inset 4 in a 200x100 parent gives
        // 192x92.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(inset, inset);
        rt.offsetMax = new Vector2(-inset, -inset);
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text,
        float size, Color color, TextAlignmentOptions align)
    {
        var t = Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
        // Without the game's font, TMP keeps its default font.
        if (Font != null) t.font = Font;
        t.fontSize = size;
        t.color = color;
        t.alignment = align;
        t.enableWordWrapping = false;
        t.richText = true;
        t.raycastTarget = false;
        t.text = text;
        return t;
    }

    /// A player's colour: their own body colour when known, the matching colour material
    /// otherwise.
    public static Color PlayerColor(Controller? c)
    {
        if (c != null)
        {
            // Prefers the damage-colour component on the first sprite renderer, else any in the
            // children, inactive ones included.
            SpriteRenderer? r = c.GetComponentInChildren<SpriteRenderer>();
            var set = r != null ? r.GetComponent<SetColorWhenDamaged>() : null;
            if (set == null)
                set = c.GetComponentInChildren<SetColorWhenDamaged>(true);
            // A zero start alpha is taken as unset; otherwise the colour is used fully opaque.
            if (set != null && set.startColor.a > 0f)
            {
                Color sc = set.startColor;
                sc.a = 1f;
                return sc;
            }
            ControllerHandler? ch = ControllerHandler.Instance;
            // Falls back to the colour material for the player's slot, bounds-checked against the
            // array.
            if (ch != null && ch.colors != null && c.playerID >= 0
                && c.playerID < ch.colors.Length && ch.colors[c.playerID] != null)
                return ch.colors[c.playerID].color;
        }
        return Color.white;
    }

    /// Colour of a slot (0 P1, 1 P2, 2 P3, 3 P4) even before a player slots in.
    public static Color SlotColor(int id)
    {
        ControllerHandler? ch = ControllerHandler.Instance;
        if (ch != null && ch.colors != null && id >= 0 && id < ch.colors.Length
            && ch.colors[id] != null)
        {
            Color c = ch.colors[id].color;
            c.a = 1f;
            return c;
        }
        return Color.white;
    }

    /// TMP colour tag for a player name.
    public static string Hex(Color c)
    {
        // Each channel is clamped and truncated and alpha is dropped: 0.5 gives 127, written "7F".
        return "#" + ((int)(Mathf.Clamp01(c.r) * 255f)).ToString("X2")
             + ((int)(Mathf.Clamp01(c.g) * 255f)).ToString("X2")
             + ((int)(Mathf.Clamp01(c.b) * 255f)).ToString("X2");
    }

    public static string Colored(string text, Color c)
    {
        return "<color=" + Hex(c) + ">" + text + "</color>";
    }

    public static Color WithAlpha(Color c, float a) { c.a = a; return c; }

    public static readonly Color Panel = new(0.176f, 0.176f, 0.176f);
    public static readonly Color Strip = new(0.147f, 0.147f, 0.147f);
    public static readonly Color Item = new(0.265f, 0.265f, 0.265f);
    public static readonly Color Grey = new(0.6f, 0.6f, 0.6f);
}
