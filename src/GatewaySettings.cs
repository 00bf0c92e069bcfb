/*
 * Binds the plugin's BepInEx config entries in two sections: General for visibility and the probe
 * interval, and Layout for size and position, using GatewayPanel's defaults. The plugin keeps
 * these entries, and the panel reads their Value when it draws or probes.
 */
using BepInEx.Configuration;

namespace BifrostGateway
{
    internal sealed class GatewaySettings
    {
        internal ConfigEntry<bool> Enabled;
        internal ConfigEntry<float> RefreshSeconds;

        internal ConfigEntry<float> PanelWidth;
        internal ConfigEntry<float> PanelLeft;
        internal ConfigEntry<float> PanelTop;

        internal GatewaySettings(ConfigFile config)
        {
            Enabled = config.Bind("General", "Enabled", true,
                "Show the Bifrost Gateway panel on the main menu.");

            // The minimum of 5 is enforced in GatewayPanel.RefreshIfDue, not here.
            RefreshSeconds = config.Bind("General", "RefreshSeconds", 30f,
                "How often, in seconds, to re-read player counts for every listed server. Minimum 5.");

            PanelWidth = config.Bind("Layout", "PanelWidth", GatewayPanel.DefaultPanelWidth,
                "Width of the panel in pixels.");
            PanelLeft = config.Bind("Layout", "PanelLeft", GatewayPanel.DefaultPanelLeft,
                "Distance of the panel from the left edge, in pixels.");
            PanelTop = config.Bind("Layout", "PanelTop", GatewayPanel.DefaultPanelTop,
                "Distance of the panel from the top of the screen, in pixels.");
        }
    }
}
