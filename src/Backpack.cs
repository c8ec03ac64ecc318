/*
 * Tunes the game's backpack camera and cursor from config, and adds a text search and a section
 * quick-jump over inventory slots. Update runs every frame with an in-world flag. It finds the
 * camera and cursor controllers under the local player at most once every 2 seconds and records
 * their original values once. It then rewrites pan smoothing, field of view and cursor speed from
 * the config factors, runs SearchKeys, and saves the pan position on close so it can restore it on
 * the next open. Find, QuickJump, JumpTo and ClearOutline share the _lit list, so every outline
 * turned on can later be turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Sons.Inventory;
using Sons.Items.Core;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu
{
    /// <summary>Nebula-style backpack: adjustable panning, zoom, remembered view, and a search box.</summary>
    internal static class Backpack
    {
        internal static ConfigEntry<float> Pan, Cursor, Fov;
        internal static ConfigEntry<bool> RememberView, Search;
        internal static ConfigEntry<KeyCode> SearchKey;

        private static InventoryCameraController _cam;
        private static InventoryCursorController _cur;
        /// <summary>
        /// _origPan starts at -1 to mean "not captured yet". Captured values are kept when leaving
        /// a world, so scaling always starts from the game's own numbers and never compounds.
        /// </summary>
        private static float _origPan = -1f, _origFov;
        private static float _origMouse, _origPad;
        /// <summary>
        /// Time.time before which another controller lookup is skipped.
        /// </summary>
        private static float _next;
        private static bool _wasOpen;
        /// <summary>
        /// Stays null until the backpack has been closed at least once.
        /// </summary>
        private static Vector3? _savedPan;

        /// <summary>
        /// Slots currently outlined; ClearOutline switches each off and empties the list.
        /// </summary>
        private static List<LayoutItem> _lit = new();
        internal static bool Typing;
        internal static string Query = "";

        internal static readonly string[] JumpNames = { "Weapons", "Food", "Crafting", "Clothes", "Ammo" };
        internal static string LastJump = "";
        /// <summary>
        /// Index of the current match, kept inside the hit count by the modulo in Find.
        /// </summary>
        private static int _matchIdx;
        internal static int MatchCount;

        internal static void Bind(ConfigFile c)
        {
            Pan = c.Bind("Backpack", "PanSpeed", 2f, new ConfigDescription("Camera slide speed (1 = game normal).", new AcceptableValueRange<float>(0.5f, 4f)));
            Cursor = c.Bind("Backpack", "CursorSpeed", 1f, new ConfigDescription("Cursor speed (1 = game normal).", new AcceptableValueRange<float>(0.3f, 3f)));
            Fov = c.Bind("Backpack", "Zoom", 80f, new ConfigDescription("Backpack camera field of view (70 = game normal).", new AcceptableValueRange<float>(50f, 95f)));
            RememberView = c.Bind("Backpack", "RememberView", true, "Open the backpack where you were last looking.");
            Search = c.Bind("Backpack", "SearchBox", true, "Search box (/ key) and Alt+1-5 quick-jump keys in the backpack.");
            SearchKey = c.Bind("Backpack", "SearchKey", KeyCode.Slash, "Start typing a search while the backpack is open.");
        }

        internal static void ResetToNormal()
        {
            // When no original was ever captured, _origPan is still -1 and zoom falls back to 70.
            Pan.Value = 1f; Cursor.Value = 1f; Fov.Value = _origPan > 0 ? _origFov : 70f;
        }

        internal static void Update(bool inWorld)
        {
            // Dropping the references forces a fresh lookup in the next world; the captured
            // originals are kept.
            if (!inWorld) { _cam = null; _cur = null; return; }
            if (_cam == null)
            {
                if (Time.time < _next) return;
                _next = Time.time + 2f;
                var player = LocalPlayer.Transform;
                if (player == null) return;
                _cam = player.GetComponentInChildren<InventoryCameraController>(true);
                _cur = player.GetComponentInChildren<InventoryCursorController>(true);
                if (_cam == null) return;
                if (_origPan < 0)
                {
                    _origPan = _cam._panSmoothTime; _origFov = _cam._defaultFieldOfView;
                    if (_cur != null) { _origMouse = _cur._cursorMouseSpeed; _origPad = _cur._cursorGamepadSpeed; }
                }
            }
            // A higher PanSpeed gives a shorter smoothing time and so a faster slide. For example,
            // an original of 0.3 with PanSpeed 2 gives 0.15. Mathf.Max stops a division by zero if
            // the value ever drops below 0.1.
            _cam._panSmoothTime = _origPan / Mathf.Max(0.1f, Pan.Value);
            _cam._defaultFieldOfView = Fov.Value;
            if (_cur != null)
            {
                // Both speeds are scaled from their originals, so a factor of 1 restores game
                // behaviour.
                _cur._cursorMouseSpeed = _origMouse * Cursor.Value;
                _cur._cursorGamepadSpeed = _origPad * Cursor.Value;
            }

            SearchKeys();

            // Remember the backpack view between opens.
            bool open = LocalPlayer.IsInInventory;
            var tgt = _cam._panTarget;
            // This restores only on the frame the backpack opens (open now, closed last frame).
            // The next line saves only on the closing frame.
            if (open && !_wasOpen && RememberView.Value && _savedPan.HasValue && tgt != null) tgt.localPosition = _savedPan.Value;
            if (!open && _wasOpen && tgt != null) _savedPan = tgt.localPosition;
            _wasOpen = open;
        }

        /// <summary>Every inventory slot that currently holds an item.</summary>
        internal static List<LayoutItem> LayoutItems()
        {
            var list = new List<LayoutItem>();
            var root = LocalPlayer.Transform;
            if (root == null) return list;
            // Passing false skips inactive objects, and the activeInHierarchy check filters again.
            foreach (var li in root.GetComponentsInChildren<LayoutItem>(false))
                if (li != null && li.ItemInstance != null && li.gameObject.activeInHierarchy) list.Add(li);
            return list;
        }

        private static string Title(LayoutItem li)
        {
            var d = ItemDatabaseManager.ItemById(li.ItemInstance._itemID);
            // Uses the UI title first, then the internal name, then "". The result is lowercased
            // so that search ignores case.
            return ((d?._uiData?._title) ?? d?._name ?? "").ToLowerInvariant();
        }

        /// <summary>Stop the currently outlined slots glowing.</summary>
        internal static void ClearOutline()
        {
            // Exceptions are swallowed so that one broken slot does not stop the others from being
            // cleared.
            foreach (var l in _lit) try { if (l != null) l.OutlineMesh(false); } catch { }
            _lit.Clear();
        }

        /// <summary>Move the inventory cursor onto a slot and glow it.</summary>
        internal static bool JumpTo(LayoutItem li)
        {
            if (li == null || _cur == null) return false;
            var t = _cur._cursorTransform;
            if (t == null) return false;
            t.position = li.transform.position;
            li.OutlineMesh(true);
            // The Contains check keeps a slot from being listed twice when Find has already added
            // it.
            if (!_lit.Contains(li)) _lit.Add(li);
            return true;
        }

        /// <summary>Glow every item whose name matches; the first search jumps to it, later ones cycle.</summary>
        internal static int Find(string q, bool next)
        {
            ClearOutline();
            q = (q ?? "").Trim().ToLowerInvariant();
            // An empty or blank query clears the highlights and reports zero matches.
            if (q.Length == 0) { MatchCount = 0; return 0; }
            var hits = LayoutItems().Where(li => Title(li).Contains(q)).ToList();
            MatchCount = hits.Count;
            if (hits.Count == 0) return 0;
            // A fresh search starts at the first hit, and next steps forward with wrap-around. For
            // example, with 3 hits and index 2, next gives index 0.
            if (next) _matchIdx = (_matchIdx + 1) % hits.Count; else _matchIdx = 0;
            // Every hit glows, and the cursor goes to the current one.
            foreach (var h in hits) { h.OutlineMesh(true); _lit.Add(h); }
            JumpTo(hits[_matchIdx]);
            LastJump = Title(hits[_matchIdx]);
            return hits.Count;
        }

        /// <summary>Alt+1-5: jump to the first item in that inventory section.</summary>
        internal static bool QuickJump(int section)
        {
            ClearOutline();
            foreach (var li in LayoutItems())
            {
                var d = ItemDatabaseManager.ItemById(li.ItemInstance._itemID);
                if (d == null) continue;
                int t = (int)d._type;
                // The section index follows JumpNames order, and each case tests the item's type
                // value against a bitmask. Section 2 also requires the 4104 bits to be clear. Any
                // other index matches nothing.
                bool match = section switch
                {
                    0 => (t & 37376) != 0,
                    1 => (t & 8) != 0,
                    2 => (t & 4) != 0 && (t & 4104) == 0,
                    3 => (t & 16386) != 0,
                    4 => (t & 96) != 0,
                    _ => false,
                };
                if (!match) continue;
                // The first matching slot in LayoutItems order wins.
                JumpTo(li);
                LastJump = JumpNames[section];
                Hud.Toast(JumpNames[section], 1f);
                return true;
            }
            Hud.Toast("No " + JumpNames[section].ToLower() + " in the backpack", 1.2f);
            return false;
        }

        /// <summary>Hold all movement while a text box in the mod (or the backpack search) has focus.</summary>
        internal static void SetTyping(bool on)
        {
            // Returning early when the state is unchanged means Menu.LockInput is only called on a
            // real change.
            if (Typing == on) return;
            Typing = on;
            try { Menu.LockInput(on); } catch { }
            // Leaving typing mode also removes the search highlights.
            if (!on) ClearOutline();
        }

        internal static void SearchKeys()
        {
            // Search works only while the backpack is open and the mod menu is closed. Otherwise
            // any typing mode is dropped.
            bool open = LocalPlayer.IsInInventory && !Menu.IsOpen;
            if (!Search.Value || !open)
            {
                if (Typing) SetTyping(false);
                return;
            }
            if (!Typing && Input.GetKeyDown(SearchKey.Value))
            {
                Query = "";
                SetTyping(true);
                return;
            }
            // Quick-jump is ignored while typing. KeyCode.Alpha1 + i covers Alpha1 to Alpha5
            // because those key codes are consecutive.
            if (!Typing && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
            {
                for (int i = 0; i < 5; i++)
                    if (Input.GetKeyDown(KeyCode.Alpha1 + i)) QuickJump(i);
            }
        }

        /// <summary>
        /// These stay null until Update has found the controllers in the current world.
        /// </summary>
        internal static InventoryCameraController Cam => _cam;
        internal static InventoryCursorController Cur => _cur;
        internal static float OrigFov => _origFov;
    }
}
