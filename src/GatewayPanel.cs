/*
 * Draws the server panel with IMGUI on every frame and keeps all of its editing state in static
 * fields. Draw lays out a header, a list of rows that can scroll, an inline editor below the rows
 * and a footer, sized from the settings and the screen height. Clicking a row joins through
 * GatewayJoin.Connect. The pencil, Add server and Edit first buttons load a copy into s_draft, and
 * Save or Delete changes the list that was passed in, writes it through GatewayStore and forces a
 * new probe. Probe results live in Statuses, matched to servers by index and rebuilt by
 * RefreshIfDue on a timer or whenever the server count changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BifrostGateway
{
    internal static class GatewayPanel
    {
        internal const float DefaultPanelWidth = 460f;
        internal const float DefaultPanelLeft = 40f;
        internal const float DefaultPanelTop = 60f;
        private const float HeaderHeight = 64f;
        private const float RowHeight = 46f;
        private const float FooterHeight = 44f;
        private const float MessageHeight = 20f;
        private const float Pad = 12f;
        /// <summary>
        /// Used both as the width of the pencil column and as the vertical step between editor
        /// rows.
        /// </summary>
        private const float RowEditWidth = 26f;

        private static Vector2 Scroll;
        private static bool s_editing;
        /// <summary>
        /// Working copy under edit; the real list changes only on Save, so Cancel simply drops it.
        /// </summary>
        private static GatewayServer s_draft;
        /// <summary>
        /// True once the port text has been typed into; from then on, only Save writes the draft's
        /// port.
        /// </summary>
        private static bool s_portDirty;
        private static string s_message;
        private static bool s_messageIsError;
        private static bool s_loggedGate;

        private static readonly List<ServerStatus> Statuses = new List<ServerStatus>();
        private static System.DateTime s_nextProbeUtc = System.DateTime.MinValue;
        /// <summary>
        /// Server count that the current Statuses were built for; -1 makes the next RefreshIfDue
        /// probe.
        /// </summary>
        private static int s_probedCount = -1;
        /// <summary>
        /// Index of the server being edited, or -1 for a new server that Save appends.
        /// </summary>
        private static int s_editIndex = -1;
        private static string s_portText = "2480";

        internal static void Draw(BifrostGatewayPlugin plugin, List<GatewayServer> servers)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            if (servers == null) servers = new List<GatewayServer>();
            // When a refresh is due, ServerProbe.Probe is called for each server right here,
            // before anything is drawn.
            RefreshIfDue(servers, plugin);

            // Width is clamped to 300 to 900, while left and top are only kept non-negative.
            float width = Mathf.Clamp(plugin.Settings.PanelWidth.Value, 300f, 900f);
            float left  = Mathf.Max(0f, plugin.Settings.PanelLeft.Value);
            float top   = Mathf.Max(0f, plugin.Settings.PanelTop.Value);

            float messageHeight = string.IsNullOrEmpty(s_message) ? 0f : MessageHeight;
            // Adds fixed allowances of 120 and 96, 46 per row, 190 for an open editor and the
            // message line. E.g. three servers, no editor and no message give 120 + 138 + 96 =
            // 354.
            float desired = 120f + servers.Count * RowHeight + (s_editing ? 190f : 0f) + 96f + messageHeight;
            // Capped at the screen height minus top on both ends, but never below 240, then raised
            // to at least 320 where the cap allows. E.g. top 60 on a 1080 screen gives a cap of
            // 960, so 354 stays; with no servers the desired 216 is raised to 320.
            float height  = Mathf.Min(Mathf.Max(Screen.height - top * 2f, 240f), desired);
            height = Mathf.Max(height, Mathf.Min(320f, Mathf.Max(Screen.height - top * 2f, 240f)));

            Rect panel = new Rect(left, top, width, height);
            GatewayTheme.DrawFrame(panel);

            Rect content = new Rect(panel.x + Pad, panel.y + Pad, panel.width - Pad * 2f, panel.height - Pad * 2f);

            float y = content.y;
            y = DrawHeader(new Rect(content.x, y, content.width, HeaderHeight));

            // The footer is anchored to the bottom of the panel, and the list takes the space
            // between header and footer, at least 24 high.
            Rect footer = new Rect(content.x, panel.yMax - Pad - FooterHeight, content.width, FooterHeight);
            float listTop = y;
            float listBottom = footer.y - 4f - messageHeight;
            Rect list = new Rect(content.x, listTop, content.width, Mathf.Max(listBottom - listTop, 24f));

            // Scrolling turns on only when the rows plus the editor are taller than the list; both
            // scrollbar styles are GUIStyle.none.
            float innerHeight = servers.Count * RowHeight + (s_editing ? 182f : 0f);
            bool needsScroll = innerHeight > list.height;

            if (needsScroll)
            {
                Scroll = GUI.BeginScrollView(list, Scroll,
                    new Rect(list.x, list.y, list.width, innerHeight), GUIStyle.none, GUIStyle.none);
            }

            float rowY = list.y;
            for (int i = 0; i < servers.Count; i++)
            {
                // Statuses can be shorter than the list until the next probe, so missing entries
                // fall back to default(ServerStatus).
                ServerStatus status = i < Statuses.Count ? Statuses[i] : default(ServerStatus);
                DrawRow(new Rect(list.x, rowY, list.width, RowHeight - 4f), i, servers[i], status);
                rowY += RowHeight;
            }

            if (servers.Count == 0)
                GatewayTheme.Label(new Rect(list.x + Pad, rowY + Pad, list.width - Pad * 2f, 40f),
                    "No servers yet. Add one below.", 15, false, TextAnchor.UpperLeft, GatewayTheme.MutedText);

            // The editor sits just below the last row and inside the scroll view, so it scrolls
            // with the list.
            if (s_editing)
                DrawEditor(new Rect(list.x, rowY + 6f, list.width, 178f), plugin, servers);

            if (needsScroll) GUI.EndScrollView();

            DrawFooter(footer, plugin, servers);
            // The message sits directly above the footer, in the gap that listBottom leaves for
            // it.
            if (messageHeight > 0f) DrawMessage(new Rect(content.x, footer.y - MessageHeight, content.width, MessageHeight));
        }

        private static float DrawHeader(Rect rect)
        {
            GatewayTheme.DrawRect(new Rect(rect.x, rect.y, rect.width, 30f), GatewayTheme.HeaderBg);
            GatewayTheme.RichLabel(new Rect(rect.x + Pad, rect.y, rect.width - Pad * 2f, 30f),
                "<b><color=#FFD760>BIFROST GATEWAY</color></b>", 19, true, TextAnchor.MiddleLeft);
            GatewayTheme.Label(new Rect(rect.x + Pad, rect.y + 28f, rect.width - Pad * 2f, 24f),
                "Click a realm, then pick your character. Passwords supplied for you.",
                13, false, TextAnchor.MiddleLeft, GatewayTheme.MutedText);
            // Returns the header's bottom edge, which is where the server list starts.
            return rect.yMax;
        }

        // One row = one server. Left side is the join button, right side is the
        // live status, and the edit pencil sits at the far right.
        private static void DrawRow(Rect rect, int index, GatewayServer server, ServerStatus status)
        {
            // While the editor is open, rows show no hover, the pencil column collapses to zero
            // and row clicks are ignored.
            bool hover = rect.Contains(Event.current.mousePosition) && !s_editing;
            GatewayTheme.DrawRect(rect, hover ? GatewayTheme.CardBgHover : GatewayTheme.CardBg);
            GatewayTheme.DrawBorder(rect, hover ? GatewayTheme.CardBorderHover : GatewayTheme.CardBorder, 1f);

            if (s_editing && s_editIndex == index)
                GatewayTheme.DrawRect(new Rect(rect.x + 1f, rect.y + 1f, 3f, rect.height - 2f), GatewayTheme.WindowBorder);

            float statusWidth = 92f;
            float pencilWidth = s_editing ? 0f : RowEditWidth;
            // Name and endpoint get what is left after the 92-pixel status column, the pencil and
            // the padding; e.g. a 436-wide row with the pencil leaves 436 - 92 - 26 - 24 - 4 =
            // 290.
            float textWidth = rect.width - statusWidth - pencilWidth - Pad * 2f - 4f;

            GatewayTheme.RichLabel(new Rect(rect.x + Pad + 4f, rect.y + 4f, textWidth, 20f),
                "<color=#EAF2FA>" + Escape(server.DisplayName) + "</color>", 16, true, TextAnchor.MiddleLeft);
            GatewayTheme.Label(new Rect(rect.x + Pad + 4f, rect.y + 22f, textWidth, 18f),
                server.Endpoint, 12, false, TextAnchor.MiddleLeft, GatewayTheme.MutedText);

            DrawCounts(new Rect(rect.xMax - statusWidth - pencilWidth, rect.y, statusWidth - Pad, rect.height),
                server, status);

            // The whole row except the pencil button is the join button. Dead rows are
            // still clickable; Join reports the reason instead of pretending nothing happened.
            Rect joinRect = new Rect(rect.x, rect.y, rect.width - pencilWidth, rect.height);
            // Clears any old message first, so the feedback Connect sends through Say is the only
            // one shown.
            if (!s_editing && GUI.Button(joinRect, GUIContent.none, GUIStyle.none))
            {
                s_message = null;
                GatewayJoin.Connect(server, Say);
            }

            if (!s_editing)
            {
                Rect pencilRect = new Rect(rect.xMax - RowEditWidth - 2f, rect.y + 8f, RowEditWidth, rect.height - 16f);
                bool hoverPencil = pencilRect.Contains(Event.current.mousePosition);
                GatewayTheme.Label(pencilRect, "\u270E", 16, false, TextAnchor.MiddleCenter,
                    hoverPencil ? GatewayTheme.GoldText : GatewayTheme.MutedText);
                if (GUI.Button(pencilRect, GUIContent.none, GUIStyle.none))
                {
                    // Edits a copy, so the listed server stays unchanged until Save; the port text
                    // starts from the copy's port.
                    s_draft = server.Copy();
                    s_portText = s_draft.Port.ToString();
                    s_portDirty = false;
                    s_editIndex = index;
                    s_editing = true;
                    s_message = null;
                }
            }
        }

        /// <summary>
        /// Picks one text and colour in this order: not probed, offline, full, partly filled, then
        /// empty or without a limit. E.g. 10 of 10 gives "10/10  full" in red, 3 of 10 gives "3/10"
        /// in green, and 0 players with no limit gives "online".
        /// </summary>
        private static void DrawCounts(Rect rect, GatewayServer server, ServerStatus status)
        {
            string primary;
            Color colour;
            if (!status.Probed)
            {
                primary = status.Detail == null ? "unknown" : status.Detail;
                colour = GatewayTheme.MutedText;
            }
            else if (!status.Online)
            {
                primary = "offline";
                colour = GatewayTheme.RedText;
            }
            else if (status.Limit > 0 && status.Players >= status.Limit)
            {
                primary = status.Players + "/" + status.Limit + "  full";
                colour = GatewayTheme.RedText;
            }
            else if (status.Limit > 0 && status.Players > 0)
            {
                primary = status.Players + "/" + status.Limit;
                colour = GatewayTheme.GreenText;
            }
            else
            {
                primary = status.Limit > 0 ? "0/" + status.Limit : "online";
                colour = GatewayTheme.CyanText;
            }

            // A saved password adds a dot prefix and turns the text gold, replacing the status
            // colour.
            if (!string.IsNullOrEmpty(server.Password))
            {
                primary = "\u25CF " + primary;
                colour  = GatewayTheme.GoldText;
            }

            GatewayTheme.Label(new Rect(rect.x, rect.y + 6f, rect.width, 18f), primary, 14, false,
                TextAnchor.MiddleRight, colour);

            // On the second line, a version mismatch warning takes precedence over the note that
            // saved passwords cannot be applied.
            if (status.VersionMismatch && !string.IsNullOrEmpty(status.Version))
                GatewayTheme.Label(new Rect(rect.x, rect.y + 23f, rect.width, 16f),
                    "\u26A0 v" + status.Version, 11, true, TextAnchor.MiddleRight, GatewayTheme.RedText);
            else if (!GatewayJoin.CanSupplyPassword && !string.IsNullOrEmpty(server.Password))
                GatewayTheme.Label(new Rect(rect.x, rect.y + 23f, rect.width, 16f),
                    "password unsupported", 11, false, TextAnchor.MiddleRight, GatewayTheme.RedText);
        }

        // Label on the left and one wide field on the right for each entry, so the
        // editor reads as a form.
        private static void DrawEditor(Rect rect, BifrostGatewayPlugin plugin, List<GatewayServer> servers)
        {
            GatewayTheme.DrawRect(rect, GatewayTheme.HeaderBg);
            GatewayTheme.DrawBorder(rect, GatewayTheme.WindowBorder, 1f);

            float rowY = rect.y + 8f;
            float labelWidth = 74f;
            float fieldX = rect.x + labelWidth + 8f;
            float fieldWidth = rect.width - labelWidth - 16f;

            GatewayTheme.Label(new Rect(rect.x + 8f, rowY, labelWidth, 20f), "Name", 13, false, TextAnchor.MiddleLeft, GatewayTheme.MutedText);
            // TextField returns the edited value on each frame, so the draft changes as the user
            // types.
            s_draft.Name = GatewayTheme.TextField(new Rect(fieldX, rowY, fieldWidth, 22f),
                s_draft.Name, 14);
            rowY += RowEditWidth;

            GatewayTheme.Label(new Rect(rect.x + 8f, rowY, labelWidth, 20f), "Address", 13, false, TextAnchor.MiddleLeft, GatewayTheme.MutedText);
            s_draft.Address = GatewayTheme.TextField(new Rect(fieldX, rowY, fieldWidth, 22f),
                s_draft.Address, 14);
            rowY += RowEditWidth;

            GatewayTheme.Label(new Rect(rect.x + 8f, rowY, labelWidth, 20f), "Port", 13, false, TextAnchor.MiddleLeft, GatewayTheme.MutedText);
            string typedPort = GatewayTheme.TextField(new Rect(fieldX, rowY, 80f, 22f),
                s_portText, 14);
            if (typedPort != s_portText)
            {
                s_portText = typedPort;
                s_portDirty = true;
            }
            int parsedPort;
            // Until the port is typed into, the draft port follows the parsed text; once it is
            // dirty, the port stays as it was until Save parses the text.
            if (!s_portDirty && int.TryParse(s_portText, out parsedPort)) s_draft.Port = parsedPort;
            rowY += RowEditWidth;

            GatewayTheme.Label(new Rect(rect.x + 8f, rowY, labelWidth, 20f), "Password", 13, false, TextAnchor.MiddleLeft, GatewayTheme.MutedText);
            s_draft.Password = GatewayTheme.TextField(new Rect(fieldX, rowY, fieldWidth, 22f),
                s_draft.Password, 14);

            float buttonY = rect.yMax - 32f;
            // Three equal buttons with 4-pixel gaps inside 8-pixel margins; Delete appears only
            // when an existing index is being edited, not for a new server.
            float buttonWidth = (rect.width - 20f) / 3f;
            if (GatewayTheme.Button(new Rect(rect.x + 8f, buttonY, buttonWidth, 24f), "Save", true, GatewayTheme.GoldText, 14))
                Save(plugin, servers);
            if (GatewayTheme.Button(new Rect(rect.x + 8f + buttonWidth + 4f, buttonY, buttonWidth, 24f), "Cancel", true, GatewayTheme.MutedText, 14))
                CloseEditor();
            if (s_editIndex >= 0 && s_editIndex < servers.Count &&
                GatewayTheme.Button(new Rect(rect.x + 8f + (buttonWidth + 4f) * 2f, buttonY, buttonWidth, 24f), "Delete", true, GatewayTheme.RedText, 14))
                Remove(plugin, servers, s_editIndex);
        }

        private static void DrawFooter(Rect rect, BifrostGatewayPlugin plugin, List<GatewayServer> servers)
        {
            float gap = 8f;
            // Four equal buttons with three 8-pixel gaps; e.g. a 436-wide footer gives (436 - 24)
            // / 4 = 103 each.
            float buttonWidth = (rect.width - gap * 3f) / 4f;
            float buttonY = rect.y;

            if (GatewayTheme.Button(new Rect(rect.x, buttonY, buttonWidth, 28f), "Add server", true, GatewayTheme.GoldText, 14))
            {
                s_draft = new GatewayServer();
                s_portText = s_draft.Port.ToString();
                s_portDirty = false;
                s_editIndex = -1;
                s_editing = true;
                s_message = null;
            }
            if (GatewayTheme.Button(new Rect(rect.x + (buttonWidth + gap), buttonY, buttonWidth, 28f), "Refresh", true, GatewayTheme.CyanText, 14))
                ForceRefresh(servers);
            if (GatewayTheme.Button(new Rect(rect.x + (buttonWidth + gap) * 2f, buttonY, buttonWidth, 28f), "Edit first", true, GatewayTheme.WhiteText, 14))
            {
                // Sets up the editor the same way the pencil does, for row 0.
                if (servers.Count > 0) { s_draft = servers[0].Copy(); s_portText = s_draft.Port.ToString(); s_portDirty = false; s_editIndex = 0; s_editing = true; s_message = null; }
                else Say("Nothing to edit yet.", true);
            }
            if (GatewayTheme.Button(new Rect(rect.x + (buttonWidth + gap) * 3f, buttonY, buttonWidth, 28f), "Close editor", true, GatewayTheme.MutedText, 14))
                CloseEditor();
        }

        private static void DrawMessage(Rect rect)
        {
            if (string.IsNullOrEmpty(s_message)) return;
            GatewayTheme.Label(rect, s_message, 13, false, TextAnchor.MiddleLeft,
                s_messageIsError ? GatewayTheme.RedText : GatewayTheme.GreenText);
        }

        private static void Save(BifrostGatewayPlugin plugin, List<GatewayServer> servers)
        {
            int parsed;
            // An unparsable port keeps the draft's previous port, which IsUsable then
            // range-checks.
            if (int.TryParse(s_portText, out parsed)) s_draft.Port = parsed;

            string problem;
            if (!s_draft.IsUsable(out problem)) { Say(problem, true); return; }

            if (s_editIndex >= 0 && s_editIndex < servers.Count)
            {
                // Stores a fresh copy, so further typing into s_draft cannot reach the listed
                // entry.
                servers[s_editIndex] = s_draft.Copy();
                Say("Saved " + s_draft.DisplayName + ".", false);
            }
            else
            {
                servers.Add(s_draft.Copy());
                // A retried Save after a failed write then replaces this entry instead of adding
                // it again.
                s_editIndex = servers.Count - 1;
                Say("Added " + s_draft.DisplayName + ".", false);
            }

            string error;
            // When the write fails, the editor stays open and the list keeps the change in memory.
            if (!GatewayStore.Save(servers, out error))
            { Say("Added, but could not write " + GatewayStore.FileName + ": " + error, true); return; }

            // Only a successful write closes the editor; ForceRefresh then probes again, which
            // matters because an edited address leaves the server count unchanged.
            CloseEditor();
            ForceRefresh(servers);
        }

        private static void Remove(BifrostGatewayPlugin plugin, List<GatewayServer> servers, int index)
        {
            if (index < 0 || index >= servers.Count) return;
            string name = servers[index].DisplayName;
            // The entry leaves the in-memory list even if the write that follows fails.
            servers.RemoveAt(index);
            string error;
            if (!GatewayStore.Save(servers, out error)) Say("Removed, but could not write " + GatewayStore.FileName + ": " + error, true);
            else Say("Removed " + name + ".", false);
            CloseEditor();
            ForceRefresh(servers);
        }

        private static void CloseEditor()
        {
            s_editing = false;
            s_editIndex = -1;
            s_draft = null;
            // Resets the port text to the same default that a new GatewayServer starts with.
            s_portText = "2480";
            s_portDirty = false;
        }

        /// <summary>
        /// Shared feedback sink: it sets the panel message and logs it, as a warning when isError
        /// is true; GatewayJoin.Connect receives it as its feedback callback.
        /// </summary>
        internal static void Say(string message, bool isError)
        {
            s_message = message;
            s_messageIsError = isError;
            if (isError) BifrostGatewayPlugin.Log.LogWarning("Bifrost Gateway: " + message);
            else BifrostGatewayPlugin.Log.LogInfo("Bifrost Gateway: " + message);
        }

        /// <summary>
        /// Probes every server once the interval has passed, which is at least 5 seconds (a setting
        /// of 2 gives 5, while 30 stays 30), or at once when the count differs from the last probed
        /// count.
        /// </summary>
        private static void RefreshIfDue(List<GatewayServer> servers, BifrostGatewayPlugin plugin)
        {
            // Probe again at once if the number of servers changed.
            if (servers.Count != s_probedCount)
            {
                s_probedCount = servers.Count;
                s_nextProbeUtc = System.DateTime.MinValue;
            }

            if (System.DateTime.UtcNow < s_nextProbeUtc) return;

            s_nextProbeUtc = System.DateTime.UtcNow.AddSeconds(Mathf.Max(5f, plugin.Settings.RefreshSeconds.Value));

            // Rebuilt in list order, so entry i matches servers[i] as it was at the time of this
            // probe.
            Statuses.Clear();
            for (int i = 0; i < servers.Count; i++)
                Statuses.Add(ServerProbe.Probe(servers[i]));

            // Logged once only, so the log shows the panel was shown without being
            // spammed on every probe.
            if (!s_loggedGate)
            {
                s_loggedGate = true;
                BifrostGatewayPlugin.Log.LogInfo("Gateway panel shown on the main menu with "
                    + servers.Count + " server(s). Automatic passwords: "
                    + (GatewayJoin.CanSupplyPassword ? "available" : "UNAVAILABLE") + ".");
            }
        }

        private static void ForceRefresh(List<GatewayServer> servers)
        {
            // Resets both the timer and the stored count, so RefreshIfDue probes at once; nothing
            // is probed when no plugin instance exists.
            s_nextProbeUtc = System.DateTime.MinValue;
            s_probedCount = -1;
            var plugin = BifrostGatewayPlugin.Instance;
            if (plugin == null) return;
            RefreshIfDue(servers, plugin);
        }

        private static string Escape(string value)
        {
            // IMGUI rich text decodes no entities, so a zero-width space after each "<" stops
            // tag parsing and leaves the characters as they were typed.
            return (value ?? "").Replace("<", "<\u200B");
        }
    }
}
