/*
 * Draws and drives an in-game menu built with Unity IMGUI, including the overlays it paints over
 * the world. Update tracks entering and leaving a world, brings saved cheats back a few seconds
 * after entry, toggles the menu on the configured key, ticks cheats and applies a dragged time of
 * day once dragging stops. OnGUI builds styles on its first call. While in a world it draws the
 * overlays (labels over actors, the aim line, helper tags, HUD toasts, the backpack search bar),
 * then draws either the menu window or a small note. Each Page method lays out rows from the top
 * with a running y, using shared row helpers that read and write config entries directly, and
 * records how far it reached in _contentBottom so DrawMenu can scroll it. SetOpen is the one place
 * that switches the cursor, the look input and, optionally, the time scale.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Sons.Input;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu
{
    /// <summary>
    /// The whole menu, drawn with Unity IMGUI.
    /// </summary>
    public class Menu : MonoBehaviour
    {
        // ---------- layout ----------------------------------------------------
        private const float W = 820f;
        /// <summary>
        /// Window height in GUI units before the Menu size scale. DrawMenu divides the screen size
        /// by the scale and centres a W by H rectangle in what is left, so these sizes never change
        /// with the setting.
        /// </summary>
        private const float H = 620f;
        /// <summary>
        /// Width of the left sidebar. It is also reused as the width of the Look page preview and
        /// of the text box in TextRow. The Teleport list stops this many units above the bottom of
        /// the page, leaving room for the save button and the quick rows.
        /// </summary>
        private const float Side = 170f;

        // soft purple
        private static readonly Color Accent = new Color(0.62f, 0.42f, 0.98f);
        /// <summary>
        /// Main text colour, also used to tint the slider knob drawn by SliderRow.
        /// </summary>
        private static readonly Color Text = new Color(0.914f, 0.902f, 0.882f);
        private static readonly Color Dim = new Color(0.56f, 0.54f, 0.51f);
        /// <summary>
        /// Six percent white hairline that Row draws under every row to separate it from the next.
        /// </summary>
        private static readonly Color Line = new Color(1f, 1f, 1f, 0.06f);
        /// <summary>
        /// Translucent fill shared by item cards, Kelvin cards, vehicle slots and the resting state
        /// of the stash picker cells.
        /// </summary>
        private static readonly Color Card = new Color(1f, 1f, 1f, 0.05f);
        /// <summary>
        /// Grey used for a switched-off toggle pill, empty slider tracks and the background of the
        /// Kelvin health bar.
        /// </summary>
        private static readonly Color Off = new Color(0.231f, 0.239f, 0.251f);

        /// <summary>
        /// Sidebar order of the pages. DrawMenu dispatches on these exact strings in a switch, and
        /// TitlePages matches them as well, so a renamed entry must change in every place. The
        /// numbers in Sections are positions in this array.
        /// </summary>
        private static readonly string[] Pages =
        {
            "Player", "World", "Building", "Items", "Teleport", "Movement", "Inventory",
            "Lights & Aim", "Vehicles", "Look", "Kelvin & Virginia", "Save", "Performance", "Mods", "Settings",
        };

        // ---------- state -----------------------------------------------------
        internal static bool IsOpen;
        /// <summary>
        /// Set in Awake to the instance that woke, giving static callers a way to reach the live
        /// menu.
        /// </summary>
        internal static Menu Instance;
        /// <summary>
        /// Counts exceptions caught in OnGUI. Each one also forces the menu closed.
        /// </summary>
        internal static int DrawErrors;
        /// <summary>
        /// Instance copy of IsOpen. SetOpen writes both of them together, so they only differ
        /// inside a single call.
        /// </summary>
        private bool _open;
        /// <summary>
        /// World state seen by the previous Update. Comparing it with SafeInWorld is how entering
        /// and leaving a world are detected as one-frame edges.
        /// </summary>
        private bool _inWorld;
        private bool _stylesReady;
        /// <summary>
        /// True while KeyRow waits for a new key. Update then ignores the open key, so pressing it
        /// as the new binding does not also toggle the menu.
        /// </summary>
        private bool _waitingKey;
        /// <summary>
        /// Whether the weather dropdown on the World page is expanded. Switching pages collapses
        /// it.
        /// </summary>
        private bool _weatherOpen;
        /// <summary>
        /// Index, in the filtered backup list, of the row whose Restore button has been clicked
        /// once. A value of -1 means no row is armed.
        /// </summary>
        private int _restoreConfirm = -1;
        private int _page;
        /// <summary>
        /// How far the current page is shifted up, in GUI units. It is reset to 0 whenever a page
        /// is chosen.
        /// </summary>
        private float _pageScroll;
        /// <summary>
        /// Bottom y of the page just drawn, in the page's own coordinates. DrawMenu sets it to 0
        /// before each page. A page that never writes it therefore leaves 0 and never becomes
        /// scrollable.
        /// </summary>
        private float _contentBottom;
        /// <summary>
        /// Item ids offered as conversion targets in the Inventory page stash picker. Each id gets
        /// a 56-unit cell on a 62-unit pitch, and the row is right-aligned by count, so adding an
        /// id widens the picker leftward.
        /// </summary>
        private static readonly int[] ConvertIds = { 78, 409, 408, 406, 395, 640 };
        /// <summary>
        /// Cache key of the last item filter. Setting it to null forces PageItems to rebuild
        /// _filtered on its next draw.
        /// </summary>
        private string _lastSearch;
        private int _cat;            // index into Items.Cats
        private int _kOpen = -1;      // index into Kelvins() with the orders panel open
        /// <summary>
        /// Scroll offset of the item card grid only. It is separate from the page-wide _pageScroll.
        /// </summary>
        private float _scroll;
        private int _vehTab;          // Vehicles page: 0 golf cart, 1 Knight V
        private int _kDrop;           // Kelvin orders page: chosen drop spot
        private int _kRename = -1;    // which Kelvin is being renamed
        /// <summary>
        /// Working text of the Kelvin rename box. It is only applied when Enter or Save is pressed.
        /// </summary>
        private string _kRenameText;
        /// <summary>
        /// One-shot flag that moves keyboard focus into the Kelvin rename box on the draw after
        /// Rename is clicked, then clears itself.
        /// </summary>
        private bool _kRenameFocus;
        /// <summary>
        /// Query typed on the Mods page. When it is not blank the page shows matching settings
        /// instead of the two-column view.
        /// </summary>
        private string _modSearch = "";
        /// <summary>
        /// Guid of the mod highlighted on the Mods page. When null, the first mod in the sorted
        /// list is picked.
        /// </summary>
        private string _modSel;
        private string _renameText;
        /// <summary>
        /// One-shot flag, like _kRenameFocus, that focuses the teleport spot rename box once.
        /// </summary>
        private bool _renameFocus;
        /// <summary>
        /// Camera.main is cached here and fetched again whenever the cache compares equal to null.
        /// A destroyed Unity camera compares equal to null, so a new scene's camera is picked up
        /// this way.
        /// </summary>
        private Camera _cam;

        /// <summary>
        /// Sidebar headings, each drawn just above the page at the given Pages index. For example,
        /// ("GAMEPLAY", 5) sits above Movement and ("SYSTEM", 11) sits above Save.
        /// </summary>
        private static readonly (string, int)[] Sections =
        {
            ("CHEATS", 0), ("GAMEPLAY", 5), ("HELPERS", 10), ("SYSTEM", 11),
        };
        /// <summary>
        /// Result of the last item filter. It is rebuilt only when the search, category or
        /// favourites change.
        /// </summary>
        private List<ItemEntry> _filtered = new List<ItemEntry>();
        /// <summary>
        /// Teleport spots. They are loaded on every open and again lazily by PageTeleport when
        /// null. Edits change this list in place and then write the whole list back through
        /// Teleport.Save.
        /// </summary>
        private List<Spot> _spots;
        /// <summary>
        /// Unscaled time until which the status pill set by Flash stays on screen.
        /// </summary>
        private float _statusUntil;
        /// <summary>
        /// Time scale in effect just before the menu paused the game. SetOpen puts it back on
        /// close.
        /// </summary>
        private float _savedTimeScale = 1f;
        /// <summary>
        /// Unscaled time at which saved cheats are restored after entering a world. A value of -1
        /// means nothing is pending.
        /// </summary>
        private float _reapplyAt = -1f;

        // ---------- styles ----------------------------------------------------
        private Texture2D _round, _circle, _white;
        private GUIStyle _box, _label, _small, _title, _group, _tab, _tabOn, _brand;
        private GUIStyle _btn, _btnGhost, _field, _tag, _center, _note;
        /// <summary>
        /// Stays null if creating the system font throws. Style then leaves each style on the
        /// default font.
        /// </summary>
        private Font _font;

        private float _timeValue = 12f;
        /// <summary>
        /// Unscaled time at which a dragged time of day is applied. A value of -1 means nothing is
        /// pending.
        /// </summary>
        private float _timeSetAt = -1f;
        /// <summary>
        /// Time-of-day value being dragged, in hours, or -1 when none. PageWorld shows this value
        /// instead of the game clock while it is 0 or more.
        /// </summary>
        private float _timeSlider = -1f;

        private string _search = "";
        private string _status = "";
        private string _amountText = "1";
        /// <summary>
        /// Id, not list index, of the highlighted item card. A value of -1 means none. Because it
        /// is an id, the selection survives refiltering and category changes.
        /// </summary>
        private int _selected = -1;
        /// <summary>
        /// Spawn amount, always kept between 1 and 999 by the buttons and the text box.
        /// </summary>
        private int _amount = 1;
        /// <summary>
        /// Label shown on the weather button. It records the last successful choice and is not read
        /// back from the game.
        /// </summary>
        private string _weather = "Game decides";
        /// <summary>
        /// Index in _spots of the spot whose name is being edited, or -1 when none is.
        /// </summary>
        private int _renameIdx = -1;

        /// <summary>
        /// Pages that draw without a loaded world. Every other page shows only a "load a save"
        /// notice on the title screen.
        /// </summary>
        private static readonly HashSet<string> TitlePages =
            new HashSet<string> { "Save", "Performance", "Mods", "Settings" };

        /// <summary>
        /// Il2CppInterop needs this pointer constructor on injected MonoBehaviour types so native
        /// instances can be wrapped.
        /// </summary>
        public Menu(System.IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Sets the game's EnableLook input state to the given value. SetOpen makes the same call
        /// directly when the menu opens and closes.
        /// </summary>
        internal static void LockInput(bool on)
        {
            Sons.Input.InputSystem.SetState(TheForest.Utils.InputState.EnableLook, on);
        }

        // ---------- input -----------------------------------------------------
        private void Awake() { Instance = this; }
        /// <summary>
        /// Lets outside code open the menu on a given page, with its scroll reset. Together with
        /// TestClose and TestScroll it drives the menu without any mouse input.
        /// </summary>
        internal void TestOpen(int page) { _page = page; _pageScroll = 0; if (!_open) SetOpen(true); }
        internal void TestClose() { if (_open) SetOpen(false); }
        internal void TestScroll(float s) { _pageScroll = s; }

        /// <summary>
        /// Expose the page list so outside code can loop over pages with TestOpen.
        /// </summary>
        internal static int PageCount => Pages.Length;
        internal static string PageName(int i) => Pages[i];
        private void Update()
        {
            // Sampled once per frame. Every transition below is judged against the previous
            // frame's _inWorld.
            bool world = SafeInWorld();
            if (world && !_inWorld)
            {
                // Give the world a few seconds before saved cheats come back on.
                _reapplyAt = Time.unscaledTime + 4f;
                // Empties the item list when a new world starts, so the Items page does not keep
                // showing entries gathered before.
                Items.List.Clear();
            }
            if (!world && _inWorld)
            {
                // Left the world (to the title screen). Cheats can only run in a world,
                // so without this they would stay "on" and never run.
                Cheats.ForgetAll();
                _reapplyAt = -1f;
                // With Remember off, the saved cheat string is wiped on leaving, so nothing comes
                // back on the next load.
                if (!Settings.Remember.Value) Settings.SavedCheats.Value = "";
                _inWorld = false;
                // Closes the menu so its input switch is undone. Because _inWorld is already false
                // here, SetOpen leaves the cursor unlocked for the title screen.
                if (_open) SetOpen(false);
            }
            _inWorld = world;

            // The pending restore fires once. It uses unscaled time, so it still counts down while
            // the game is paused at time scale 0. If Remember was turned off in the meantime, the
            // saved string is cleared instead.
            if (_reapplyAt > 0 && Time.unscaledTime > _reapplyAt)
            {
                _reapplyAt = -1f;
                if (Settings.Remember.Value) Cheats.RestoreSaved(); else Settings.SavedCheats.Value = "";
            }

            // Toggles the menu on the configured key unless a key rebind is waiting, in which case
            // that keypress belongs to KeyRow.
            if (!_waitingKey && Input.GetKeyDown(Settings.OpenKey.Value)) SetOpen(!_open);

            // Cheats are ticked only inside a world, while Features.Update runs every frame and is
            // told both the world state and whether the menu is open.
            if (world) Cheats.TickAll();
            Features.Update(world, _open);

            // Apply a dragged time of day once, a moment after the drag ended, so
            // the world does not jump on every pixel while you drag.
            if (_timeSetAt > 0 && Time.unscaledTime > _timeSetAt)
            {
                _timeSetAt = -1f;
                try
                {
                    // Splits fractional hours into a clock time. For example, 13.75 gives h 13 and
                    // m 45, and 23.99 gives 23 and 59 because 0.99 times 60 is 59.4, which floors
                    // to 59. The modulo keeps h within 0 to 23.
                    int h = Mathf.FloorToInt(_timeSlider) % 24;
                    int m = Mathf.FloorToInt((_timeSlider - Mathf.Floor(_timeSlider)) * 60f);
                    Sons.Environment.TimeOfDayHolder.SetDirect(-1, h, m, 0, 0, true, -1f,
                        null, false);
                    // The flash uses the same floored minute that was just sent to the game.
                    Flash($"Time set to {h:00}:{m:00}");
                }
                catch (System.Exception e)
                {
                    Plugin.L.LogWarning("Set time failed: " + e.Message);
                    Flash("Could not set the time");
                }
                // Cleared even when setting the time failed, so PageWorld goes back to showing the
                // game's own clock.
                _timeSlider = -1f;
            }
        }

        /// <summary>
        /// The physics and post-animation hooks are forwarded only while in a world, like the cheat
        /// ticks in Update.
        /// </summary>
        private void FixedUpdate() { if (_inWorld) Features.FixedUpdate(); }

        /// <summary>Runs after the animator has finished its pose for the frame.</summary>
        private void LateUpdate() { if (_inWorld) Features.LateUpdate(); }
        /// <summary>True when there is a player and a world.</summary>
        internal static bool SafeInWorld()
        {
            // Being in the inventory also counts as in a world. Any exception thrown by the game's
            // static accessors is treated as not being in a world.
            try { return LocalPlayer.Vitals != null && (LocalPlayer.IsInWorld || LocalPlayer.IsInInventory); }
            catch { return false; }
        }

        /// <summary>
        /// The single switch between the menu and gameplay. It sets both open flags, ends any
        /// key-wait state, then changes input, cursor and time scale. Update, OnGUI, Go and the
        /// test hooks all close through here.
        /// </summary>
        private void SetOpen(bool open)
        {
            _open = open;
            IsOpen = open;
            // Clearing this lets the open key work again even if a rebind was in progress when the
            // menu closed.
            _waitingKey = false;

            try
            {
                if (open)
                {
                    // The menu needs the mouse, so the game's input is switched while
                    // it is up and put back when we close.
                    Sons.Input.InputSystem.SetState(TheForest.Utils.InputState.EnableLook, true);
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;

                    // Optionally pause the game while the menu is open.
                    if (Settings.PauseWhileOpen.Value && _inWorld)
                    {
                        _savedTimeScale = Time.timeScale;
                        Time.timeScale = 0f;
                    }

                    // Spots are read again on every open, so the list reflects what Teleport.Load
                    // returns at that moment.
                    _spots = Teleport.Load();

                    try
                    {
                        var tod = Sons.Environment.TimeOfDayHolder.GetTimeOfDay();
                        _timeValue = tod.Hours + tod.Minutes / 60f;
                    }
                    catch { }
                }
                else
                {
                    // Closing hands look input back by clearing EnableLook.
                    Sons.Input.InputSystem.SetState(TheForest.Utils.InputState.EnableLook, false);
                    // The cursor is hidden and locked again only inside a world. On the title
                    // screen it stays visible for the game's own menus.
                    if (_inWorld)
                    {
                        Cursor.visible = false;
                        Cursor.lockState = CursorLockMode.Locked;
                    }
                    // The scale is put back only if it is still exactly 0, so a scale changed
                    // elsewhere while the menu was open is kept. If the game was already at 0 when
                    // the menu paused it, the saved value is 0 and closing sets 1.
                    if (Time.timeScale == 0f) Time.timeScale = _savedTimeScale > 0 ? _savedTimeScale : 1f;
                }
            }
            catch (System.Exception e)
            {
                // The open flags were already changed before the try, so after a failure the menu
                // state stays as requested even if input or cursor did not switch.
                Plugin.L.LogWarning("Open/close input switch failed: " + e.Message);
            }
        }

        /// <summary>
        /// Shows a message in the status pill for three seconds. A newer call replaces the older
        /// text and restarts the timer.
        /// </summary>
        private void Flash(string s) { _status = s; _statusUntil = Time.unscaledTime + 3f; }

        // ---------- drawing ---------------------------------------------------
        private void OnGUI()
        {
            // Styles and textures are built on the first OnGUI call. MakeStyles sets _stylesReady
            // as its first step, so a failure partway through is not retried.
            if (!_stylesReady) MakeStyles();

            try
            {
                // ESP and the other overlays are still drawn with the menu open;
                // the menu draws over them anyway.
                if (_inWorld)
                {
                    // The overlays run for every GUI event. Most of them return early unless the
                    // event is Repaint, and DrawBackpackSearch also handles key events.
                    Esp();
                    DrawAim();
                    DrawHelperTags();
                    DrawHud();
                    DrawBackpackSearch();
                }
                // The note appears only while the menu is closed, since the window already shows
                // what is on.
                if (_open) DrawMenu();
                else if (_inWorld && Settings.ShowNote.Value) DrawNote();
            }
            catch (System.Exception e)
            {
                // Any exception during drawing is logged with its stack, counted and turns into a
                // forced close, so a broken page cannot keep throwing every frame with the cursor
                // unlocked.
                Plugin.L.LogError("Menu draw error: " + e);
                DrawErrors++;
                _open = false;
                SetOpen(false);
            }
        }

        private void DrawNote()
        {
            // Collects the labels of enabled cheats. Run speed counts only above 1.01, so float
            // noise around 1.0 does not add an entry. With nothing on, no note is drawn.
            var on = Cheats.All.Where(c => c.On).Select(c => c.Label).ToList();
            if (Settings.RunSpeed.Value > 1.01f) on.Add($"Speed {Settings.RunSpeed.Value:0.0}×");
            if (on.Count == 0) return;
            // For example, two cheats on plus speed 1.5 give a single line joined by middle dots.
            // The background box is sized from CalcSize of that exact string.
            string s = "NEBULA  " + string.Join(" · ", on);
            Vector2 sz = _note.CalcSize(new GUIContent(s));
            Rect r = new Rect(10, 10, sz.x + 20, 24);
            Round(r, new Color(0.05f, 0.06f, 0.07f, 0.55f));
            GUI.Label(new Rect(20, 12, sz.x + 10, 20), s, _note);
        }

        private void DrawMenu()
        {
            // All window drawing happens under a scale matrix, so every rect below is in unscaled
            // units. For example, a 1920-wide screen at scale 1.25 is 1536 units wide, and x0
            // becomes round((1536 - 820) / 2) = 358.
            float scale = Settings.Scale.Value;
            var old = GUI.matrix;
            // Snap to whole pixels so the menu never draws on half-pixels.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

            float x0 = Mathf.Round((Screen.width / scale - W) / 2f);
            float y0 = Mathf.Round((Screen.height / scale - H) / 2f);
            Rect win = new Rect(x0, y0, W, H);

            // Four stacked rounded boxes: a shadow offset downward, an accent outline one unit
            // larger on each side, the body, and the darker sidebar. The body alpha is 1 minus 0.9
            // times SeeThrough, so 0.6 gives 0.46.
            Round(new Rect(x0 - 6, y0 + 6, W + 12, H + 8), new Color(0, 0, 0, 0.35f));
            Round(new Rect(x0 - 1, y0 - 1, W + 2, H + 2), new Color(Accent.r, Accent.g, Accent.b, 0.45f));
            Round(win, new Color(0.055f, 0.063f, 0.071f, 1f - Settings.SeeThrough.Value * 0.9f));
            Round(new Rect(x0, y0, Side, H), new Color(0, 0, 0, 0.32f));

            GUI.Label(new Rect(x0 + 18, y0 + 18, Side, 24), "NEBULA", _brand);
            GUI.Label(new Rect(x0 + 18, y0 + 38, Side, 18), "menu 1.0.0  ·  by Prironia", _small);

            // The sidebar is laid out top-down. Each section heading adds 24 units and each tab
            // adds 26. With 15 tabs and 4 headings the list ends 548 units below the window top,
            // clear of the close hint at 590.
            float y = y0 + 62;
            for (int i = 0; i < Pages.Length; i++)
            {
                // Prints a section heading when a section starts at this page index.
                foreach (var (name, start) in Sections) if (start == i)
                    { GUI.Label(new Rect(x0 + 18, y + 6, Side, 16), name, _group); y += 24; }

                Rect tabRect = new Rect(x0, y, Side, 26);
                y += 26;
                bool cur = i == _page;
                if (cur)
                {
                    Fill(tabRect, new Color(Accent.r, Accent.g, Accent.b, 0.09f));
                    Fill(new Rect(tabRect.x, tabRect.y, 3, tabRect.height), Accent);
                }
                else if (tabRect.Contains(Event.current.mousePosition)) Fill(tabRect, new Color(1, 1, 1, 0.03f));
                GUI.Label(new Rect(tabRect.x + 18, tabRect.y + 4, tabRect.width, 20), Pages[i], cur ? _tabOn : _tab);
                // An invisible button over the whole tab row makes the entire strip clickable.
                // Choosing a page also collapses the weather dropdown and resets the page scroll.
                if (GUI.Button(tabRect, GUIContent.none, GUIStyle.none))
                { _page = i; _weatherOpen = false; _pageScroll = 0f; }
            }

            // The close hint shows the key's raw enum name, not the friendlier KeyName text.
            GUI.Label(new Rect(x0 + 18, y0 + H - 30, Side, 20), Settings.OpenKey.Value.ToString() + " to close", _small);

            // Content area to the right of the sidebar, with 24-unit margins. At the default size
            // it is 820 - 170 - 48 = 602 wide and 620 - 36 = 584 tall.
            Rect content = new Rect(x0 + Side + 24, y0 + 18, W - Side - 24 - 24, H - 36);

            // Most pages need a loaded world. Save, Settings, Performance and Mods
            // work anytime, so let them show.
            if (!_inWorld && !TitlePages.Contains(Pages[_page]))
            {
                GUI.Label(new Rect(content.x, content.y, content.width, 30), Pages[_page].ToUpper(), _title);
                GUI.Label(new Rect(content.x, content.y + 50, content.width, 40),
                    "Load a save first. Cheats work once you are in the world.", _label);
            }
            else
            {
                // The group clips page drawing to the content area and makes its coordinates
                // local. Starting inner at minus _pageScroll is what moves a page up as it
                // scrolls.
                GUI.BeginGroup(content);
                Rect inner = new Rect(0, -_pageScroll, content.width, content.height);
                _contentBottom = 0;
                // Dispatch by page name. A name in Pages with no case here draws an empty area.
                switch (Pages[_page])
                {
                    case "Player": PageCheats(inner, "Player", false); break;
                    case "World": PageWorld(inner); break;
                    case "Building": PageBuilding(inner); break;
                    case "Items": PageItems(inner); break;
                    case "Teleport": PageTeleport(inner); break;
                    case "Movement": PageMovement(inner); break;
                    case "Inventory": PageInventory(inner); break;
                    case "Lights & Aim": PageLightsAim(inner); break;
                    case "Vehicles": PageVehicles(inner); break;
                    case "Look": PageLook(inner); break;
                    case "Kelvin & Virginia": PageHelpers(inner); break;
                    case "Save": PageSave(inner); break;
                    case "Performance": PagePerformance(inner); break;
                    case "Mods": PageMods(inner); break;
                    case "Settings": PageSettings(inner); break;
                }
                GUI.EndGroup();

                // Scroll when the page is taller than the window.
                // _contentBottom is how we know how tall it is.
                float maxScroll = _contentBottom + _pageScroll - content.height + 16f;
                var ev = Event.current;
                if (maxScroll > 0)
                {
                    // Each wheel step moves the page 24 units per delta, clamped to the range. The
                    // event is used so nothing else also reacts to it, and only wheel events over
                    // the content area count.
                    if (ev.type == EventType.ScrollWheel && content.Contains(ev.mousePosition))
                    { _pageScroll = Mathf.Clamp(_pageScroll + ev.delta.y * 24f, 0, maxScroll); ev.Use(); }
                    // The scroll bar's length is the visible share of the page. In the 132 example
                    // it is 584 * 584 / 716, about 476 units, and it slides over the remaining
                    // 108.
                    float barH = content.height * content.height / (content.height + maxScroll);
                    Round(new Rect(content.xMax + 8f, content.y + (content.height - barH) * (_pageScroll / maxScroll), 4f, barH),
                        new Color(1, 1, 1, 0.18f));
                }
                else _pageScroll = 0;
            }

            if (Time.unscaledTime < _statusUntil)
            {
                Vector2 sz = _small.CalcSize(new GUIContent(_status));
                // The status pill sits in the window's bottom-right corner, with its width taken
                // from the message text.
                Rect pill = new Rect(x0 + W - sz.x - 40, y0 + H - 34, sz.x + 24, 24);
                Round(pill, new Color(Accent.r, Accent.g, Accent.b, 0.16f));
                GUI.Label(new Rect(pill.x + 12, pill.y + 4, sz.x + 4, 18), _status, _small);
            }

            // Puts the previous GUI matrix back so nothing drawn after the window is scaled.
            GUI.matrix = old;
        }

        /// <summary>
        /// Draws the page title and an optional right-aligned note on the same line. It returns the
        /// y 40 units lower, where the first row begins.
        /// </summary>
        private float Header(Rect c, string title, string right = null)
        {
            GUI.Label(new Rect(c.x, c.y, c.width, 30), title, _title);
            if (right != null) GUI.Label(new Rect(c.x, c.y + 6, c.width, 20), right, _smallRight);
            return c.y + 40;
        }

        /// <summary>
        /// Walks the cheat catalogue in order, keeping only this page's cheats. A group heading is
        /// printed each time the group changes, so cheats of one group must sit next to each other
        /// in the catalogue or their heading repeats. Returns the y below the last row.
        /// </summary>
        private float CheatRows(Rect c, float y, string page)
        {
            string lastGroup = null;
            foreach (var cheat in Cheats.All)
            {
                if (cheat.Page != page) continue;
                if (cheat.Group != lastGroup) { lastGroup = cheat.Group; y = Group(c, y, lastGroup); }
                bool on = cheat.On;
                // The cheat is set only when its row was clicked. ToggleRow has already flipped
                // the local copy at that point.
                if (ToggleRow(new Rect(c.x, y, c.width, 30), cheat.Label, ref on, cheat.IsNew)) Cheats.Set(cheat, on);
                y += 30;
            }
            return y;
        }

        /// <summary>
        /// Draws a small accent heading. The next row starts 26 units lower.
        /// </summary>
        private float Group(Rect c, float y, string g)
        {
            GUI.Label(new Rect(c.x, y + 8, c.width, 16), g, _group);
            return y + 26;
        }

        // ---------- pages -----------------------------------------------------

        private void PageCheats(Rect c, string page, bool withSpeed)
        {
            // Counts this page's enabled cheats for the header note, for example "3 on". With none
            // on, no note is shown.
            int n = Cheats.All.Count(k => k.Page == page && k.On);
            float y = Header(c, page.ToUpper(), n > 0 ? $"{n} on" : null);
            y = CheatRows(c, y, page);
            // The Player page passes false, so this run speed slider is not drawn there. The
            // Movement page draws its own.
            if (withSpeed)
            {
                float v = Settings.RunSpeed.Value;
                float nv = SliderRow(new Rect(c.x, y, c.width, 30), "Run speed", v, 1f, 3f, $"{v:0.0}×", true);
                // Only a real change is applied, rounded to tenths. For example, a drag to 1.87
                // sets speed 1.9.
                if (System.Math.Abs(nv - v) > 0.001f) Speed.Set(Mathf.Round(nv * 10f) / 10f);
            }
        }

        private void PageWorld(Rect c)
        {
            float y = Header(c, "WORLD");
            y = CheatRows(c, y, "World");

            // While a dragged value is waiting to be applied, the slider and readout show it
            // instead of the game clock.
            float t = _timeSlider >= 0 ? _timeSlider : CurrentHours();
            int th = Mathf.FloorToInt(t) % 24;
            // The clock's own minute is rounded back (07:02 is 7.0333… in float, 1.99998 minutes);
            // a dragged value is floored, as it is applied.
            float tmf = (t - Mathf.Floor(t)) * 60f;
            int tm = _timeSlider >= 0 ? Mathf.FloorToInt(tmf) : Mathf.RoundToInt(tmf);
            // The maximum of 23.99 stops the slider short of 24, which the modulo would otherwise
            // wrap to 00:00.
            float nt = SliderRow(new Rect(c.x, y, c.width, 30), "Time of day", t, 0f, 23.99f, $"{th:00}:{tm:00}", true);
            // Changes of 0.01 hours (36 seconds) or less are ignored, so merely redrawing does not
            // schedule anything. Each real change pushes the apply time 0.25 s ahead, and Update
            // applies it once dragging has paused that long.
            if (System.Math.Abs(nt - t) > 0.01f) { _timeSlider = nt; _timeSetAt = Time.unscaledTime + 0.25f; }
            y += 30;

            // --- weather ---
            Row(new Rect(c.x, y, c.width, 30), "Weather", true);
            Rect wb = new Rect(c.x + c.width - 130, y + 4, 130, 22);
            // The button toggles the dropdown that is drawn under this row.
            if (Button(wb, _weather + "  ▾", true)) _weatherOpen = !_weatherOpen;
            y += 30;
            if (_weatherOpen)
            {
                string[] labels = { "Sunny", "Cloudy", "Light rain", "Medium rain", "Heavy rain" };
                // Parallel to labels: entry i of codes is sent to the debug console when entry i
                // of labels is clicked.
                string[] codes = { "sunny", "cloud", "light", "medium", "heavy" };
                // The dropdown background is sized for five 26-unit entries plus padding, under
                // the button's x position.
                Round(new Rect(wb.x - 4, y, wb.width + 8, labels.Length * 26 + 8), new Color(0.09f, 0.10f, 0.11f, 0.98f));
                for (int i = 0; i < labels.Length; i++)
                {
                    Rect r = new Rect(wb.x, y + 4 + i * 26, wb.width, 24);
                    if (r.Contains(Event.current.mousePosition)) Round(r, new Color(Accent.r, Accent.g, Accent.b, 0.15f));
                    GUI.Label(new Rect(r.x + 10, r.y + 3, r.width, 20), labels[i], _label);
                    if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                    {
                        // The shown weather label changes only if the console call did not throw.
                        // Either way the dropdown closes.
                        try { TheForest.DebugConsole.Instance._forcerain(codes[i]); _weather = labels[i]; Flash("Weather: " + labels[i]); }
                        catch (System.Exception e) { Plugin.L.LogWarning("Weather failed: " + e.Message); Flash("Could not change weather"); }
                        _weatherOpen = false;
                    }
                }
            }
        }

        private static float CurrentHours()
        {
            // Hours as a fraction from the game clock, for example 7 h 30 min gives 7.5. If
            // reading the clock fails, noon is returned.
            try { var t = Sons.Environment.TimeOfDayHolder.GetTimeOfDay(); return t.Hours + t.Minutes / 60f; }
            catch { return 12f; }
        }

        private void PageBuilding(Rect c)
        {
            float y = Header(c, "BUILDING");
            y = Group(c, y, "BUILD");
            // These rows go through CheatRow by catalogue id, so the labels come from the
            // catalogue.
            CheatRow(c, ref y, "instant");
            CheatRow(c, ref y, "logs");
            CheatRow(c, ref y, "stones");
            y = Group(c, y, "BUILD UNDERWATER");
            CheatRow(c, ref y, "water");
            // ChipsRow returns the clicked index, or the current one if nothing was clicked, and
            // it is written straight back to the config entry.
            Water.Mode.Value = ChipsRow(c, ref y, "When", new[] { "Auto: only while building", "Always" }, Water.Mode.Value);
            BoolRow(c, ref y, "Keep water visible while building", Water.KeepVisible);
            KeyRow(c, ref y, "Quick key", Water.Key);

            // Each switch is that mod's own config entry; a missing one is shown as such.
            bool any = false;
            // The companion-mod section is drawn only if at least one listed mod exposes its
            // config entry. When none do, the heading and rows are skipped entirely.
            foreach (var (gid, _) in NebulaMods.Mods) if (NebulaMods.Entry(gid) != null) { any = true; break; }

            if (any) y = Group(c, y, "YOUR NEBULA MODS");
            foreach (var (gid, title) in NebulaMods.Mods)
            {
                // Ends the loop at once when no listed mod is present.
                if (!any) break;
                var entry = NebulaMods.Entry(gid);
                // Mods that are listed but not found get a plain row with a right-aligned notice
                // instead of a switch.
                if (entry == null)
                {
                    Row(new Rect(c.x, y, c.width, 30), title, true);
                    GUI.Label(new Rect(c.x, y + 7, c.width, 20), "not installed / needs update", _smallRight);
                    y += 30;
                    continue;
                }
                bool v = entry.Value;
                if (ToggleRow(new Rect(c.x, y, c.width, 30), title, ref v, true))
                {
                    // Writing the value changes the other mod's own config entry directly.
                    entry.Value = v;
                    Flash(title + ": " + (v ? "on" : "off"));
                }
                y += 30;
            }
            GUI.Label(new Rect(c.x, y + 8, c.width, 36), "Switch your own mods on/off here. Floating builds from Nebula Pick up always stay up.", _small);
        }

        private void PageItems(Rect c)
        {
            float y = Header(c, "ITEMS", "type a name, no numbers");
            // Until Items.Load reports true, the page shows only a waiting message.
            if (!Items.Load())
            {
                GUI.Label(new Rect(c.x, y, c.width, 30), "Item list not ready yet...", _label);
                return;
            }

            // search box
            {
                Rect sr = new Rect(c.x, y, c.width, 30); Round(sr, new Color(1,1,1,0.07f));
                GUI.Label(new Rect(sr.x + 10, sr.y + 6, 20, 20), "⌕", _label);
                GUI.SetNextControlName("nm_search");
                _search = GUI.TextField(new Rect(sr.x + 30, sr.y + 3, sr.width - 40, 24), _search ?? "", _field);
                // The placeholder is shown only while the box is empty and unfocused, so it
                // disappears as soon as the box is clicked.
                if (string.IsNullOrEmpty(_search) && GUI.GetNameOfFocusedControl() != "nm_search")
                    GUI.Label(new Rect(sr.x + 32, sr.y + 6, 200, 20), "Search items...", _small);
            }
            y += 38;

            float cx = c.x;
            // Category chips are laid left to right, each as wide as its text plus 20, with no
            // wrapping.
            for (int i = 0; i < Items.Cats.Length; i++)
            {
                var w = _small.CalcSize(new GUIContent(Items.Cats[i])).x + 20;
                Rect r = new Rect(cx, y, w, 22);
                bool cur = i == _cat;
                Round(r, cur ? Accent : new Color(1, 1, 1, 0.07f));
                var s = cur ? _tagOn : _tag;
                GUI.Label(r, Items.Cats[i], s);
                // Choosing a category scrolls the grid back to the top and clears the cache key,
                // so the list is refiltered.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) { _cat = i; _scroll = 0f; _lastSearch = null; }
                cx += w + 6;
            }
            y += 32;

            // The cache key joins search text, category index and the favourites string. Any
            // change to one of them refilters, and an unchanged key reuses _filtered.
            string key = _search + "|" + _cat + "|" + Settings.Favourites.Value;
            if (key != _lastSearch)
            {
                _lastSearch = key;
                var favs = Items.Favs();
                string q = (_search ?? "").Trim().ToLowerInvariant();
                // Category 0 keeps everything, category 1 keeps favourites by id, and any other
                // category keeps entries whose Cat equals that chip's name. The query is a
                // case-insensitive substring match against the lowercased name.
                _filtered = Items.List.Where(e =>
                    (q.Length == 0 || e.Lower.Contains(q)) &&
                    (_cat == 0 || (_cat == 1 ? favs.Contains(e.Id) : e.Cat == Items.Cats[_cat]))).ToList();
                // A changed non-empty query starts at the top. A cleared query keeps the current
                // scroll.
                if (_scroll > 0 && q.Length > 0) _scroll = 0; // a new search starts at the top
            }

            // Cards, each with its own icon, in a scroll area.
            Rect area = new Rect(c.x, y, c.width, c.yMax - y - 80);
            // Three columns with two 6-unit gaps between them.
            float cardW = (area.width - 12) / 3f;
            // Integer ceiling of the row count times 50 units per row (a 44-unit card plus a
            // 6-unit gap). For example, 7 items give (7 + 2) / 3 = 3 rows, which is 150 units.
            float totalH = ((_filtered.Count + 3 - 1) / 3) * 50f;
            // The wheel over the grid scrolls 20 units per delta step and uses the event, so the
            // page behind does not scroll as well.
            if (area.Contains(Event.current.mousePosition) && Event.current.type == EventType.ScrollWheel)
            { _scroll = Mathf.Clamp(_scroll + Event.current.delta.y * 20f, 0, Mathf.Max(0, totalH - area.height)); Event.current.Use(); }
            // Clamped on every draw, because a new filter can make the list shorter than the
            // current scroll.
            _scroll = Mathf.Clamp(_scroll, 0, Mathf.Max(0, totalH - area.height));

            GUI.BeginGroup(area);
            // Skips whole rows above the view. For example, a scroll of 120 is row 2, so drawing
            // starts at item 6.
            int first = Mathf.Max(0, Mathf.FloorToInt(_scroll / 50f) * 3);
            for (int i = first; i < _filtered.Count; i++)
            {
                int row = i / 3, colIdx = i % 3;
                float ry = row * 50f - _scroll;
                // Stops at the first card whose top lies below the visible area.
                if (ry > area.height) break;
                var e = _filtered[i];
                Rect r = new Rect(colIdx * (cardW + 6), ry, cardW, 44);
                bool picked = e.Id == _selected;
                bool hover = r.Contains(Event.current.mousePosition);
                if (picked) Round(r, new Color(Accent.r, Accent.g, Accent.b, 0.8f));
                Round(picked ? new Rect(r.x + 1, r.y + 1, r.width - 2, r.height - 2) : r,
                    hover && !picked ? new Color(1, 1, 1, 0.09f) : picked ? new Color(0.11f, 0.09f, 0.16f, 1f) : Card);
                Rect ib = new Rect(r.x + 6, r.y + 6, 32, 32); Round(ib, new Color(Accent.r, Accent.g, Accent.b, 0.13f));
                if (e.Icon != null) GUI.DrawTexture(new Rect(ib.x + 2, ib.y + 2, 28, 28), e.Icon, ScaleMode.ScaleToFit, true);
                GUI.Label(new Rect(r.x + 46, r.y + 4, r.width - 50, 36), e.Title, _itemLabel);
                // Clicking a card records the item's id as the selection.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) _selected = e.Id;
            }
            if (_filtered.Count == 0) GUI.Label(new Rect(0, 10, area.width, 24), "Nothing found.", _small);
            GUI.EndGroup();
            if (totalH > area.height)
            {
                // The grid's scroll bar is never shorter than 30 units, and it slides over the
                // area's height minus its own length.
                float barH = Mathf.Max(30, area.height * area.height / totalH);
                float barY = area.y + (area.height - barH) * (_scroll / (totalH - area.height));
                Round(new Rect(area.xMax + 6, barY, 4, barH), new Color(1, 1, 1, 0.18f));
            }

            // The selection is looked up in the full list, so it stays selected even when the
            // current filter hides its card.
            var selected = Items.List.FirstOrDefault(e => e.Id == _selected);

            // Per-item carry: a small box for the highlighted picture, where you
            // decide how far that item goes. 0 = normal setting, anything else is
            // its own.
            float cb = c.yMax - 66f;
            if (selected != null)
            {
                // own stays 0 when the item has no override, because TryGetValue leaves the
                // default. Zero means "use the normal setting".
                int normal = Carry.NormalMax(selected.Id);
                Carry.PerItemMap().TryGetValue(selected.Id, out var own);
                // Per-stack maximum from the item database, falling back to the normal maximum if
                // the item is not found.
                int perStack = Sons.Items.Core.ItemDatabaseManager.ItemById(selected.Id)?._maxAmount ?? normal;
                GUI.Label(new Rect(c.x, cb + 5, 300, 20), "Carry up to for " + selected.Title + ":", _small);
                // Items whose normal maximum is 1 or less get a fixed note instead of the
                // controls.
                if (normal <= 1)
                    GUI.Label(new Rect(c.x + 300, cb + 5, c.width - 300, 20), "one-of-a-kind item, stays 1", _small);
                else
                {
                    // Steps by 10 for items that stack to 50 or more, otherwise by 1, starting
                    // from the override or else the stack size. Minus never goes below the normal
                    // maximum. For example, a stack of 50 with normal 50 stays at 50.
                    if (Button(new Rect(c.x + 300, cb, 28, 26), "−", true))
                        Carry.SetPerItem(selected.Id, System.Math.Max(normal, (own > 0 ? own : perStack) - (perStack >= 50 ? 10 : 1)));
                    GUI.Label(new Rect(c.x + 330, cb + 4, 60, 20), "<b>" + (own > 0 ? own : perStack) + "</b>", _center);
                    if (Button(new Rect(c.x + 392, cb, 28, 26), "+", true))
                        Carry.SetPerItem(selected.Id, System.Math.Min(999, (own > 0 ? own : perStack) + (perStack >= 50 ? 10 : 1)));
                    GUI.Label(new Rect(c.x + 428, cb + 5, 160, 20), "normal " + normal, _small);
                    // Shown only when an override exists. It clears the override back to 0.
                    if (own > 0 && Button(new Rect(c.x + c.width - 90, cb, 90, 26), "Use normal", true))
                        Carry.SetPerItem(selected.Id, 0);
                }
            }

            // fixed spots so pressing − does not make Spawn jump away from the cursor
            float by = c.yMax - 32;
            GUI.Label(new Rect(c.x, by + 5, 60, 20), "Amount", _small);
            // Minus never goes below 1.
            if (Button(new Rect(c.x + 58, by, 28, 28), "−", true)) _amount = Mathf.Max(1, _amount - 1);
            Rect amBox = new Rect(c.x + 90, by, 48, 28);
            Round(amBox, new Color(1, 1, 1, 0.07f));
            // The box always shows _amount. A parsed number is clamped to 1..999, so typing 5000
            // becomes 999. An empty box becomes 1, and any other unparsable text keeps the
            // previous amount.
            string typed = GUI.TextField(new Rect(amBox.x + 4, amBox.y + 3, amBox.width - 8, 22), _amount.ToString(), _fieldCenter);
            if (int.TryParse(typed, out int parsed)) _amount = Mathf.Clamp(parsed, 1, 999);
            else if (typed == "") _amount = 1;
            if (Button(new Rect(c.x + 142, by, 28, 28), "+", true)) _amount = Mathf.Min(999, _amount + 1);
            // re-read after the buttons, so clicking Spawn uses the amount you see
            var sel = Items.List.FirstOrDefault(e => e.Id == _selected);
            if (Button(new Rect(c.x + 184, by, 100, 28), "Spawn", false))
            {
                if (sel == null) Flash("Pick an item first");
                else
                {
                    // Spawns the chosen amount straight into the local player's inventory. A
                    // failure is logged and flashed instead of throwing.
                    try { LocalPlayer._instance.AddItem(sel.Id, _amount, true); Flash($"Spawned {_amount}× {sel.Title}"); }
                    catch (System.Exception e) { Plugin.L.LogWarning("Spawn failed: " + e.Message); Flash("Could not spawn that item"); }
                }
            }
            // Reads the favourites fresh each draw, so the star label follows a toggle
            // immediately.
            bool isFav = sel != null && Items.Favs().Contains(sel.Id);
            if (Button(new Rect(c.x + 292, by, 120, 28), isFav ? "★ Favourite" : "☆ Favourite", true) && sel != null)
                Items.ToggleFav(sel.Id);
            // Right-aligned name of the selected item beside the buttons.
            if (sel != null) GUI.Label(new Rect(c.x + 424, by + 6, c.width - 424, 20), sel.Title, _smallRight);
        }

        private void PageTeleport(Rect c)
        {
            float y = Header(c, "TELEPORT");

            // Loads the spots if the page is drawn while _spots has not been loaded yet.
            if (_spots == null) _spots = Teleport.Load();

            y = Group(c, y, "MY SPOTS");
            // With no spots, a hint row takes the place of the list.
            if (_spots.Count == 0)
            {
                GUI.Label(new Rect(c.x, y + 6, c.width, 20), "No spots yet. Stand somewhere and press \"Save this spot\".", _small);
                y += 30;
            }
            int deleteIdx = -1;
            // The list stops 170 units above the page bottom so the save button and quick rows
            // always fit. Spots past that point are not drawn.
            float bottom = c.yMax - Side;
            // The for-increment advances y by 30 for every spot, including the rename row that
            // leaves through continue.
            for (int i = 0; i < _spots.Count && y < bottom; i++, y += 30)
            {
                var s = _spots[i];
                if (_renameIdx == i)
                {
                    Fill(new Rect(c.x, y + 29, c.width, 1), Line);
                    Rect nb = new Rect(c.x, y + 3, c.width - 220, 24);
                    Round(nb, new Color(1, 1, 1, 0.09f));
                    GUI.SetNextControlName("nm_rename");
                    var ev = Event.current;
                    // Enter and Escape are read before the TextField is drawn, and only while that
                    // field has focus, because the field would otherwise take the key event.
                    bool focusEnter = ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter)
                               && GUI.GetNameOfFocusedControl() == "nm_rename";
                    bool focusEscape = ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape
                               && GUI.GetNameOfFocusedControl() == "nm_rename";
                    // Rename text is limited to 32 characters.
                    _renameText = GUI.TextField(new Rect(nb.x + 8, nb.y + 2, nb.width - 16, 20), _renameText ?? "", 32, _field);
                    // Focus is given once, on the draw after Rename was clicked, then the flag
                    // clears.
                    if (_renameFocus) { GUI.FocusControl("nm_rename"); _renameFocus = false; }
                    if (Button(new Rect(c.x + c.width - 206, y + 3, 70, 24), "Save", false) || focusEnter)
                    {
                        // Pipe and semicolon characters are stripped and the result is trimmed. If
                        // nothing is left, the old name stays, but rename mode still ends.
                        string nm = (_renameText ?? "").Replace("|", "").Replace(";", "").Trim();
                        if (nm.Length > 0) { s.Name = nm; Teleport.Save(_spots); Flash("Renamed to " + nm); }
                        _renameIdx = -1;
                        if (focusEnter) ev.Use();
                    }
                    if (Button(new Rect(c.x + c.width - 130, y + 3, 80, 24), "Cancel", true) || focusEscape) { _renameIdx = -1; if (focusEscape) ev.Use(); }
                    // The rename row replaces the normal row for this spot.
                    continue;
                }
                Row(new Rect(c.x, y, c.width, 30), s.Name, false);
                // Starting a rename copies the current name into the box and asks for focus.
                if (Button(new Rect(c.x + c.width - 206, y + 3, 78, 24), "Rename", true)) { _renameIdx = i; _renameText = s.Name; _renameFocus = true; }
                // Going to a spot closes the menu if the teleport succeeds.
                if (Button(new Rect(c.x + c.width - 120, y + 3, 70, 24), "Go ›", false)) Go(() => Teleport.To(s.Pos), s.Name);
                if (Button(new Rect(c.x + c.width - 44, y + 3, 44, 24), "✕", true)) deleteIdx = i;
            }
            // Deletion waits until after the loop so the list is not changed while it is being
            // drawn. Rename mode is cancelled because indices shift after a removal.
            if (deleteIdx >= 0)
            {
                _spots.RemoveAt(deleteIdx);
                Teleport.Save(_spots);
                Flash("Spot removed");
                _renameIdx = -1;
            }

            y += 8;
            if (Button(new Rect(c.x, y, 150, 28), "+ Save this spot", false))
            {
                var me = LocalPlayer.Transform;
                // Saving needs a player transform. Without one the click does nothing.
                if (me != null)
                {
                    // Picks the lowest free "Spot n". For example, with Spot 1 and Spot 3 present,
                    // the new spot is Spot 2.
                    int n = 1;
                    while (_spots.Any(s => s.Name == "Spot " + n)) n++;
                    _spots.Add(new Spot { Name = "Spot " + n, Pos = me.position });
                    Teleport.Save(_spots);
                    Flash("Saved as Spot " + n);
                }
            }
            y += 40;

            y = Group(c, y, "QUICK");
            // Quick actions report a readable failure by throwing InvalidOperationException. Go
            // turns that message into the flash text.
            QuickRow(c, ref y, "Back to where I was", () => { if (Teleport.Back is Vector3 b) Teleport.To(b); else throw new System.InvalidOperationException("nowhere yet"); });
            QuickRow(c, ref y, "To Kelvin", () => { if (!Teleport.ToActor(Sons.Ai.Vail.VailActorTypeId.Kelvin)) throw new System.InvalidOperationException("Kelvin not found nearby"); });
            QuickRow(c, ref y, "To Virginia", () => { if (!Teleport.ToActor(Sons.Ai.Vail.VailActorTypeId.Virginia)) throw new System.InvalidOperationException("Virginia not found nearby"); });
        }

        private void QuickRow(Rect c, ref float y, string label, System.Action a)
        {
            Row(new Rect(c.x, y, c.width, 30), label, false);
            // The flash drops the "To " prefix, so "To Kelvin" reports "Teleported: Kelvin".
            if (Button(new Rect(c.x + c.width - 120, y + 3, 70, 24), "Go ›", false)) Go(a, label.Replace("To ", ""));
            y += 30;
        }

        /// <summary>
        /// Runs a teleport. On success it flashes and closes the menu. An InvalidOperationException
        /// message is flashed with its first letter capitalised, so "nowhere yet" becomes "Nowhere
        /// yet". Any other exception is logged and flashed generically.
        /// </summary>
        private void Go(System.Action a, string what)
        {
            try
            {
                a();
                Flash("Teleported: " + what);
                SetOpen(false);
            }
            catch (System.InvalidOperationException e) { Flash(char.ToUpper(e.Message[0]) + e.Message.Substring(1)); }
            catch (System.Exception e) { Plugin.L.LogWarning("Teleport failed: " + e); Flash("Teleport failed"); }
        }

        private void PageSettings(Rect c)
        {
            float y = Header(c, "SETTINGS");
            // The open key is rebound with the same KeyRow as every other key.
            KeyRow(c, ref y, "Open / close menu", Settings.OpenKey);
            bool remember = Settings.Remember.Value;
            if (ToggleRow(new Rect(c.x, y, c.width, 30), "Remember my cheats next time", ref remember, false))
                Settings.Remember.Value = remember;
            y += 30;
            float sc = SliderRow(new Rect(c.x, y, c.width, 30), "Menu size", Settings.Scale.Value, 0.7f, 1.6f, $"{Settings.Scale.Value * 100:0}%", false);
            // Menu size snaps to 5 percent steps. For example, 1.23 becomes 1.25, because 1.23
            // times 20 is 24.6, which rounds to 25.
            if (System.Math.Abs(sc - Settings.Scale.Value) > 0.001f) Settings.Scale.Value = Mathf.Round(sc * 20f) / 20f;
            y += 30;
            float st = SliderRow(new Rect(c.x, y, c.width, 30), "See-through amount", Settings.SeeThrough.Value, 0f, 0.6f, $"{Settings.SeeThrough.Value * 100:0}%", false);
            // See-through snaps to the same 5 percent steps, within 0 to 60 percent.
            if (System.Math.Abs(st - Settings.SeeThrough.Value) > 0.001f) Settings.SeeThrough.Value = Mathf.Round(st * 20f) / 20f;
            y += 30;
            bool pause = Settings.PauseWhileOpen.Value;
            if (ToggleRow(new Rect(c.x, y, c.width, 30), "Pause game while open", ref pause, false)) Settings.PauseWhileOpen.Value = pause;
            y += 30;
            bool note = Settings.ShowNote.Value;
            if (ToggleRow(new Rect(c.x, y, c.width, 30), "Small \"cheats on\" note on screen", ref note, false)) Settings.ShowNote.Value = note;
            // Extra gap before the button, so it stands apart from the switches.
            y += 44;
            if (Button(new Rect(c.x, y, 180, 30), "Turn all cheats off", true))
            {
                // Outside a world only the saved cheat string is cleared, since there are no live
                // cheats to switch off.
                if (_inWorld) Cheats.AllOff(); else Settings.SavedCheats.Value = "";
                Flash("All cheats off");
            }
        }

        // ---------- rows ------------------------------------------------------

        private void Esp()
        {
            // Returns at once when both overlays are off, and otherwise draws only on Repaint.
            bool enemies = Cheats.Get("espenemy").On;
            bool animals = Cheats.Get("espanimal").On;
            if (!enemies && !animals) return;
            if (Event.current.type != EventType.Repaint) return;
            if (_cam == null) _cam = Camera.main;
            if (_cam == null) return;

            Il2CppSystem.Collections.Generic.List<Sons.Ai.Vail.VailActor> actors;
            // Any failure reading the active actor list skips the overlay for this event.
            try { actors = Sons.Ai.Vail.VailActorManager._instance?._activeActors; } catch { return; }
            if (actors == null) return;

            var camPos = _cam.transform.position;
            for (int i = 0; i < actors.Count; i++)
            {
                var a = actors[i];
                if (a == null || a._isDead) continue;
                var type = a.TypeId;
                bool isHelper = type == Sons.Ai.Vail.VailActorTypeId.Kelvin || type == Sons.Ai.Vail.VailActorTypeId.Virginia;
                // Kelvin and Virginia are never treated as animals, whatever their class.
                bool isAnimal = !isHelper && a.ClassId == Sons.Ai.Vail.VailActorClassId.Animal;
                // Animals need the animal switch. Everything else, helpers included, needs the
                // enemy switch.
                if (isAnimal ? !animals : !enemies) continue;

                Vector3 p = a.transform.position;
                float dist = Vector3.Distance(camPos, p);
                // Actors more than 250 m from the camera are skipped.
                if (dist > 250f) continue;
                // The label is anchored 1.6 m above the actor's origin. A negative z means the
                // point is behind the camera.
                Vector3 s = _cam.WorldToScreenPoint(p + Vector3.up * 1.6f);
                if (s.z < 0) continue;

                // Kelvin is labelled with Helpers.NameOf. Other actors use their type name passed
                // through Items.Spaced.
                string name = type == Sons.Ai.Vail.VailActorTypeId.Kelvin ? Helpers.NameOf(a) : Items.Spaced(type.ToString());
                var col = isHelper ? new Color(0.30f, 0.9f, 1f) : isAnimal ? new Color(0.55f, 0.95f, 0.45f) : new Color(1f, 0.35f, 0.3f);
                // Screen space has y going up while GUI space has y going down, hence the flip.
                var screen = new Vector2(s.x, Screen.height - s.y);
                EspLabel(screen, name + "  " + dist.ToString("0") + "m", col);

                // Health bar under the label. Skip anything with a zero max.
                float hp = 0f, max = 0f;
                // If reading health throws, max stays 0 and the bar is skipped.
                try { hp = a.GetHealth(); max = a.GetMaxHealth(); } catch { }
                if (max > 0) EspHealth(screen, Mathf.Clamp01(hp / max), hp);
            }
        }

        /// <summary>
        /// The bar colour runs red at 0, yellow at half and green at full. For example, f 0.75 is
        /// halfway between yellow and green. The filled part is at least 6 units wide so its
        /// rounded ends still show.
        /// </summary>
        private void EspHealth(Vector2 p, float f, float hp)
        {
            Rect bar = new Rect(p.x - 32f, p.y + 13f, 64f, 6f);
            Pill(new Rect(bar.x - 1, bar.y - 1, bar.width + 2, bar.height + 2),
                 new Color(0f, 0f, 0f, 0.6f));
            Color c = f > 0.5f
                ? Color.Lerp(new Color(1f, 0.85f, 0.25f), new Color(0.37f, 0.83f, 0.35f), (f - 0.5f) * 2f)
                : Color.Lerp(new Color(1f, 0.30f, 0.27f), new Color(1f, 0.85f, 0.25f), f * 2f);
            if (f > 0f) Pill(new Rect(bar.x, bar.y, Mathf.Max(6f, bar.width * f), bar.height), c);

            var prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.85f);
            // Whole-number health is printed to the right of the bar at 85 percent opacity.
            GUI.Label(new Rect(bar.xMax + 5f, bar.y - 5f, 50f, 16f), hp.ToString("0"), _espHp);
            GUI.color = prev;
        }

        private void EspLabel(Vector2 p, string s, Color col)
        {
            Vector2 sz = _note.CalcSize(new GUIContent(s));
            // The label box is centred on p horizontally, with 6 units of padding on each side.
            Rect r = new Rect(p.x - sz.x / 2 - 6, p.y - 10, sz.x + 12, 20);
            Round(r, new Color(0, 0, 0, 0.5f));
            var prev = GUI.color; GUI.color = col;
            GUI.Label(new Rect(r.x + 6, r.y + 2, sz.x + 2, 18), s, _note);
            GUI.color = prev;
        }

        private void Row(Rect r, string label, bool isNew)
        {
            // A hairline on the row's bottom edge. The label leaves 150 units free on the right
            // for the row's control.
            Fill(new Rect(r.x, r.yMax - 1, r.width, 1), Line);
            GUI.Label(new Rect(r.x, r.y + 6, r.width - 150, 22), label, _label);
            if (isNew)
            {
                // The NEW badge is placed just after the label's measured width.
                float w = _label.CalcSize(new GUIContent(label)).x;
                Rect br = new Rect(r.x + w + 8, r.y + 9, 32, 14);
                Round(br, Accent);
                GUI.Label(br, "NEW", _tagNew);
            }
        }

        /// <summary>
        /// The whole row is the hit area. A click flips value and returns true. Without a click the
        /// value is untouched and false is returned, so callers write back only on true.
        /// </summary>
        private bool ToggleRow(Rect r, string label, ref bool value, bool isNew)
        {
            if (r.Contains(Event.current.mousePosition)) Fill(r, new Color(1, 1, 1, 0.025f));
            Row(r, label, isNew);
            Rect pill = new Rect(r.xMax - 40, r.y + 7, 36, 18);
            Pill(pill, value ? Accent : Off);
            // The knob sits on the right when on and on the left when off.
            Rect knob = new Rect(value ? pill.xMax - 16 : pill.x + 2, pill.y + 2, 14, 14);
            var prev = GUI.color;
            GUI.color = value ? new Color(0.98f, 0.97f, 1f) : new Color(0.6f, 0.58f, 0.55f);
            GUI.DrawTexture(knob, _circle);
            GUI.color = prev;
            if (GUI.Button(r, GUIContent.none, GUIStyle.none)) { value = !value; return true; }
            return false;
        }

        /// <summary>
        /// The config entry is written only when the row was clicked. Returns whether it flipped.
        /// </summary>
        private bool BoolRow(Rect c, ref float y, string label, ConfigEntry<bool> e)
        {
            bool v = e.Value;
            bool flip = ToggleRow(new Rect(c.x, y, c.width, 30), label, ref v, false);
            if (flip) e.Value = v;
            y += 30f;
            return flip;
        }

        /// <summary>
        /// Snaps to step and clamps to the range. For example, step 0.1 turns a drag to 2.34 into
        /// 2.3. Changes of 0.0001 or less are treated as no change.
        /// </summary>
        private void FloatRow(Rect c, ref float y, string label, ConfigEntry<float> e,
            float min, float max, string fmt, float step)
        {
            float v = e.Value;
            float nv = SliderRow(new Rect(c.x, y, c.width, 30), label, v, min, max, string.Format(fmt, v), false);
            if (System.Math.Abs(nv - v) > 0.0001f)
                e.Value = Mathf.Clamp(Mathf.Round(nv / step) * step, min, max);
            y += 30f;
        }

        /// <summary>
        /// Rounds the slider to the nearest integer in range and writes only a changed value.
        /// </summary>
        private void IntRow(Rect c, ref float y, string label, ConfigEntry<int> e, int min, int max, string fmt)
        {
            float v = e.Value;
            float nv = SliderRow(new Rect(c.x, y, c.width, 30), label, v, min, max,
                string.Format(fmt, e.Value), false);
            int nr = Mathf.Clamp(Mathf.RoundToInt(nv), min, max);
            if (nr != e.Value) e.Value = nr;
            y += 30f;
        }

        /// <summary>
        /// Chips are laid out right to left from the row's right edge, so the last option ends up
        /// rightmost. Returns the clicked index or else the one passed in. With -1 passed in, no
        /// chip is highlighted.
        /// </summary>
        private int ChipsRow(Rect c, ref float y, string label, string[] options, int selected)
        {
            Row(new Rect(c.x, y, c.width, 30), label, false);
            float x = c.xMax;
            for (int i = options.Length - 1; i >= 0; i--)
            {
                float w = _small.CalcSize(new GUIContent(options[i])).x + 18f;
                x -= w;
                Rect r = new Rect(x, y + 5, w, 20);
                bool cur = i == selected;
                Round(r, cur ? Accent : new Color(1, 1, 1, r.Contains(Event.current.mousePosition) ? 0.12f : 0.07f));
                GUI.Label(r, options[i], cur ? _tagOn : _tag);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) selected = i;
                x -= 5f;
            }
            y += 30f;
            return selected;
        }

        /// <summary>Chips where several can be on at once, and each toggles on its own.</summary>
        private void MultiChipsRow(Rect c, ref float y, string label, string[] options,
            System.Func<int, bool> get, System.Action<int, bool> set)
        {
            Row(new Rect(c.x, y, c.width, 30), label, false);
            float x = c.xMax;
            for (int i = options.Length - 1; i >= 0; i--)
            {
                float w = _small.CalcSize(new GUIContent(options[i])).x + 18f;
                x -= w;
                Rect r = new Rect(x, y + 5, w, 20);
                bool cur = get(i);
                Round(r, cur ? Accent : new Color(1, 1, 1, r.Contains(Event.current.mousePosition) ? 0.12f : 0.07f));
                GUI.Label(r, options[i], cur ? _tagOn : _tag);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) set(i, !cur);
                x -= 5f;
            }
            y += 30f;
        }

        /// <summary>Click the button, then press any key to use for that action.</summary>
        private ConfigEntry<KeyCode> _rebind;
        /// <summary>
        /// Only one entry waits for a key at a time, matched by reference in _rebind. The next
        /// KeyDown is taken: Backspace or Delete clears the binding, Escape cancels and keeps the
        /// old one, and any other key becomes the binding. The event is then used so no other
        /// control reacts to it.
        /// </summary>
        private void KeyRow(Rect c, ref float y, string label, ConfigEntry<KeyCode> e)
        {
            Row(new Rect(c.x, y, c.width, 30), label, false);
            bool rebinding = _rebind == e;
            // While this entry waits the button shows a prompt. An unbound key shows "none".
            string shown = rebinding ? "press a key..." : (e.Value == KeyCode.None ? "none" : KeyName(e.Value));
            Rect btn = new Rect(c.xMax - 130, y + 3, 130, 24);
            if (Button(btn, shown, true)) { _rebind = e; _waitingKey = true; }

            // Character events arrive as KeyDown with KeyCode.None, so those are skipped and the
            // wait continues until a real key arrives.
            if (rebinding && Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None)
            {
                var k = Event.current.keyCode;
                // Backspace / Delete simply clears the key for this action.
                if (k == KeyCode.Backspace || k == KeyCode.Delete) { e.Value = KeyCode.None; Flash(label + ": no key"); }
                else if (k != KeyCode.Escape) { e.Value = k; Flash(label + ": " + KeyName(k)); }
                _rebind = null; _waitingKey = false;
                Event.current.Use();
            }
            y += 30f;
        }

        /// <summary>Clearer names for keys; the `` key is easy to miss as a tilde.</summary>
        internal static string KeyName(KeyCode k) => k switch
        {
            KeyCode.BackQuote => "` (~ key)",
            KeyCode.LeftBracket => "[",
            KeyCode.RightBracket => "]",
            KeyCode.Minus => "-",
            KeyCode.Equals => "=",
            KeyCode.Alpha0 => "0", KeyCode.Alpha1 => "1", KeyCode.Alpha2 => "2", KeyCode.Alpha3 => "3",
            KeyCode.Alpha4 => "4", KeyCode.Alpha5 => "5", KeyCode.Alpha6 => "6", KeyCode.Alpha7 => "7",
            KeyCode.Alpha8 => "8", KeyCode.Alpha9 => "9",
            _ => k.ToString(),
        };

        /// <summary>A label on the left and a button on the right, for things that do something once.</summary>
        private bool ButtonRow(Rect c, ref float y, string label, string button, bool ghost = false)
        {
            // The button is right-aligned and as wide as its text plus 28. Returns whether it was
            // clicked.
            Row(new Rect(c.x, y, c.width, 30), label, false);
            float w = _btn.CalcSize(new GUIContent(button)).x + 28;
            bool hit = Button(new Rect(c.xMax - w, y + 3, w, 24), button, ghost);
            y += 30f;
            return hit;
        }

        /// <summary>A note under a row that does not fit on one line.</summary>
        private void Hint(Rect c, ref float y, string text, int lines = 1)
        {
            // A new wrapping style is made on every call. The height is a fixed 18 units per line,
            // so the caller must pass the number of lines the text needs.
            var s = new GUIStyle(_small) { wordWrap = true };
            GUI.Label(new Rect(c.x, y + 6, c.width, 18 * lines), text, s);
            y += 18 * lines + 8;
        }

        // ---------- Movement page ---------------------------------------------

        private void PageMovement(Rect c)
        {
            // The header counts fly being on, and run speed above 1.01, as active items.
            int on = (Cheats.Get("fly").On ? 1 : 0)
                   + (Settings.RunSpeed.Value > 1.01f ? 1 : 0);
            float y = Header(c, "MOVEMENT", on > 0 ? on + " on" : null);

            y = Group(c, y, "FLY");
            CheatRow(c, ref y, "fly");
            KeyRow(c, ref y, "Fly key", Fly.Key);
            // Fly speed ranges from 4 to 80 in whole steps.
            FloatRow(c, ref y, "Fly speed", Fly.Speed, 4f, 80f, "{0:0}", 1f);
            BoolRow(c, ref y, "Fly where I look (W goes up when you look up)", Fly.Look);
            BoolRow(c, ref y, "Safe landing (no fall damage until you touch ground)", Fly.SafeLanding);
            BoolRow(c, ref y, "Show \"FLYING\" tag on screen", Fly.ShowTag);

            y = Group(c, y, "RUN");
            float v = Settings.RunSpeed.Value;
            // The same run speed control as the Player page variant, rounded to tenths.
            float nv = SliderRow(new Rect(c.x, y, c.width, 30), "Run speed", v, 1f, 3f, $"{v:0.0}×", false);
            if (System.Math.Abs(nv - v) > 0.001f) Speed.Set(Mathf.Round(nv * 10f) / 10f);
            y += 30;

            Hint(c, ref y,
                "While flying: Space up · Ctrl down · Shift faster · + / − change speed.\n" +
                "The fly key does nothing while you type, or in the backpack or menu.", 2);
        }

        // ---------- search tag shown at the top of the screen ------------------

        private void DrawBackpackSearch()
        {
            // Shown only when backpack search is enabled, the player is in the inventory and the
            // menu is closed.
            if (!Backpack.Search.Value || !LocalPlayer.IsInInventory || _open) return;
            var e = Event.current;
            // While typing, each KeyDown is taken here. Escape stops typing, Enter asks Find for
            // the next match, Backspace removes the last character and searches again, and
            // printable characters other than slash are appended and searched. Every KeyDown is
            // then used.
            if (Backpack.Typing && e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Escape) Backpack.SetTyping(false);
                else if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter)
                    Backpack.Find(Backpack.Query, true);
                else if (e.keyCode == KeyCode.Backspace)
                { if (Backpack.Query.Length > 0) { Backpack.Query = Backpack.Query.Substring(0, Backpack.Query.Length - 1); Backpack.Find(Backpack.Query, false); } }
                else if (e.character != 0 && !char.IsControl(e.character) && e.character != '/')
                { Backpack.Query += e.character; Backpack.Find(Backpack.Query, false); }
                e.Use();
            }
            // Key handling runs for KeyDown events. Drawing happens only on Repaint.
            if (e.type != EventType.Repaint) return;
            // The status text is "type a name" for an empty query, "nothing found" for no matches,
            // and otherwise the match count.
            string msg = Backpack.Query.Length == 0 ? "type a name"
                       : Backpack.MatchCount == 0 ? "nothing found"
                       : Backpack.MatchCount + " found · Enter = next";
            // While typing, the bar shows the query in bold with a coloured caret. Otherwise it
            // shows the search key and the quick-jump shortcuts.
            var text = new GUIContent(Backpack.Typing
                ? "Search: <b>" + Backpack.Query + "</b><color=#c4a8ff>|</color>   <color=#9a948c>" + msg + " · Esc = done</color>"
                : "<color=#9a948c>" + KeyName(Backpack.SearchKey.Value) + " = search · Alt+1-5 = Weapons, Food, Crafting, Clothes, Ammo</color>");
            Vector2 sz = _note.CalcSize(text);
            // Centred horizontally, 64 units from the top, padded 16 units on each side.
            Rect r = new Rect(Screen.width / 2f - sz.x / 2f - 16f, 64f, sz.x + 32f, 30f);
            Round(r, new Color(0.055f, 0.063f, 0.071f, 0.88f));
            GUI.Label(new Rect(r.x + 16f, r.y + 7f, sz.x + 4f, 18f), text, _note);
        }

        // ---------- little toast lines that sit just above the hotbar ----------
        private void DrawHud()
        {
            if (Event.current.type != EventType.Repaint) return;
            float y = Screen.height - 120f;
            // Tags are drawn from the last to the first, stacking upward from 120 units above the
            // screen bottom in 30-unit steps, so the last tag sits lowest.
            for (int i = Hud.Tags.Count - 1; i >= 0; i--)
            {
                var text = new GUIContent(Hud.Tags[i]);
                Vector2 sz = _note.CalcSize(text);
                Rect r = new Rect(Screen.width / 2f - sz.x / 2f - 12f, y - 26f, sz.x + 24f, 24f);
                Round(r, new Color(0.055f, 0.063f, 0.071f, 0.82f));
                Pill(new Rect(r.x, r.y, 3f, r.height), Accent);
                GUI.Label(new Rect(r.x + 12f, r.y + 4f, sz.x + 4f, 18f), text, _note);
                y -= 30f;
            }

            // A one-off toast.
            if (Hud.ToastText != null && Time.unscaledTime < Hud.ToastUntil)
            {
                var t = new GUIContent(Hud.ToastText);
                Vector2 sz = _note.CalcSize(t);
                Rect r = new Rect(Screen.width / 2f - sz.x / 2f - 14f, 104f, sz.x + 28f, 26f);
                Round(r, new Color(Accent.r * 0.35f, Accent.g * 0.35f, Accent.b * 0.45f, 0.9f));
                GUI.Label(new Rect(r.x + 14f, r.y + 5f, sz.x + 4f, 18f), t, _note);
            }
        }

        // ---------- aim line --------------------------------------------------

        /// <summary>Draws the look-at-your-target line and the impact marker.</summary>
        private void DrawAim()
        {
            // A line needs at least two points.
            if (Event.current.type != EventType.Repaint || Aim.Points.Count < 2) return;
            if (_cam == null) _cam = Camera.main;
            if (_cam == null) return;
            var col = new Color(Accent.r, Accent.g, Accent.b, 1f - Aim.SeeThrough.Value);
            float t = Aim.Thickness.Value;
            Vector3? prev = null;
            float acc = 0f;
            for (int i = 0; i < Aim.Points.Count; i++)
            {
                var sp = _cam.WorldToScreenPoint(Aim.Points[i]);
                // Points behind or very close to the camera break the line. Clearing prev stops a
                // segment being drawn across the gap.
                if (sp.z <= 0.3f) { prev = null; continue; }
                var curr = new Vector3(sp.x, Screen.height - sp.y, 0f);
                if (prev is Vector3 from)
                {
                    var d = curr - from;
                    float len = d.magnitude;
                    // Each segment is filled with dots spaced max(1.5, 0.6 times thickness) apart.
                    // For example, thickness 4 gives 2.4-unit steps, so a 24-unit segment gets 10
                    // dots.
                    int steps = Mathf.Max(1, Mathf.CeilToInt(len / Mathf.Max(1.5f, t * 0.6f)));
                    for (int s = 0; s < steps; s++)
                    {
                        // acc carries the distance over from segment to segment, so the dash
                        // pattern runs continuously along the whole path.
                        acc += len / steps;
                        // In dotted mode the period is 5 times the thickness, and the first 2.2
                        // times the thickness of each period is drawn. With thickness 4 that is
                        // 8.8 units drawn out of every 20.
                        if (Aim.Dotted.Value && (acc % (t * 5f)) > t * 2.2f) continue;
                        Vector3 pos = from + d * (s / (float)steps);
                        var oldc = GUI.color;
                        GUI.color = col;
                        GUI.DrawTexture(new Rect(pos.x - t / 2, pos.y - t / 2, t, t), _circle);
                        GUI.color = oldc;
                    }
                }
                prev = curr;
            }
            if (Aim.Impact is Vector3 hit)
            {
                var sp = _cam.WorldToScreenPoint(hit);
                if (sp.z > 0.3f)
                {
                    var p = new Vector2(sp.x, Screen.height - sp.y);
                    float dist = Vector3.Distance(_cam.transform.position, hit);
                    // The marker radius is 260 divided by the distance, clamped to 7..26. At 10 m
                    // it is 26, at 20 m it is 13, and at 50 m it would be 5.2, which is raised to
                    // 7.
                    float r = Mathf.Clamp(260f / Mathf.Max(1f, dist), 7f, 26f);
                    var oldc = GUI.color;
                    GUI.color = new Color(0f, 0f, 0f, 0.45f);
                    // Three circles: a dark rim 2 units larger, the marker colour, then a dark
                    // centre at 55 percent of the radius, leaving a coloured ring.
                    GUI.DrawTexture(new Rect(p.x - r - 2, p.y - r - 2, r * 2 + 4, r * 2 + 4), _circle);
                    GUI.color = Aim.MarkerColour;
                    GUI.DrawTexture(new Rect(p.x - r, p.y - r, r * 2, r * 2), _circle);
                    GUI.color = new Color(0.05f, 0.06f, 0.07f, 0.85f);
                    GUI.DrawTexture(new Rect(p.x - r * 0.55f, p.y - r * 0.55f, r * 1.1f, r * 1.1f), _circle);
                    GUI.color = oldc;
                    if (Aim.ShowDistance.Value)
                        GUI.Label(new Rect(p.x + r + 6, p.y - 9, 80, 20), $"{dist:0} m", _note);
                }
            }
        }

        /// <summary>A cheat's toggle row, driven straight from the catalogue by its id.</summary>
        private bool CheatRow(Rect c, ref float y, string id, string label = null)
        {
            // A cheat row looked up by catalogue id. An optional label overrides the catalogue
            // label. Returns whether it was clicked.
            var cheat = Cheats.Get(id);
            bool on = cheat.On;
            bool flip = ToggleRow(new Rect(c.x, y, c.width, 30), label ?? cheat.Label, ref on, false);
            if (flip) Cheats.Set(cheat, on);
            y += 30;
            return flip;
        }

        private void PageLightsAim(Rect c)
        {
            // The header counts the lighter and aim cheats that are on.
            int on = (Cheats.Get("lighter").On ? 1 : 0) + (Cheats.Get("aim").On ? 1 : 0);
            float y = Header(c, "LIGHTS & AIM", on > 0 ? on + " on" : null);

            y = Group(c, y, "LIGHTER");
            CheatRow(c, ref y, "lighter");
            int np = ChipsRow(c, ref y, "Preset", Lighter.PresetNames, Lighter.Preset.Value);
            // A preset is applied only when a different chip was clicked.
            if (np != Lighter.Preset.Value) Lighter.ApplyPreset(np);
            FloatRow(c, ref y, "Brightness", Lighter.Bright, 0.5f, 20f, "{0:0.0}×", 0.1f);
            FloatRow(c, ref y, "Range", Lighter.Range, 5f, 120f, "{0:0} m", 1f);

            // colour: 4 swatches shown as clickable dots
            Row(new Rect(c.x, y, c.width, 30), "Colour", false);
            // Four swatches on a 30-unit pitch, starting 210 units from the right edge, followed
            // by the Custom chip at 120 units in.
            float cx = c.xMax - 150f - 60f;
            for (int i = 0; i < 4; i++)
            {
                Rect dot = new Rect(cx + i * 30, y + 5, 20, 20);
                // The selected swatch gets a white disc 2 units larger drawn behind it, which
                // shows as a ring.
                if (Lighter.Colour.Value == i)
                {
                    var oc = GUI.color;
                    GUI.color = Color.white;
                    GUI.DrawTexture(new Rect(dot.x - 2, dot.y - 2, 24, 24), _circle);
                    GUI.color = oc;
                }
                var o2 = GUI.color;
                GUI.color = Lighter.Swatches[i];
                GUI.DrawTexture(dot, _circle);
                GUI.color = o2;
                if (GUI.Button(dot, GUIContent.none, GUIStyle.none)) Lighter.Colour.Value = i;
            }
            Rect cb = new Rect(cx + 120, y + 5, 74, 20);
            Round(cb, Lighter.Colour.Value == 4 ? Accent : new Color(1, 1, 1, 0.08f));
            GUI.Label(cb, "Custom", Lighter.Colour.Value == 4 ? _tagOn : _tag);
            if (GUI.Button(cb, GUIContent.none, GUIStyle.none)) Lighter.Colour.Value = 4;
            y += 30;
            // Colour value 4 means Custom, and only then is the custom colour slider shown.
            if (Lighter.Colour.Value == 4)
                FloatRow(c, ref y, "Custom colour", Lighter.Hue, 0f, 1f, "{0:0.00}", 0.01f);
            BoolRow(c, ref y, "Flame flicker", Lighter.Flicker);
            BoolRow(c, ref y, "Also the flashlight", Lighter.Flashlight);

            y = Group(c, y, "AIM LINE");
            CheatRow(c, ref y, "aim");
            MultiChipsRow(c, ref y, "For", Aim.WeaponNames, Aim.WeaponOn, Aim.SetWeapon);
            // The boolean setting is stored through a two-chip row, where index 1 means dotted.
            Aim.Dotted.Value = ChipsRow(c, ref y, "Line look", new[] { "Solid", "Dotted" }, Aim.Dotted.Value ? 1 : 0) == 1;
            FloatRow(c, ref y, "Thickness", Aim.Thickness, 1f, 8f, "{0:0}", 1f);
            FloatRow(c, ref y, "See-through", Aim.SeeThrough, 0f, 0.8f, "{0:0%}", 0.05f);
            BoolRow(c, ref y, "Show distance at the marker", Aim.ShowDistance);
            BoolRow(c, ref y, "Only when drawn (after aiming a moment)", Aim.OnlyAiming);
            Hint(c, ref y, "Marker colour: red = enemy · green = animal · blue = Kelvin/Virginia · white = ground. Spears are thrown by hand in the game, so they have no path.", 2);
            // The page records its height so it can scroll.
            _contentBottom = y;
        }

        // ---------- Vehicles page ---------------------------------------------

        private void PageVehicles(Rect c)
        {
            // The header shows how many vehicles are in the pocket, if any.
            float y = Header(c, "VEHICLES", Vehicles.Pocket.Count > 0 ? $"{Vehicles.Pocket.Count} carried" : null);

            y = Group(c, y, "POCKET");
            CheatRow(c, ref y, "pocket");
            KeyRow(c, ref y, "Pick-up key (stand next to a glider / Knight V)", Vehicles.PickKey);
            // Four slots are always drawn. The width is split into four with three 10-unit gaps,
            // and slots past the pocket count show "empty".
            float wCard = (c.width - 30) / 4f;
            for (int i = 0; i < 4; i++)
            {
                Rect card = new Rect(c.x + i * (wCard + 10), y + 4, wCard, 66);
                if (i < Vehicles.Pocket.Count)
                {
                    int id = Vehicles.Pocket[i];
                    Round(card, Card);
                    var ic = Sons.Items.Core.ItemDatabaseManager.ItemById(id)?._uiData?._icon;
                    if (ic != null) GUI.DrawTexture(new Rect(card.x + 8, card.y + 6, 28, 28), ic, ScaleMode.ScaleToFit);
                    // Any pocketed id other than the glider id is labelled as the other vehicle.
                    GUI.Label(new Rect(card.x + 42, card.y + 12, card.width - 46, 20), id == Vehicles.GliderId ? "Glider" : "Knight V", _label);
                    // Take out, and the bring buttons below, act only inside a world.
                    if (Button(new Rect(card.x + 8, card.y + 38, card.width - 16, 22), "Take out", false) && _inWorld)
                        Vehicles.TakeOut(i);
                }
                else
                {
                    Round(card, new Color(1, 1, 1, 0.025f));
                    GUI.Label(card, "empty", _tag);
                }
            }
            y += 78;
            if (ButtonRow(c, ref y, "Bring my last placed glider / Knight V here", "Bring here") && _inWorld)
                Vehicles.CallBack();
            if (ButtonRow(c, ref y, "Bring the nearest golf cart here", "Bring here") && _inWorld)
                Vehicles.BringCart();

            y = Group(c, y, "UPGRADES");
            CheatRow(c, ref y, "upgrades");
            // The vehicle chip decides which preset and which sliders the rows below edit.
            _vehTab = ChipsRow(c, ref y, "Vehicle", new[] { "Golf cart", "Knight V" }, _vehTab);
            bool cart = _vehTab == 0;
            int np = ChipsRow(c, ref y, "Preset", Vehicles.PresetNames, cart ? Vehicles.CartPreset.Value : Vehicles.KnightPreset.Value);
            // A preset is applied only when it differs from the stored one for the chosen vehicle.
            if (np != (cart ? Vehicles.CartPreset.Value : Vehicles.KnightPreset.Value)) Vehicles.ApplyPreset(cart, np);
            if (cart)
            {
                FloatRow(c, ref y, "Top speed", Vehicles.CartSpeed, 0.5f, 4f, "{0:0.0}×", 0.1f);
                FloatRow(c, ref y, "Power", Vehicles.CartAccel, 0.5f, 5f, "{0:0.0}×", 0.1f);
                FloatRow(c, ref y, "Grip", Vehicles.CartGrip, 0.3f, 3f, "{0:0.0}×", 0.1f);
                FloatRow(c, ref y, "Headlights", Vehicles.CartLights, 1f, 6f, "{0:0.0}×", 0.1f);
            }
            else
            {
                FloatRow(c, ref y, "Top speed", Vehicles.KnightSpeed, 0.5f, 4f, "{0:0.0}×", 0.1f);
                FloatRow(c, ref y, "Power", Vehicles.KnightAccel, 0.5f, 5f, "{0:0.0}×", 0.1f);
                FloatRow(c, ref y, "Jump", Vehicles.KnightJump, 0.5f, 4f, "{0:0.0}×", 0.1f);
                KeyRow(c, ref y, "Boost key", Vehicles.BoostKey);
            }
            BoolRow(c, ref y, "No damage to me while driving", Vehicles.NoDamage);
            BoolRow(c, ref y, "Speed meter", Vehicles.SpeedMeter);
            KeyRow(c, ref y, "Flip back up key", Vehicles.FlipKey);
            // The page records its height so it can scroll.
            _contentBottom = y;
        }

        // ---------- Inventory page --------------------------------------------

        private void PageInventory(Rect c)
        {
            // The header counts the two carry cheats that are on.
            int on = (Cheats.Get("carry").On ? 1 : 0) + (Cheats.Get("logcarry").On ? 1 : 0);
            float y = Header(c, "INVENTORY", on > 0 ? on + " on" : null);

            y = Group(c, y, "CARRY MORE");
            CheatRow(c, ref y, "carry");
            // The chosen multiplier index is written straight back to its config entry.
            Carry.Mult.Value = ChipsRow(c, ref y, "How much more", Carry.MultNames, Carry.Mult.Value);
            MultiChipsRow(c, ref y, "Applies to", Carry.CatNames, Carry.CatOn, Carry.SetCat);
            Hint(c, ref y, "One item only? Open Items, pick its picture and set \"carry up to\" there.", 1);

            y = Group(c, y, "LOGS, PLANKS, STONES");
            CheatRow(c, ref y, "logcarry");
            IntRow(c, ref y, "Carry up to", Logs.Cap, 2, 100, "{0}");
            // Stash and held counts are shown only inside a world.
            if (_inWorld) { Row(new Rect(c.x, y, c.width, 30), $"In stash now: {Logs.StashTotal} · in hands: {Logs.HeldCount}", false); y += 30; }

            Row(new Rect(c.x, y, c.width, 58), "Turn my stash into", false);
            // The picker is right-aligned: six ids at 62 units each start 372 units from the right
            // edge.
            float pickerX = c.xMax - ConvertIds.Length * 62;
            foreach (var tid in ConvertIds)
            {
                Rect cell = new Rect(pickerX, y + 4, 56, 50);
                bool hov = cell.Contains(Event.current.mousePosition);
                Round(cell, hov ? new Color(Accent.r, Accent.g, Accent.b, 0.25f) : Card);
                var icon = Sons.Items.Core.ItemDatabaseManager.ItemById(tid)?._uiData?._icon;
                if (icon != null) GUI.DrawTexture(new Rect(cell.x + 14, cell.y + 3, 28, 28), icon, ScaleMode.ScaleToFit);
                GUI.Label(new Rect(cell.x, cell.y + 32, cell.width, 16), Logs.Name(tid), _tag);
                // A click converts only inside a world. The icon comes from the item database and
                // may be missing.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none) && _inWorld)
                    Logs.ConvertAll(tid, false);
                pickerX += 62;
            }
            y += 60;
            // The boolean setting is stored through a two-chip row, where index 1 means the fair
            // mode.
            Logs.Fair.Value = ChipsRow(c, ref y, "Convert mode", new[] { "Free 1:1", "Fair (1 log = 2 halves)" }, Logs.Fair.Value ? 1 : 0) == 1;
            KeyRow(c, ref y, "Put away / take out key", Logs.StowKey);
            KeyRow(c, ref y, "Convert key (hold the type you want)", Logs.ConvertKey);
            KeyRow(c, ref y, "Drop all key", Logs.DropKey);

            y = Group(c, y, "BACKPACK CAMERA");
            FloatRow(c, ref y, "Pan speed", Backpack.Pan, 0.5f, 4f, "{0:0.0}×", 0.1f);
            FloatRow(c, ref y, "Cursor speed", Backpack.Cursor, 0.3f, 3f, "{0:0.0}×", 0.1f);
            FloatRow(c, ref y, "Zoom (field of view)", Backpack.Fov, 50f, 95f, "{0:0}", 1f);
            BoolRow(c, ref y, "Remember where I was looking", Backpack.RememberView);
            BoolRow(c, ref y, "Search (key below) + Alt+1–5 quick-jump in the backpack", Backpack.Search);
            KeyRow(c, ref y, "Backpack search key", Backpack.SearchKey);
            if (ButtonRow(c, ref y, "Backpack camera", "Reset to game normal", true))
            { Backpack.ResetToNormal(); Flash("Backpack camera reset"); }

            _contentBottom = y;
        }

        private void PageSave(Rect c)
        {
            // The header note depends on whether the save type is multiplayer.
            float y = Header(c, "SAVE", SaveMgr.SaveType == Sons.Save.SaveGameType.Multiplayer ? "only the host can save" : "single player / host");

            if (_inWorld)
            {
                Rect bar = new Rect(c.x, y, c.width, 56);
                Round(bar, new Color(Accent.r, Accent.g, Accent.b, 0.12f));
                // "Saved" is flashed only when SaveNow reports success. SaveMgr.Status on the next
                // line carries other outcomes.
                if (Button(new Rect(bar.x + 14, bar.y + 12, 130, 32), "Save now", false) && SaveMgr.SaveNow(false))
                    Flash("Saved");
                // Minutes since the last save, on the real-time clock. A negative LastSaveTime
                // means no save yet. For example, 300 s gives "Last saved 5 min ago", and anything
                // under 60 s reads as just now.
                float mins = SaveMgr.LastSaveTime < 0 ? -1f : (Time.realtimeSinceStartup - SaveMgr.LastSaveTime) / 60f;
                GUI.Label(new Rect(bar.x + 160, bar.y + 10, 400, 20), mins < 0 ? "Not saved yet" : mins < 1 ? "Last saved just now" : $"Last saved {mins:0} min ago", _label);
                GUI.Label(new Rect(bar.x + 160, bar.y + 30, 400, 20), SaveMgr.Status, _small);
                y += 66;
            }

            KeyRow(c, ref y, "Save key", SaveMgr.Key);

            y = Group(c, y, "AUTOSAVE");
            BoolRow(c, ref y, "Autosave", SaveMgr.Auto);
            FloatRow(c, ref y, "Every", SaveMgr.Every, 2f, 30f, "{0:0} min", 1f);
            BoolRow(c, ref y, "Wait until safe (not fighting, falling, flying, swimming)", SaveMgr.WaitSafe);
            BoolRow(c, ref y, "Remind me if not saved for 20 min", SaveMgr.Remind);

            y = Group(c, y, "BACKUPS (last 5 per save)");
            // Entries whose slot text contains "before-restore" are left out of the list.
            var backups = SaveMgr.Backups().Where(b => !b.Item1.Contains("before-restore")).ToList();
            if (backups.Count == 0)
                Hint(c, ref y, "No backups yet. One is made every time you save.", 1);
            // At most ten backups are listed.
            for (int i = 0; i < backups.Count && i < 10; i++)
            {
                var (slot, stamp, path) = backups[i];
                // Reformats the stamp. For example, YYYY-MM-DD_hh-mm-ss first becomes YYYY:MM:DD
                // hh:mm:ss, then the colons at positions 4 and 7 are swapped back to dashes,
                // giving YYYY-MM-DD hh:mm:ss.
                string nice = stamp.Replace('_', ' ').Replace('-', ':');
                nice = nice.Insert(4, "-").Remove(5, 1).Insert(7, "-").Remove(8, 1);
                Row(new Rect(c.x, y, c.width, 28), nice + "   ·   save " + slot, false);
                // Restore is offered only on the title screen. Inside a world the row shows a note
                // instead.
                if (_inWorld)
                    GUI.Label(new Rect(c.xMax - 230, y + 6, 230, 20), "restore from the title screen", _smallRight);
                else
                {
                    // Two clicks: the first arms it, the second does it.
                    if (Button(new Rect(c.xMax - 110, y + 2, 110, 24),
                        _restoreConfirm == i ? "Sure? click" : "Restore", true))
                    {
                        // A second click on the armed row restores. A click on another row moves
                        // the arming there. A null return counts as success, and any other return
                        // is flashed as the error.
                        if (_restoreConfirm == i)
                        {
                            string err = SaveMgr.Restore(slot, path);
                            Flash(err ?? "Restored. Load the save now.");
                            _restoreConfirm = -1;
                        }
                        else _restoreConfirm = i;
                    }
                }
                y += 28;
            }
            _contentBottom = y;
        }

        // ---------- Performance ------------------------------------------------

        private void PagePerformance(Rect c)
        {
            // The header shows the active preset name, or "game settings" when the mod's own
            // settings are off.
            float y = Header(c, "PERFORMANCE", Perf.Enabled.Value ? Perf.PresetNames[Perf.Preset.Value] : "game settings");

            // FPS readout and history
            Rect bar = new Rect(c.x, y, c.width, 54);
            Round(bar, new Color(Accent.r, Accent.g, Accent.b, 0.12f));
            GUI.Label(new Rect(bar.x + 14, bar.y + 12, 120, 30), $"<size=26><b>{Perf.Fps:0}</b></size> <color=#c4a8ff>FPS</color>", _label);
            // Bar graph of the FPS history, scaled against the larger of 60 and the peak. For
            // example, 30 FPS with a peak under 60 draws 17 of the 34 units.
            float gx = bar.x + 150, gw = (bar.width - 170) / Perf.History.Length;
            float max = Mathf.Max(60f, Perf.History.Max());
            for (int i = 0; i < Perf.History.Length; i++)
            {
                float h = 34f * Perf.History[i] / max;
                Fill(new Rect(gx + i * gw, bar.yMax - 10 - h, gw - 2, h), new Color(Accent.r, Accent.g, Accent.b, 0.55f));
            }
            y += 64;

            // presets
            int p = ChipsRow(c, ref y, "Preset", Perf.PresetNames, Perf.Enabled.Value ? Perf.Preset.Value : 3);
            if (p != (Perf.Enabled.Value ? Perf.Preset.Value : 3)) Perf.ApplyPreset(p);

            y = Group(c, y, "DETAIL");
            BoolRow(c, ref y, "Use my settings (off = game's own)", Perf.Enabled);
            FloatRow(c, ref y, "Grass amount", Perf.Grass, 0f, 1.5f, "{0:0%}", 0.05f);
            FloatRow(c, ref y, "Trees & objects distance", Perf.Distance, 0.3f, 2f, "{0:0%}", 0.05f);
            FloatRow(c, ref y, "Shadow distance", Perf.Shadow, 0.2f, 1.5f, "{0:0%}", 0.05f);
            Perf.Limit.Value = ChipsRow(c, ref y, "FPS limit", Perf.LimitNames, Perf.Limit.Value);
            BoolRow(c, ref y, "Show FPS on screen", Perf.ShowFps);

            y = Group(c, y, "AUTO");
            BoolRow(c, ref y, "Smart mode: lower grass & shadows when FPS drops below 60", Perf.Smart);
            BoolRow(c, ref y, "Extra help in caves", Perf.CaveHelp);

            // A reset button with an empty label, right-aligned on its own row.
            if (ButtonRow(c, ref y, "", "Reset to game normal", true)) { Perf.ResetAll(); Flash("Game settings back"); }

            _contentBottom = y;
        }

        // ---------- Look -------------------------------------------------------

        private void PageLook(Rect c)
        {
            // The header shows the chosen look's name while the mod's look is enabled.
            float y = Header(c, "LOOK", Look.Enabled.Value ? Look.Names[Look.Race.Value] : "game's look");

            // live mirror + preview
            Rect preview = new Rect(c.x, y, Side, 208);
            Round(preview, new Color(0.08f, 0.09f, 0.11f, 1f));
            // The mirror texture is requested only inside a world. A null result shows a text
            // notice instead.
            var rt = _inWorld ? Look.Mirror() : null;
            if (rt != null) GUI.DrawTexture(new Rect(preview.x + 4, preview.y + 4, preview.width - 8, preview.height - 8),
                rt, ScaleMode.ScaleAndCrop);
            else GUI.Label(new Rect(preview.x, preview.y + preview.height / 2 - 10, preview.width, 20),
                _inWorld ? "mirror off" : "load a save", _tag);
            Rect tag = new Rect(preview.x + 8, preview.yMax - 24, 80, 18);
            Round(tag, new Color(0, 0, 0, 0.55f));
            GUI.Label(tag, "Live mirror", _tag);

            // 8 cards, 4 per row so they fit the width
            float cx = c.x + Side + 16;
            // Eight cards in two rows of four beside the preview. Each is a quarter of the width
            // left after the preview and three 10-unit gaps.
            float cardW = (c.width - (Side + 16) - 30) / 4f;
            for (int i = 0; i < 8; i++)
            {
                // The column is i % 4 and the row is i / 4, with rows 104 units apart.
                Rect card = new Rect(cx + (i % 4) * (cardW + 10), y + (i / 4) * 104, cardW, 96);
                bool selected = Look.Enabled.Value && Look.Race.Value == i;
                bool hover = card.Contains(Event.current.mousePosition);
                Round(card, selected ? new Color(Accent.r, Accent.g, Accent.b, 0.8f)
                          : hover ? new Color(1, 1, 1, 0.09f) : Card);
                if (selected) Round(new Rect(card.x + 1, card.y + 1, card.width - 2, card.height - 2), new Color(0.11f, 0.09f, 0.16f, 1f));
                GUI.Label(new Rect(card.x, card.y + 26, card.width, 24), $"<size=22><b>{i + 1}</b></size>", _center);
                GUI.Label(new Rect(card.x, card.y + 60, card.width, 18), Look.Names[i], _tag);
                if (GUI.Button(card, GUIContent.none, GUIStyle.none)) { Look.Pick(i); Flash(Look.Names[i]); }
            }
            // Two rows of 104 units plus 8 units of spacing.
            y += 216f;   // two rows of cards

            BoolRow(c, ref y, "Use my pick (off = the game's own look)", Look.Enabled);
            BoolRow(c, ref y, "Live mirror", Look.MirrorOn);
            BoolRow(c, ref y, "Different look for each save", Look.PerSave);
            // Unity's integer Random.Range excludes its maximum, so this picks 0 to 7, one of the
            // eight cards.
            if (ButtonRow(c, ref y, "Random look", "Surprise me", true)) { int r = Random.Range(0, 8); Look.Pick(r); Flash(Look.Names[r]); }
            Hint(c, ref y, "Your character changes right away. Looks 1–4 and 5–8 are the game's 8 face and skin sets.", 1);
            _contentBottom = y;
        }

        // ---------- Kelvin & Virginia ------------------------------------------

        internal void TestKelvinOrders(int i) { _kOpen = i; }

        /// <summary>Every Kelvin that is here, a card each, with rename, heal,
        /// bring and his orders.</summary>
        private void KelvinCards(Rect c, ref float y)
        {
            // The Kelvin list is fetched fresh on every draw.
            var kelvins = Helpers.Kelvins();
            y = Group(c, y, kelvins.Count > 1 ? $"KELVINS ({kelvins.Count})" : "KELVIN");
            if (kelvins.Count == 0)
            {
                Rect gr = new Rect(c.x, y, c.width, 50);
                Round(gr, Card);
                GUI.Label(new Rect(gr.x + 14, gr.y + 15, 400, 20), "Kelvin is not around (or not met yet)", _small);
                y += 58f;
                _kOpen = -1; _kRename = -1;   // the one you were editing is gone
                return;
            }
            // The player position is used for each card's distance text.
            Vector3 me = LocalPlayer.Transform.position;
            for (int i = 0; i < kelvins.Count; i++)
            {
                var k = kelvins[i];
                Rect card = new Rect(c.x, y, c.width, 50);
                Round(card, Card);
                // avatar puck: a round patch with the initial
                Rect av = new Rect(card.x + 10, card.y + 9, 32, 32);
                Round(av, new Color(Accent.r, Accent.g, Accent.b, i == 0 ? 0.45f : 0.22f));
                // The puck shows the first letter of the name, or K when the name is empty.
                var nm = Helpers.NameOf(i);
                GUI.Label(av, $"<b>{(nm.Length > 0 ? nm[0] : 'K')}</b>", _center);

                float right = card.xMax - 10;   // controls collect from the right edge
                // The name column is the card width minus 402 units, so the right-hand buttons
                // never overlap it.
                float nameW = card.width - 52 - 350;   // keep the controls clear of the text
                // name, or the rename box
                if (_kRename == i)
                {
                    Rect eb = new Rect(card.x + 52, card.y + 5, nameW, 22);
                    Round(eb, new Color(1, 1, 1, 0.09f));
                    GUI.SetNextControlName("nm_krename");
                    var ev = Event.current;
                    // As in the spot rename, Enter and Escape are read before the field, and only
                    // while it has focus.
                    bool focusEnter = ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter)
                                   && GUI.GetNameOfFocusedControl() == "nm_krename";
                    bool focusEscape = ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape
                                    && GUI.GetNameOfFocusedControl() == "nm_krename";
                    // Kelvin names are limited to 24 characters.
                    _kRenameText = GUI.TextField(new Rect(eb.x + 6, eb.y + 1, eb.width - 12, 20), _kRenameText ?? "", 24, _field);
                    if (_kRenameFocus) { GUI.FocusControl("nm_krename"); _kRenameFocus = false; }
                    if (focusEnter)
                    {
                        Helpers.Rename(i, _kRenameText);
                        Flash("Renamed to " + Helpers.NameOf(i));
                        _kRename = -1;
                        ev.Use();
                    }
                    else if (focusEscape) { _kRename = -1; ev.Use(); }
                }
                else
                    GUI.Label(new Rect(card.x + 52, card.y + 6, nameW, 20),
                        i == 0 && kelvins.Count > 1 ? nm + "  <size=10><color=#B9A6FF>MAIN</color></size>" : nm, _label);
                GUI.Label(new Rect(card.x + 52, card.y + 26, nameW, 18),
                    $"{Helpers.Task(k)} · {Vector3.Distance(k.transform.position, me):0} m away", _small);

                // health bar under the name, same style as the ESP ones
                float hp = k.GetHealth(), max = Mathf.Max(1f, k.GetMaxHealth());
                Rect bar = new Rect(card.x + 52, card.y + 45, nameW, 2);
                Pill(bar, Off);
                Pill(new Rect(bar.x, bar.y, Mathf.Max(2f, bar.width * Mathf.Clamp01(hp / max)), 2f),
                    new Color(0.37f, 0.83f, 0.35f));

                // Buttons are placed right to left: Bring here, Heal, Rename or Save, then Orders.
                float x = right; x -= 96f;
                if (Button(new Rect(x, card.y + 12, 96, 26), "Bring here", false))
                    Flash(Helpers.BringHere(k) ? nm + " is here" : nm + " not found");
                x -= 64f;
                if (Button(new Rect(x, card.y + 12, 58, 26), "Heal", true))
                    Flash(Helpers.Heal(k) ? nm + " healed" : nm + ": could not heal");
                if (_kRename == i)
                {
                    x -= 82f;
                    if (Button(new Rect(x, card.y + 12, 76, 26), "Save", false))
                    { Helpers.Rename(i, _kRenameText); Flash("Renamed to " + Helpers.NameOf(i)); _kRename = -1; }
                }
                else
                {
                    x -= 82f;
                    if (Button(new Rect(x, card.y + 12, 76, 26), "Rename", true))
                    { _kRename = i; _kRenameText = nm; _kRenameFocus = true; }
                }
                x -= 90f;
                // The Orders button is ghost-styled while closed and solid while open. Clicking
                // toggles this Kelvin's panel, and only one panel is open at a time.
                if (Button(new Rect(x, card.y + 12, 84, 26), _kOpen == i ? "Orders ▴" : "Orders ▾", _kOpen != i))
                    _kOpen = _kOpen == i ? -1 : i;
                y += 54;

                // The orders panel is drawn under its card and pushes the later cards down.
                if (_kOpen == i) KelvinOrders(c, ref y, k, nm);
                y += 4;
            }
            // Closes the orders panel if its Kelvin is no longer in the list.
            if (_kOpen >= kelvins.Count) _kOpen = -1;
            // Bring all appears only when there is more than one Kelvin.
            if (kelvins.Count > 1 && ButtonRow(c, ref y, "All Kelvins", "Bring all here"))
            { Helpers.BringAll(); Flash(kelvins.Count + " Kelvins are here"); }
        }

        /// <summary>One Kelvin's order menu, with the same categories he has on his own.</summary>
        private void KelvinOrders(Rect c, ref float y, Sons.Ai.Vail.VailActor k, string nm)
        {
            // A null menu gets a retry message and a 30-unit row.
            var cats = Helpers.OrderMenu(Helpers.RobbyFor(k));
            float top = y;
            Rect panel = new Rect(c.x + 14, y, c.width - 28, 0);
            if (cats == null)
            {
                GUI.Label(new Rect(panel.x, y + 4, panel.width, 20), "Getting his order list… (open again in a moment)", _small);
                y += 30; return;
            }
            foreach (var g in cats)
            {
                // A drop-spot chip row comes before any category that has an order needing a drop
                // spot. _kDrop is shared by all Kelvins and categories.
                if (g.Items.Any(o => o.NeedsDrop))
                    _kDrop = ChipsRow(panel, ref y, "Bring it to", Helpers.DropNames, _kDrop);
                int pick = ChipsWrap(panel, ref y, g.Name, g.Items.Select(o => o.Label).ToList());
                if (pick < 0) continue;
                var o = g.Items[pick];
                bool ok = false;
                // _kDrop is clamped into the bounds of DropValues before use. An exception is
                // flashed instead of propagating.
                try { ok = Helpers.Give(k, o, Helpers.DropValues[Mathf.Clamp(_kDrop, 0, Helpers.DropValues.Length - 1)]); }
                catch (System.Exception e) { Flash("Order failed: " + e.Message); }
                if (ok) Flash(nm + ": " + o.Label);
            }
            Hint(panel, ref y, "Orders work like his notepad: build and clear orders start where you are standing.", 1);
            // The accent bar is drawn last, because the panel's height is only known once every
            // row has been laid out.
            Fill(new Rect(c.x + 6, top, 2, y - top), new Color(Accent.r, Accent.g, Accent.b, 0.6f));
        }

        /// <summary>
        /// Chips wrap to a new 25-unit row when one would pass the right edge, though a row's first
        /// chip is never wrapped. Returns the clicked index or -1, and moves y 30 below the last
        /// row used.
        /// </summary>
        private int ChipsWrap(Rect c, ref float y, string label, List<string> opts)
        {
            int picked = -1;
            GUI.Label(new Rect(c.x, y + 5, 110, 20), label, _small);
            float x0 = c.x + 112, x = x0, rowY = y;
            for (int i = 0; i < opts.Count; i++)
            {
                float w = _small.CalcSize(new GUIContent(opts[i])).x + 18f;
                if (x + w > c.xMax && x > x0) { x = x0; rowY += 25f; }
                Rect r = new Rect(x, rowY + 5, w, 20);
                Round(r, new Color(1, 1, 1, r.Contains(Event.current.mousePosition) ? 0.16f : 0.07f));
                GUI.Label(r, opts[i], _tag);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) picked = i;
                x += w + 5;
            }
            y = rowY + 30; return picked;
        }

        private void PageHelpers(Rect c)
        {
            float y = Header(c, "KELVIN & VIRGINIA");

            KelvinCards(c, ref y);

            // Virginia
            y = Group(c, y, "VIRGINIA");
            // A single-entry loop builds the Virginia card.
            foreach (var (id, nm) in new[] { (Sons.Ai.Vail.VailActorTypeId.Virginia, "Virginia") })
            {
                // The first match found is used, and null shows "not around".
                var a = Helpers.Find(id).FirstOrDefault();
                Rect card = new Rect(c.x, y, c.width, 50);
                Round(card, Card);
                Rect av = new Rect(card.x + 10, card.y + 9, 32, 32);
                Round(av, new Color(Accent.r, Accent.g, Accent.b, 0.25f));
                GUI.Label(av, $"<b>{nm[0]}</b>", _center);
                GUI.Label(new Rect(card.x + 52, card.y + 7, 300, 20), nm, _label);
                string status = a == null ? "not around (or not met yet)"
                    : $"{(id == Sons.Ai.Vail.VailActorTypeId.Kelvin ? Helpers.Task(a) + " · " : "")}{Vector3.Distance(a.transform.position, LocalPlayer.Transform.position):0} m away";
                GUI.Label(new Rect(card.x + 52, card.y + 26, 300, 18), status, _small);
                if (a != null)
                {
                    float hp = a.GetHealth(), max = Mathf.Max(1, a.GetMaxHealth());
                    Rect bar = new Rect(card.xMax - 330, card.y + 22, 90, 6);
                    Pill(bar, Off);
                    // The health bar's filled part is at least 6 units wide.
                    Pill(new Rect(bar.x, bar.y, Mathf.Max(6, bar.width * hp / max), 6), new Color(0.37f, 0.83f, 0.35f));
                    if (Button(new Rect(card.xMax - 226, card.y + 12, 90, 26), "Heal", true))
                        Flash(Helpers.Heal(a) ? nm + " healed" : nm + ": could not heal");
                    if (Button(new Rect(card.xMax - 126, card.y + 12, 116, 26), "Bring here", false))
                        Flash(Helpers.BringHere(id) ? nm + " is here" : nm + " not found");
                }
                y += 58;
            }

            // settings that apply to all Kelvins
            y = Group(c, y, "KELVIN SETTINGS (ALL)");
            CheatRow(c, ref y, "kelvinrest");
            FloatRow(c, ref y, "Work speed (try)", Helpers.WorkSpeed, 1f, 3f, "×{0:0.0}", 0.1f);
            CheatRow(c, ref y, "kelvingod");
            BoolRow(c, ref y, "Show name + what he's doing above his head", Helpers.ShowTask);
            // Adding a Kelvin happens only inside a world. An exception is flashed with its
            // message.
            if (ButtonRow(c, ref y, "Extra Kelvin (try: can glitch in saves)", "+ Add one", true) && _inWorld)
            {
                try { Helpers.AddKelvin(); Flash("Another Kelvin joined"); }
                catch (System.Exception e) { Flash("Could not add: " + e.Message); }
            }
            y = Group(c, y, "VIRGINIA SETTINGS");
            CheatRow(c, ref y, "virgod");
            CheatRow(c, ref y, "virbeckon");

            Hint(c, ref y, "Kelvin's carry amount per trip isn't a setting the game exposes, so it was left out.", 1);
            _contentBottom = y;
        }

        /// <summary>Kelvin's name floats above his head with what he is doing,
        /// while the "show task" setting is on.</summary>
        private void DrawHelperTags()
        {
            // Drawn only on Repaint while ShowTask is on. Tags appear for Kelvins within 60 m, 2.2
            // m above the origin and in front of the camera.
            if (!Helpers.ShowTask.Value || Event.current.type != EventType.Repaint) return;
            if (_cam == null) _cam = Camera.main;
            if (_cam == null) return;
            foreach (var k in Helpers.Kelvins())   // every Kelvin, not just the first
            {
                Vector3 p = k.transform.position + Vector3.up * 2.2f;
                if (Vector3.Distance(_cam.transform.position, p) > 60f) continue;
                var sp = _cam.WorldToScreenPoint(p);
                if (sp.z < 0) continue;
                string t = Helpers.Task(k);
                // A Kelvin with empty task text gets no tag.
                if (t.Length > 0)
                    EspLabel(new Vector2(sp.x, Screen.height - sp.y), Helpers.NameOf(k) + " · " + t, new Color(0.77f, 0.66f, 1f));
            }
        }

        // ---------- Mods -------------------------------------------------------

        /// <summary>
        /// Every loaded plugin, with its config where it is a BasePlugin.
        /// </summary>
        private static IEnumerable<(string guid, string name, string version, ConfigFile config)> ModList()
        {
            // Each loaded plugin in the IL2CPP chainloader. Config is read only from BasePlugin
            // instances, and an exception leaves it null. The iterator is lazy, so every call
            // enumerates again.
            foreach (var kv in BepInEx.Unity.IL2CPP.IL2CPPChainloader.Instance.Plugins)
            {
                var info = kv.Value;
                ConfigFile cfg = null;
                try { if (info.Instance is BepInEx.Unity.IL2CPP.BasePlugin bp) cfg = bp.Config; } catch { }
                yield return (kv.Key, info.Metadata.Name, info.Metadata.Version.ToString(), cfg);
            }
        }

        /// <summary>
        /// Flattens every reachable config into pairs of mod name and entry. Clash detection and
        /// search both use this list.
        /// </summary>
        private static List<(string mod, ConfigEntryBase entry)> AllEntries()
        {
            var all = new List<(string, ConfigEntryBase)>();
            foreach (var (_, name, _, cfg) in ModList())
                if (cfg != null) foreach (var kv in cfg) all.Add((name, kv.Value));
            return all;
        }

        private void PageMods(Rect c)
        {
            // Sorting this plugin under an empty key puts it first. The others follow by name.
            var mods = ModList().OrderBy(m => m.guid == Plugin.GUID ? "" : m.name).ToList();
            float y = Header(c, "MODS", $"{mods.Count} loaded");

            Rect sr = new Rect(c.x, y, c.width, 28);
            Round(sr, new Color(1, 1, 1, 0.07f));
            GUI.SetNextControlName("nm_modsearch");
            _modSearch = GUI.TextField(new Rect(sr.x + 10, sr.y + 3, sr.width - 20, 22), _modSearch ?? "", _field);
            if (string.IsNullOrEmpty(_modSearch) && GUI.GetNameOfFocusedControl() != "nm_modsearch")
                GUI.Label(new Rect(sr.x + 12, sr.y + 5, 300, 20), "Search all settings… e.g. \"key\", \"speed\"", _small);
            y += 36;

            // Two settings in any mods' configs can claim the same key; list those clashes.
            var all = AllEntries();
            // Groups bound key entries (None is excluded) by key value and keeps groups of two or
            // more. For example, two mods both bound to F5 make one clash.
            var clashes = all
                .Where(t => t.entry is ConfigEntry<KeyCode> k && k.Value != KeyCode.None)
                .GroupBy(t => ((ConfigEntry<KeyCode>)t.entry).Value)
                .Where(g => g.Count() > 1)
                .ToList();
            var clashSet = new HashSet<ConfigEntryBase>(
                clashes.SelectMany(g => g.Select(t => t.entry)));

            // At most three clash banners, then a count of the rest.
            foreach (var g in clashes.Take(3))
            {
                Rect nb = new Rect(c.x, y, c.width, 24);
                Round(nb, new Color(0.88f, 0.75f, 0.44f, 0.16f));
                Rect nr = new Rect(nb.x + 10, nb.y + 4, nb.width - 20, 18);
                GUI.Label(nr, $"<color=#f0dca4>Key clash: {KeyName(g.Key)} is used by {string.Join(" and ", g.Select(t => t.mod + " › " + t.entry.Definition.Key))}</color>", _small);
                y += 28;
            }
            if (clashes.Count > 3) { GUI.Label(new Rect(c.x, y, c.width, 18), $"+ {clashes.Count - 3} more key clashes", _small); y += 20; }

            // A non-blank query replaces the two-column view. It searches mod name, section, key
            // and description as one lowercased string and shows up to 40 hits.
            if (!string.IsNullOrWhiteSpace(_modSearch))
            {
                string q = _modSearch.Trim().ToLowerInvariant();
                var hits = all.Where(t => (t.mod + " " + t.entry.Definition.Section + " " + t.entry.Definition.Key + " " + t.entry.Description?.Description)
                                                .ToLowerInvariant().Contains(q)).Take(40).ToList();
                if (hits.Count == 0) Hint(c, ref y, "Nothing found.", 1);
                foreach (var (mod, entry) in hits)
                    EntryRow(c, ref y, mod + " › " + entry.Definition.Key, entry, clashSet.Contains(entry));
                _contentBottom = y; return;
            }

            // The first mod is selected by default. With no mods at all, the default tuple's guid
            // is null.
            if (_modSel == null) _modSel = mods.FirstOrDefault().guid;

            // left list of mods
            float lw = 190f, top = y;
            foreach (var (guid, name, ver, cfg) in mods)
            {
                Rect r = new Rect(c.x, y, lw, 26);
                bool sel = guid == _modSel;
                if (sel) Round(r, new Color(Accent.r, Accent.g, Accent.b, 0.16f));
                else if (r.Contains(Event.current.mousePosition)) Round(r, new Color(1, 1, 1, 0.04f));
                var prev = GUI.color; GUI.color = new Color(0.37f, 0.83f, 0.35f);
                GUI.DrawTexture(new Rect(r.x + 8, r.y + 10, 7, 7), _circle);
                GUI.color = prev;
                // Names longer than 17 characters are cut to 16 plus an ellipsis.
                GUI.Label(new Rect(r.x + 22, r.y + 5, lw - 70, 18), name.Length > 17 ? name.Substring(0, 16) + "…" : name,
                    sel ? _tabOn : _tab);
                GUI.Label(new Rect(r.x, r.y + 6, lw - 6, 18), ver, _smallRight);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) _modSel = guid;
                y += 28;
            }

            // right side: that mod's own settings
            float rBottom = y;
            // If no mod matches, the default tuple has a null config and the "no settings" notice
            // is shown.
            var chosen = mods.FirstOrDefault(m => m.guid == _modSel);
            Rect right = new Rect(c.x + lw + 16, top, c.width - lw - 16, c.height);
            y = top;
            if (chosen.config == null)
            {
                GUI.Label(new Rect(right.x, y + 4, right.width, 40), "This mod has no settings the menu can reach.", _small);
                y += 30;
            }
            else
            {
                string lastSection = null;
                foreach (var kv in chosen.config)
                {
                    var e = kv.Value;
                    // This plugin's own entries are listed only from its "Menu" section.
                    if (chosen.guid == Plugin.GUID && e.Definition.Section != "Menu") continue;
                    // A section heading is printed each time the section changes, in the config's
                    // enumeration order.
                    if (e.Definition.Section != lastSection) { lastSection = e.Definition.Section; y = Group(right, y, lastSection.ToUpperInvariant()); }
                    EntryRow(right, ref y, e.Definition.Key, e, clashSet.Contains(e));
                }
                if (chosen.guid == Plugin.GUID)
                { GUI.Label(new Rect(right.x, y + 6, right.width, 20), "Everything else for Nebula Menu is on its own page.", _small); y += 28; }
                y += 6;
                if (Button(new Rect(right.xMax - 140, y, 140, 26), "Reset this mod", true))
                {
                    // Resets every entry in the chosen config, including this plugin's sections
                    // that are not listed.
                    foreach (var kv in chosen.config) kv.Value.BoxedValue = kv.Value.DefaultValue;
                    Flash(chosen.name + ": settings reset");
                }
                y += 34;
            }
            // The page height is the taller of the mod list and the settings column.
            _contentBottom = Mathf.Max(rBottom, y);
        }

        /// <summary>One row of a mod's own settings, with a reset flag that only
        /// appears when the value is not its default.</summary>
        private void EntryRow(Rect c, ref float y, string label, ConfigEntryBase e, bool clash)
        {
            string d = e.Description?.Description ?? "";
            // The restart tag is shown when the description mentions "restart" or "relaunch", in
            // any letter case.
            bool needRestart = d.IndexOf("restart", System.StringComparison.OrdinalIgnoreCase) >= 0
                            || d.IndexOf("relaunch", System.StringComparison.OrdinalIgnoreCase) >= 0;
            label = label + (needRestart ? "  <color=#9a948c><size=10>needs restart</size></color>" : "")
                  + (clash ? "  <color=#f0dca4><size=10>CLASH</size></color>" : "");
            // Boxed values are compared with Equals, so value types compare by value.
            bool modified = !Equals(e.BoxedValue, e.DefaultValue);
            // A left-aligned value clashes with the reset text when there is one.
            float shrink = modified ? 58f : 0f;
            Rect rc = new Rect(c.x, c.y, c.width - shrink, c.height);

            switch (e)
            {
                case ConfigEntry<bool> b: BoolRow(rc, ref y, label, b); break;
                case ConfigEntry<KeyCode> k: KeyRow(rc, ref y, label, k); break;
                case ConfigEntry<float> f when e.Description?.AcceptableValues is AcceptableValueRange<float> r:
                    // Floats with a declared range get a slider stepping one hundredth of the
                    // range. For example, 0..10 steps by 0.1.
                    FloatRow(rc, ref y, label, f, r.MinValue, r.MaxValue, "{0:0.##}", (r.MaxValue - r.MinValue) / 100f); break;
                case ConfigEntry<int> i when e.Description?.AcceptableValues is AcceptableValueRange<int> r:
                    // Integers with a declared range get a rounded slider.
                    IntRow(rc, ref y, label, i, r.MinValue, r.MaxValue, "{0}"); break;
                default:
                    if (e.SettingType.IsEnum)
                    {
                        var opts = System.Enum.GetNames(e.SettingType);
                        // Enums with up to five names get chips. More than five get a button that
                        // moves to the next name.
                        if (opts.Length <= 5)
                        {
                            // If the current name is not found, cur is -1. Nothing is highlighted
                            // and nothing is written unless a chip is clicked.
                            int cur = System.Array.IndexOf(opts, e.BoxedValue.ToString());
                            int pick = ChipsRow(rc, ref y, label, opts, cur);
                            if (pick != cur) e.BoxedValue = System.Enum.Parse(e.SettingType, opts[pick]);
                        }
                        else
                        {
                            Row(new Rect(rc.x, y, rc.width, 30), label, false);
                            if (Button(new Rect(rc.xMax - 150, y + 3, 150, 24), e.BoxedValue + "  ›", true))
                            {
                                int i = System.Array.IndexOf(opts, e.BoxedValue.ToString());
                                // Cycling wraps from the last name back to the first.
                                e.BoxedValue = System.Enum.Parse(e.SettingType, opts[(i + 1) % opts.Length]);
                            }
                            y += 30;
                        }
                    }
                    else TextRow(rc, ref y, label, e);
                    break;
            }
            if (modified)
            {
                // y has already advanced past the row, so y - 26 puts the reset button on the row
                // just drawn.
                Rect rs = new Rect(c.xMax - 52, y - 26, 52, 22);
                if (Button(rs, "reset", true)) { e.BoxedValue = e.DefaultValue; Flash(e.Definition.Key + ": default"); }
            }
        }

        /// <summary>
        /// Text being typed, kept per entry, so a half-typed value that does not yet convert stays
        /// in the box instead of reverting.
        /// </summary>
        private readonly Dictionary<ConfigEntryBase, string> _edit
            = new Dictionary<ConfigEntryBase, string>();

        private void TextRow(Rect c, ref float y, string label, ConfigEntryBase e)
        {
            Row(new Rect(c.x, y, c.width, 30), label, false);
            // With no edit stored, the box shows the current value formatted with the invariant
            // culture.
            if (!_edit.TryGetValue(e, out string s)) s = System.Convert.ToString(e.BoxedValue, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            Rect b = new Rect(c.xMax - Side, y + 4, Side, 22);
            Round(b, new Color(1, 1, 1, 0.07f));
            string s2 = GUI.TextField(new Rect(b.x + 6, b.y + 2, b.width - 12, 20), s, _field);
            if (s2 != s)
            {
                _edit[e] = s2;
                // try as we type, so mods with text values still respond live
                try { e.BoxedValue = TomlTypeConverter.ConvertToValue(s2, e.SettingType); } catch { }
            }
            y += 30;
        }

        // ---------- drawing helpers -------------------------------------------

        private string _dragging;

        /// <summary>
        /// A drag is tied to the slider's label. After a press on the track area, MouseDrag events
        /// anywhere keep updating it until the mouse is released. The result maps mouse x along the
        /// track into min..max, and callers compare it with value to detect a change.
        /// </summary>
        private float SliderRow(Rect r, string label, float value, float min, float max, string shown, bool isNew)
        {
            Row(r, label, isNew);
            Rect track = new Rect(r.xMax - 210, r.y + 13, 150, 5);
            Pill(track, Off);
            // InverseLerp clamps, so the fill stays within the track even when value is out of
            // range.
            float f = Mathf.InverseLerp(min, max, value);
            Pill(new Rect(track.x, track.y, Mathf.Max(5, track.width * f), track.height), Accent);
            var prev = GUI.color; GUI.color = Text;
            GUI.DrawTexture(new Rect(track.x + track.width * f - 7, track.y - 5, 14, 14), _circle);
            GUI.color = prev;
            GUI.Label(new Rect(r.xMax - 52, r.y + 6, 52, 22), shown, _smallRight);

            // The grab area reaches 8 units past each end of the track and covers the row's full
            // height.
            Rect drag = new Rect(track.x - 8, r.y, track.width + 16, r.height);
            var ev = Event.current;
            if ((ev.type == EventType.MouseDown || ev.type == EventType.MouseDrag) && ev.button == 0 &&
                (drag.Contains(ev.mousePosition) || _dragging == label))
            {
                _dragging = label;
                ev.Use();
                return Mathf.Lerp(min, max, Mathf.Clamp01((ev.mousePosition.x - track.x) / track.width));
            }
            // rawType still reports MouseUp after the event has been used, so the drag is
            // released.
            if (ev.rawType == EventType.MouseUp && _dragging == label) _dragging = null;
            return value;
        }

        /// <summary>
        /// Ghost buttons are an accent rounded rect with a dark inset 1 unit smaller, which reads
        /// as an outline. Solid buttons are filled accent. An invisible GUI.Button on top provides
        /// the click.
        /// </summary>
        private bool Button(Rect r, string text, bool ghost)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            if (ghost)
            {
                Round(r, new Color(Accent.r, Accent.g, Accent.b, hover ? 0.7f : 0.45f));
                Round(new Rect(r.x + 1, r.y + 1, r.width - 2, r.height - 2), new Color(0.07f, 0.075f, 0.08f, 1f));
                if (hover) Round(new Rect(r.x + 1, r.y + 1, r.width - 2, r.height - 2), new Color(Accent.r, Accent.g, Accent.b, 0.08f));
                GUI.Label(r, text, _btnGhost);
            }
            else
            {
                Round(r, hover ? new Color(0.72f, 0.56f, 1f) : Accent);
                GUI.Label(r, text, _btn);
            }
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        /// <summary>
        /// Tints the nine-sliced rounded texture through GUI.color, then restores the previous
        /// colour.
        /// </summary>
        private void Round(Rect r, Color c)
        {
            var prev = GUI.color; GUI.color = c;
            GUI.Box(r, GUIContent.none, _box);
            GUI.color = prev;
        }

        /// <summary>
        /// A hard-edged rectangle from the plain white texture, used for hairlines and fills.
        /// </summary>
        private void Fill(Rect r, Color c)
        {
            var prev = GUI.color; GUI.color = c;
            GUI.DrawTexture(r, _white);
            GUI.color = prev;
        }

        /// <summary>
        /// Two circles the height of the rect as end caps, joined by a rectangle. When width is not
        /// more than height, only the caps are drawn.
        /// </summary>
        private void Pill(Rect r, Color c)
        {
            var prev = GUI.color; GUI.color = c;
            float a = r.height;
            GUI.DrawTexture(new Rect(r.x, r.y, a, a), _circle);
            GUI.DrawTexture(new Rect(r.xMax - a, r.y, a, a), _circle);
            if (r.width > a) GUI.DrawTexture(new Rect(r.x + a / 2, r.y, r.width - a, a), _white);
            GUI.color = prev;
        }

        private GUIStyle _tagOn, _tagNew, _itemLabel, _fieldCenter, _smallRight, _espHp;

        private void MakeStyles()
        {
            _stylesReady = true;
            // A small solid white texture used for flat fills.
            _white = Tex(4, (x, y) => 1);
            // Disc alpha is 32 minus the distance from the centre at 31.5, clamped: 1 within 31
            // units and 0 from 32, which gives a 1-unit smooth edge.
            _circle = Tex(64, (x, y) => Mathf.Clamp01(31.5f - Vector2.Distance(new Vector2(x, y), new Vector2(31.5f, 31.5f)) + 0.5f));
            _round = Tex(48, (x, y) =>
            {
                // rounded rect alpha
                float ax = Mathf.Clamp(x + 0.5f, 12, 36), ay = Mathf.Clamp(y + 0.5f, 12, 36);
                return Mathf.Clamp01(12f - Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(ax, ay)) + 0.5f);
            });

            // A proper font off the system so letters are smooth (not Unity's bitmap)
            try { _font = Font.CreateDynamicFontFromOSFont("Segoe UI", 16); }
            catch (System.Exception e) { Plugin.L.LogWarning("Segoe UI font not available: " + e.Message); }

            _box = new GUIStyle(); _box.normal.background = _round;
            // The 12-unit border matches the corner radius, so GUI.Box stretches only the middle
            // of the texture.
            _box.border = new RectOffset(12, 12, 12, 12);
            _label = Style(14, Text);
            _small = Style(12, Dim);
            // Right-aligned copy of the small style, used for notes on the right of rows.
            _smallRight = Style(12, Dim); _smallRight.alignment = TextAnchor.UpperRight;
            _title = Style(17, Text, FontStyle.Bold);
            _group = Style(10, new Color(Accent.r, Accent.g, Accent.b, 0.85f), FontStyle.Bold);
            _tab = Style(13, Dim);
            _tabOn = Style(13, Accent, FontStyle.Bold);
            _brand = Style(15, Accent, FontStyle.Bold);
            _btn = Style(13, new Color(0.98f, 0.97f, 1f), FontStyle.Bold); _btn.alignment = TextAnchor.MiddleCenter;
            _btnGhost = Style(13, Accent, FontStyle.Bold); _btnGhost.alignment = TextAnchor.MiddleCenter;
            _tag = Style(11, new Color(0.73f, 0.70f, 0.67f)); _tag.alignment = TextAnchor.MiddleCenter;
            _tagOn = Style(11, new Color(0.98f, 0.97f, 1f), FontStyle.Bold); _tagOn.alignment = TextAnchor.MiddleCenter;
            _tagNew = Style(8, new Color(0.98f, 0.97f, 1f), FontStyle.Bold); _tagNew.alignment = TextAnchor.MiddleCenter;
            _itemLabel = Style(12, Text); _itemLabel.wordWrap = true; _itemLabel.alignment = TextAnchor.MiddleLeft;
            _note = Style(12, Text);

            // One style per job.
            _espHp = Style(10, Text);
            _field = Style(14, Color.white); _field.clipping = TextClipping.Clip;
            _fieldCenter = Style(14, Color.white); _fieldCenter.alignment = TextAnchor.MiddleCenter;
            _center = Style(14, Text); _center.alignment = TextAnchor.MiddleCenter;
            foreach (var s in new[] { _field, _fieldCenter })
            {
                // Keep the text white while a TextField is focused, hovered or pressed.
                s.focused.textColor = Color.white; s.hover.textColor = Color.white;
                s.active.textColor = Color.white;
            }
        }

        /// <summary>
        /// Every style has rich text on so labels can use b, size and color tags, and wrapping off
        /// unless turned on later. The shared font is applied only if it loaded.
        /// </summary>
        private GUIStyle Style(int size, Color color, FontStyle fs = FontStyle.Normal)
        {
            var s = new GUIStyle();
            if (_font != null) s.font = _font;
            s.fontSize = size; s.fontStyle = fs;
            s.normal.textColor = color; s.richText = true; s.wordWrap = false;
            return s;
        }

        /// <summary>
        /// Builds a square texture of white pixels whose alpha comes from the callback, so
        /// GUI.color can tint it to any colour.
        /// </summary>
        private static Texture2D Tex(int size, System.Func<int, int, float> alpha)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var px = new Color[size * size];
            // alpha carries the shape, colour is white so GUI.color can tint it
            for (int y = 0; y < size; y++) for (int x = 0; x < size; x++)
                    px[y * size + x] = new Color(1, 1, 1, alpha(x, y));
            t.SetPixels(px);
            // Bilinear filtering keeps the edges soft when scaled, and clamping stops the edges
            // bleeding in from the opposite side.
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            t.Apply();
            // HideAndDontSave keeps the textures out of the scene and stops them being unloaded
            // along with a scene.
            t.hideFlags = HideFlags.HideAndDontSave;
            return t;
        }
    }
}
