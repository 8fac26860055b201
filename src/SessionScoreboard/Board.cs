using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SessionScoreboard
{
    // Session scores, drawn on the pause menu and as a board on the lobby wall beside the lobby line.
    // The pause panel fades in while paused. Holding both sticks, or Delete, clears the scores.
    internal class Board : MonoBehaviour
    {
        const float HoldTime = 2f;
        // Measured on both the wall text and the canvas text, so the canvas table can match the wall's width
        const string Probe = "P1 WINS KILLS DEATHS 0123456789";

        // Camera and screen as they were at the last capture; the wall board is only measured while they stay still.
        Vector3 lastCamPos;
        float lastOrtho;
        int lastScreenW;
        int lastScreenH;

        Canvas canvas;
        CanvasGroup group;
        TextMeshProUGUI table;
        TextMeshProUGUI hint;
        float captureAt;
        // Where the wall board lies on the canvas, its width, its font size and scale there, and the gap
        // to the hint below it. These are the defaults until Capture has measured the wall board.
        Vector2 boardTopLeft = new Vector2(-862.9f, 469.2f);
        float boardWidth = 453f;
        float boardFont = 28.06f;
        float lobbyScale = 1f;
        float hintGap = 18.9f;
        int drawn = -1;
        int drawnPlayers = -1;
        float held;
        bool waitRelease;
        PauseManager pause;
        // Per-player copies of the table and of the wall board, drawn with that player's pattern material.
        readonly TextMeshProUGUI[] panelPatterns = new TextMeshProUGUI[Scores.Slots];
        readonly TextMeshPro[] wallPatterns = new TextMeshPro[Scores.Slots];

        // The wall board and its hint are copied from the lobby's own line and hung at a fixed place beside it.
        const string LobbyLine = "KILL YOUR FRIENDS TO START";
        const float WallWidth = 8.4f;
        Color wallGrey = new Color(0.204f, 0.204f, 0.204f, 1f);
        static readonly Color PanelHintGrey = new Color(0.44f, 0.44f, 0.44f);
        TextMeshPro wall;
        TextMeshPro wallHint;
        string drawnLook = "";
        bool wallDrawn;
        float wallSearchAt;

        void LateUpdate()
        {
            if (canvas == null) Build();
            SFQoL.Ui.Attach(canvas);

            bool on = !MatchmakingHandler.IsNetworkMatch && Plugin.Enabled.Value;
            if (on && GameManager.stillInMenu && wall == null) MakeWall();
            if (wall != null && wall.gameObject.activeSelf != on)
            {
                wall.gameObject.SetActive(on);
                if (wallHint != null) wallHint.gameObject.SetActive(on);
                // Redraws so the wall's pattern copies follow it.
                wallDrawn = false;
            }

            if (pause == null && GameManager.Instance != null) pause = GameManager.Instance.GetComponent<PauseManager>();
            // With no PauseManager found the pause menu counts as showing; otherwise the panel
            // shows only while the pause animation is not in state1.
            bool menu = pause == null || (pause.pauseAnim != null && !pause.pauseAnim.state1);
            bool paused = on && PauseManager.isPaused && menu;
            // fades by alpha rather than switching the GameObjects off
            group.alpha = Mathf.MoveTowards(group.alpha, paused ? 1f : 0f, Time.unscaledDeltaTime * 6f);

            // who is in the match and the paint they wear can both move without the score moving,
            // which repainting on the score alone would miss
            int playersNow = PlayersMask();
            string look = Looks(playersNow);
            // Also repaints when the wall board appears or disappears, since Draw writes the wall
            // text only while it exists.
            if (drawn != Scores.Version || drawnPlayers != playersNow || wallDrawn != (wall != null) || look != drawnLook)
            {
                drawnLook = look;
                Draw(playersNow);
            }
            SyncWallPatterns();

            if (GameManager.stillInMenu && wall != null && Time.unscaledTime >= captureAt)
            {
                captureAt = Time.unscaledTime + 0.5f;
                Capture();
            }

            bool holding = on && (paused || (GameManager.stillInMenu && wall != null)) && Holding();
            if (!holding) waitRelease = false;
            // Accumulates hold time only while the input is held and not waiting for release;
            // after a reset the input must be let go before another hold can start, so one long
            // press clears the scores once.
            held = holding && !waitRelease ? held + Time.unscaledDeltaTime : 0f;
            if (held >= HoldTime)
            {
                Scores.Reset();
                held = 0f;
                waitRelease = true;
                resetAt = Time.unscaledTime;
            }

            AnimateWallHint();
        }

        void MakeWall()
        {
            // Searches for the lobby line at most once a second, since FindObjectsOfType walks
            // every TextMeshPro in the scene.
            if (Time.unscaledTime < wallSearchAt) return;
            wallSearchAt = Time.unscaledTime + 1f;
            TextMeshPro line = null;
            foreach (var t in FindObjectsOfType<TextMeshPro>())
                if (t.text == LobbyLine) { line = t; break; }
            if (line == null) return;
            // The wall takes the lobby line's actual colour, replacing the default grey, so Dim
            // and the hint tone towards it.
            wallGrey = line.color;

            wall = Copy(line, "SessionScoreboard");
            wall.fontSize = 5.2f;
            wall.alignment = TextAlignmentOptions.TopLeft;
            wall.lineSpacing = -8f;
            wall.rectTransform.sizeDelta = new Vector2(WallWidth, 8f);
            wall.rectTransform.pivot = new Vector2(0.5f, 1f);
            // Fixed height and depth beside the lobby line, keeping only its x.
            wall.transform.position = new Vector3(line.transform.position.x, 8.7f, 11.8f);

            wallHint = Copy(line, "SessionScoreboardHint");
            wallHint.fontSize = 2.6f;
            wallHint.alignment = TextAlignmentOptions.Top;
            wallHint.rectTransform.sizeDelta = new Vector2(WallWidth, 1.5f);
            wallHint.rectTransform.pivot = new Vector2(0.5f, 1f);
            wallHint.text = "HOLD BOTH STICKS TO RESET";
            // Forces the next LateUpdate to redraw so the new wall receives the board text.
            wallDrawn = false;
        }

        static TextMeshPro Copy(TextMeshPro source, string name)
        {
            var copy = Object.Instantiate(source, source.transform.parent);
            copy.name = name;
            copy.enableWordWrapping = false;
            copy.richText = true;
            return copy;
        }

        // Time since the reset is the only thing distinguishing "confirmed" from "starting"
        float resetAt = -10f;

        void AnimateWallHint()
        {
            string wanted = "HOLD BOTH STICKS TO RESET";
            float redAmount = 0f;
            float sinceReset = Time.unscaledTime - resetAt;
            // For 1.6 seconds after a reset the hint reads "SCORES RESET": full red for 0.8 s,
            // then fading to grey by 1.6 s (at 1.2 s, red is 0.5).
            if (sinceReset < 1.6f)
            {
                wanted = "SCORES RESET";
                // Full red, fading back to grey over the second half
                redAmount = 1f - Mathf.Clamp01((sinceReset - 0.8f) / 0.8f);
            }
            else if (held > 0f)
            {
                wanted = "RESETTING...";
                // Reddens in step with the hold, e.g. half red after 1 s of the 2 s hold.
                redAmount = held / HoldTime;
            }
            var red = new Color(0.75f, 0.32f, 0.3f, 1f);

            if (hint.text != wanted) hint.text = wanted;
            hint.color = Color.Lerp(PanelHintGrey, red, redAmount);

            if (wallHint == null || wall == null) return;
            var p = wall.transform.position;
            // Keeps the wall hint 0.35 world units below the wall text's current height, which
            // changes with the number of rows.
            wallHint.transform.position = new Vector3(p.x, p.y - wall.preferredHeight - 0.35f, p.z);
            if (wallHint.text != wanted) wallHint.text = wanted;
            wallHint.color = Color.Lerp(wallGrey, red, redAmount);
        }

        // A player colour toned down towards the wall's own grey
        string Dim(Color c)
        {
            // 38% of the way from the wall grey to the player's colour.
            return SFQoL.Ui.Hex(Color.Lerp(wallGrey, c, 0.38f));
        }

        void Capture()
        {
            var cam = Camera.main;
            if (cam == null || wall == null || wallHint == null || !wall.gameObject.activeInHierarchy) return;

            // Nothing is read while the camera or the screen is changing; a still frame is read every half second.
            var p = cam.transform.position;
            // A frame is still when the camera moved less than 0.01 units, its orthographic size
            // changed under 0.001, and the screen size is unchanged.
            bool still = (p - lastCamPos).sqrMagnitude < 0.0001f && Mathf.Abs(cam.orthographicSize - lastOrtho) < 0.001f
                         && Screen.width == lastScreenW && Screen.height == lastScreenH;
            // Stored every call, so a move followed by a still frame is read on the next capture,
            // half a second later.
            lastCamPos = p;
            lastOrtho = cam.orthographicSize;
            lastScreenW = Screen.width;
            lastScreenH = Screen.height;
            if (!still) return;

            var canvasRt = (RectTransform)canvas.transform;
            var ui = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            var corners = new Vector3[4];
            wall.rectTransform.GetWorldCorners(corners);   // bottom left, top left, top right, bottom right

            var topLeft = ToCanvas(canvasRt, cam, ui, corners[1]);
            var topRight = ToCanvas(canvasRt, cam, ui, corners[2]);
            // The wall board's top edge length in canvas units, used as the table width.
            float width = (topRight - topLeft).magnitude;
            if (width < 10f || wall.rectTransform.rect.width <= 0f) return;   // too small to measure
            if (!canvasRt.rect.Contains(topLeft) || !canvasRt.rect.Contains(topRight)) return; // off screen

            // Canvas units per wall rect unit, e.g. 453 canvas units over a rect width of 8.4
            // gives about 53.9.
            float canvasPerUnit = width / wall.rectTransform.rect.width;
            Match(table, wall);
            Match(hint, wallHint);

            // The same probe string measured on both texts at the wall's font size gives how much wider
            // the wall draws it than the canvas text does.
            float tableFont = table.fontSize;
            // Measured at the wall's size and then restored, so the table's drawn size is not left
            // changed.
            table.fontSize = wall.fontSize;
            float narrow = table.GetPreferredValues(Probe).x;
            // Falls back to 1 when the canvas text measures zero width, avoiding a division by
            // zero.
            float natural = narrow > 0f ? wall.GetPreferredValues(Probe).x / narrow : 1f;
            table.fontSize = tableFont;

            float lossyY = Mathf.Max(0.0001f, wall.transform.lossyScale.y);
            // E.g. font 5.2 with natural 0.1 and 53.9 canvas units per unit gives about 28.
            float visibleFont = wall.fontSize * natural * canvasPerUnit;

            // Laid out again only when the placement or the size has actually changed.
            bool changed = (topLeft - boardTopLeft).sqrMagnitude > 0.25f || Mathf.Abs(visibleFont - boardFont) > 0.05f
                           || Mathf.Abs(width - boardWidth) > 0.5f;
            boardTopLeft = topLeft;
            boardWidth = width;
            boardFont = visibleFont;
            lobbyScale = lossyY;
            // The 0.35 world-unit gap used by AnimateWallHint, turned into canvas units.
            hintGap = 0.35f * canvasPerUnit / lossyY;
            if (changed)
            {
                Plugin.Log.LogDebug($"Lobby board on screen: top left {topLeft}, width {width:F1}, font {visibleFont:F2}, scale {lossyY:F3}, hint gap {hintGap:F1}");
                Layout();
            }
        }

        static void Match(TextMeshProUGUI to, TextMeshPro from)
        {
            to.font = from.font;
            to.fontStyle = from.fontStyle;
            to.characterSpacing = from.characterSpacing;
            to.wordSpacing = from.wordSpacing;
            to.lineSpacing = from.lineSpacing;
        }

        static Vector2 ToCanvas(RectTransform canvasRt, Camera world, Camera ui, Vector3 p)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRt, world.WorldToScreenPoint(p), ui, out var local);
            return local;
        }

        void Layout()
        {
            // Pattern copies must share the table's font size so their labels lie on the table's
            // glyphs.
            foreach (var entry in panelPatterns) if (entry != null) entry.fontSize = boardFont;

            var rt = table.rectTransform;
            table.fontSize = boardFont;
            rt.anchoredPosition = boardTopLeft;
            rt.sizeDelta = new Vector2(boardWidth, boardFont * 8f);
            // Updates the mesh now so preferredHeight reflects the new font size and text.
            table.ForceMeshUpdate();
            // Places the hint below the table as the wall hint sits below the wall board.
            float hintY = boardTopLeft.y - (table.preferredHeight / lobbyScale + hintGap);
            hint.fontSize = boardFont * 0.5f;
            hint.rectTransform.anchoredPosition = new Vector2(boardTopLeft.x, hintY);
            hint.rectTransform.sizeDelta = new Vector2(boardWidth, boardFont);
        }

        void Build()
        {
            canvas = SFQoL.Ui.MakeCanvas("SessionScoreboardCanvas", 4);
            group = canvas.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            // The panel only displays; it never takes clicks or focus from the pause menu beneath.
            group.blocksRaycasts = false;
            group.interactable = false;

            table = SFQoL.Ui.Text(canvas.transform, "Table", "", boardFont, Color.white, TextAlignmentOptions.TopLeft);
            table.rectTransform.pivot = new Vector2(0f, 1f);
            table.lineSpacing = -8f;

            hint = SFQoL.Ui.Text(canvas.transform, "Hint", "HOLD BOTH STICKS TO RESET", boardFont * 0.5f, PanelHintGrey, TextAlignmentOptions.Top);
            hint.rectTransform.pivot = new Vector2(0f, 1f);
        }

        static bool Holding()
        {
            if (Input.GetKey(KeyCode.Delete)) return true;
            foreach (var d in InControl.InputManager.Devices)
                if (d != null && d.LeftStickButton.IsPressed && d.RightStickButton.IsPressed) return true;
            return false;
        }

        // Everyone who is in the match, as a bitmask of playerID
        static int PlayersMask()
        {
            int mask = 0;
            var ch = ControllerHandler.Instance;
            if (ch != null)
                foreach (var c in ch.players)
                    if (c != null && c.playerID >= 0 && c.playerID < Scores.Slots) mask |= 1 << c.playerID;
            return mask;
        }

        void Draw(int players)
        {
            drawn = Scores.Version;
            drawnPlayers = players;
            // Layout follows the text change because the hint's position depends on the table's
            // height.
            table.text = BoardText(players, true);
            Layout();

            wallDrawn = wall != null;
            if (wall == null) return;
            // in the lobby line's own grey, with the player colours toned down to match
            wall.color = wallGrey;
            wall.text = BoardText(players, false);
            wall.ForceMeshUpdate();
            DrawPatterns(players);
        }

        // PaintCan's PatternedText, found by reflection the first time it is needed (no PaintCan.dll reference).
        static System.Func<Controller, Material, Material> paintText;
        static bool paintLooked;

        // The player colours and pattern materials as they stand, so a change in either can be noticed
        string Looks(int playersNow)
        {
            var key = new StringBuilder();
            for (int p = 0; p < Scores.Slots; p++)
                if ((playersNow & (1 << p)) != 0)
                {
                    key.Append(SFQoL.Ui.Hex(PlayerColor(p)));
                    var pattern = PatternFor(p, table != null ? table.fontSharedMaterial : null);
                    // Instance ID 0 stands for no pattern material, so a pattern appearing or
                    // going changes the key.
                    key.Append(pattern != null ? pattern.GetInstanceID() : 0).Append(',');
                }
            return key.ToString();
        }

        void DrawPatterns(int playersNow)
        {
            for (int p = 0; p < Scores.Slots; p++)
            {
                bool has = (playersNow & (1 << p)) != 0;
                var material = has ? PatternFor(p, table.fontSharedMaterial) : null;
                if (material != null && panelPatterns[p] == null)
                {
                    // Stretched over the table with its pivot, so it lies exactly on the table's own text
                    var t = SFQoL.Ui.Text(table.rectTransform, "Pattern" + p, "", table.fontSize, Color.white, TextAlignmentOptions.TopLeft);
                    var ptRt = t.rectTransform;
                    ptRt.anchorMin = Vector2.zero;
                    ptRt.anchorMax = Vector2.one;
                    ptRt.offsetMin = ptRt.offsetMax = Vector2.zero;
                    ptRt.pivot = table.rectTransform.pivot;
                    ptRt.localScale = Vector3.one;
                    panelPatterns[p] = t;
                }
                var patternText = panelPatterns[p];
                if (patternText != null)
                {
                    patternText.gameObject.SetActive(material != null);
                    if (material != null)
                    {
                        // Same font asset and spacing as the table, on the player's pattern material,
                        // showing only that player's label.
                        patternText.font = table.font;
                        patternText.fontSize = table.fontSize;
                        patternText.lineSpacing = table.lineSpacing;
                        patternText.characterSpacing = table.characterSpacing;
                        patternText.wordSpacing = table.wordSpacing;
                        patternText.enableWordWrapping = false;
                        patternText.alignment = TextAlignmentOptions.TopLeft;
                        // Assigned only on change, avoiding a material rebuild every draw.
                        if (patternText.fontSharedMaterial != material) patternText.fontSharedMaterial = material;
                        patternText.color = Color.white;
                        patternText.text = BoardText(playersNow, true, p);
                        patternText.ForceMeshUpdate();
                    }
                }

                // The wall board's own copy for the same player
                var wallMaterial = has && wall != null && wall.gameObject.activeSelf ? PatternFor(p, wall.fontSharedMaterial) : null;
                if (wallMaterial != null && wallPatterns[p] == null)
                    wallPatterns[p] = Copy(wall, "SessionScoreboardPattern" + p);
                var worldText = wallPatterns[p];
                if (worldText != null)
                {
                    worldText.gameObject.SetActive(wallMaterial != null);
                    if (wallMaterial != null)
                    {
                        if (worldText.fontSharedMaterial != wallMaterial) worldText.fontSharedMaterial = wallMaterial;
                        // toned down towards the wall's grey, as the player colours there are
                        worldText.color = Color.Lerp(wallGrey, Color.white, 0.38f);
                        worldText.text = BoardText(playersNow, false, p);
                        worldText.ForceMeshUpdate();
                    }
                }
            }
            SyncWallPatterns();
        }

        // The wall copies sit a centimetre in front of the wall board, so they do not fight with it,
        // and follow its transform and layout
        void SyncWallPatterns()
        {
            if (wall == null) return;
            foreach (var w in wallPatterns)
            {
                if (w == null || !w.gameObject.activeSelf) continue;
                // Moves the copies 0.01 units towards the viewer along the wall's back axis.
                w.transform.position = wall.transform.position - wall.transform.forward * 0.01f;
                w.transform.rotation = wall.transform.rotation;
                w.transform.localScale = wall.transform.localScale;
                w.fontSize = wall.fontSize;
                w.alignment = wall.alignment;
                w.lineSpacing = wall.lineSpacing;
                w.rectTransform.sizeDelta = wall.rectTransform.sizeDelta;
                w.rectTransform.pivot = wall.rectTransform.pivot;
            }
        }

        static Controller PlayerIn(int slot)
        {
            var ch = ControllerHandler.Instance;
            if (ch != null)
                foreach (var c in ch.players)
                    if (c != null && c.playerID == slot) return c;
            return null;
        }

        // The colour of the player's own material, or the slot colour when there is none
        static Color PlayerColor(int slot)
        {
            var pc = PlayerIn(slot);
            var info = pc != null ? pc.GetComponent<CharacterInformation>() : null;
            if (info != null && info.myMaterial != null)
            {
                // Alpha is forced to 1 so the hex colour is never drawn see-through.
                var color = info.myMaterial.color;
                color.a = 1f;
                return color;
            }
            return SFQoL.Ui.SlotColor(slot);
        }

        // PaintCan's patterned version of the font material for the player, or null when there is none
        static Material PatternFor(int slot, Material font)
        {
            var player = PlayerIn(slot);
            return player != null && font != null ? PatternedText(player, font) : null;
        }

        static Material PatternedText(Controller player, Material font)
        {
            if (!paintLooked)
            {
                // The lookup runs only once; if PaintCan is missing then, paintText stays null and
                // patterns are never drawn.
                paintLooked = true;
                if (BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("stickfight.paintcan", out var info) && info.Instance != null)
                {
                    var api = info.Instance.GetType().Assembly.GetType("PaintCan.PaintCanApi");
                    var method = api?.GetMethod("PatternedText", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (method != null)
                        paintText = (System.Func<Controller, Material, Material>)System.Delegate.CreateDelegate(
                            typeof(System.Func<Controller, Material, Material>), method);
                }
            }
            return paintText?.Invoke(player, font);
        }

        // The header and one row per player. With onlySlot set, everything but that player's label is
        // drawn transparent, for the pattern copies laid over the board.
        string BoardText(int players, bool panelColours, int onlySlot = -1)
        {
            bool alphaMask = onlySlot >= 0;
            // The mask pass writes no colour tags, leaving the pattern material's own look in
            // place.
            if (alphaMask) panelColours = false;
            var text = new StringBuilder();
            if (alphaMask) text.Append("<alpha=#00>");
            if (panelColours) text.Append("<color=#9A9A9A>");
            text.Append("<size=55%><pos=24%>WINS<pos=49%>KILLS<pos=74%>DEATHS</size>");
            if (panelColours) text.Append("</color>");
            int rows = 0;
            for (int p = 0; p < Scores.Slots; p++)
                if ((players & (1 << p)) != 0)
                {
                    rows++;
                    var c = PlayerColor(p);
                    // Everything except this player's label is at alpha 0 but still laid out, so
                    // the label lands exactly over the board's own.
                    if (alphaMask) text.Append(p == onlySlot ? "\n<alpha=#FF>P" + (p + 1) + "<alpha=#00>" : "\nP" + (p + 1));
                    else text.Append("\n<color=").Append(panelColours ? SFQoL.Ui.Hex(c) : Dim(c)).Append(">P").Append(p + 1).Append("</color>");
                    text.Append("<pos=24%>").Append(Scores.Wins[p]).Append("<pos=49%>").Append(Scores.Kills[p]).Append("<pos=74%>").Append(Scores.Deaths[p]);
                }
            // Only the mask pass goes to nothing when nobody is there; the display pass writes
            // "NOBODY HAS JOINED" beneath the header
            if (rows == 0 && alphaMask) return "";
            if (rows == 0) text.Append(panelColours ? "\n<color=#9A9A9A><size=55%>NOBODY HAS JOINED</size></color>" : "\n<size=55%>NOBODY HAS JOINED</size>");
            return text.ToString();
        }
    }
}
