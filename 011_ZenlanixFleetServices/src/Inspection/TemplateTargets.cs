/*
 * Marks whether a layout serves assets or team intelligence; Asset, value 0, is the default.
 */
namespace Zenlanix.Fleet.Services.Inspection
{
    public enum TemplateTargets
    {
        Asset,
        TeamIntelligence
    }
}
